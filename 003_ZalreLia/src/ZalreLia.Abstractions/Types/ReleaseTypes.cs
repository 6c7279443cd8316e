/*
 * Byte-sized release kinds; None is an alias of Undefined (0).
 */
namespace ZalreLia.Abstractions.Types
{
	public enum ReleaseTypes : byte
	{
		Undefined = 0,
		Compilation = 1,
		Soundtrack = 2,
		Podcast = 3,

		None = Undefined
	}
}
