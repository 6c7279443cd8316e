/*
 * Byte-sized quality grades from ExcellentCopy (1) to Bad (6), with 0 undefined; the later names
 * are aliases of these values.
 */
namespace ZalreLia.Abstractions.Types
{
	public enum TrackQuality : byte
	{
		Undefined = 0,
		ExcellentCopy = 1,
		VeryGoodCopy = 2,
		GoodCopy = 3,
		FairCopy = 4,
		PoorCopy = 5,
		Bad = 6,

		None = Undefined,
		NotAssigned = Undefined,
		NotSet = Undefined,
		Excellent = ExcellentCopy,
		VeryGood = VeryGoodCopy,
		Good = GoodCopy,
		Fair = FairCopy,
		Poor = PoorCopy
	}
}
