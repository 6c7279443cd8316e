/*
 * Read-only view of a comment frame: its language, description and content text.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface IId3V2CommFrame
	{
		string Language { get; }
		string Description { get; }
		string Content { get; }
	}
}
