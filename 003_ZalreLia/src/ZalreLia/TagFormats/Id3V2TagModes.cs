/*
 * Mutable switches for how ID3v2 tags are written; a default instance has every switch off.
 */
namespace ZalreLia.TagFormats
{
	public struct Id3V2TagModes
	{
		public bool CompatibleMode { get; set; }

		public bool SaveId3V24 { get; set; }

		public bool SaveInUnicode { get; set; }

		public bool SaveMMJBRating { get; set; }

		public bool SaveOnlyDifferingSortOrder { get; set; }

		public bool SavePCDJBPM { get; set; }

		public bool TrueId3V24 { get; set; }
	}
}
