/*
 * Reports, by case-sensitive exact match, whether a frame id is GEOB, PRIV or SYLT.
 */
using System.Collections.Generic;

namespace ZalreLia.TagFormats
{
	public static class FastloadId3V2Frames
	{
		private static readonly List<string> Frames = new List<string>
		{
			"GEOB",
			"PRIV",
			"SYLT"
		};

		public static bool IsFastloadFrame(string key)
		{
			return Frames.IndexOf(key) > -1;
		}
	}
}
