/*
 * Logging contract: a class name is set, and debug messages are passed.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface ITagLogger
	{
		void SetClassName(string className);
		void Debug(string message);
	}
}
