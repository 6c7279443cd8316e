/*
 * Read-only view of a popularimeter frame: a one-byte rating and its e-mail.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface IId3V2POPMFrame
	{
		byte Rating { get; }
		string EMail { get; }
	}
}
