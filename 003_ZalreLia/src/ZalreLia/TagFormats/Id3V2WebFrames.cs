/*
 * Reports, by case-sensitive lookup, whether a frame id is one of eight fixed URL frames; WXXX is
 * not among them.
 */
using System.Collections.Generic;

namespace ZalreLia.TagFormats
{
	public static class Id3V2WebFrames
	{
		private static readonly List<string> Frames = new List<string>
		{
			"WCOM",
			"WCOP",
			"WOAF",
			"WOAR",
			"WOAS",
			"WORS",
			"WPAY",
			"WPUB"
		};

		public static bool IsWebFrame(string key)
		{
			return Frames.IndexOf(key) > -1;
		}
	}
}
