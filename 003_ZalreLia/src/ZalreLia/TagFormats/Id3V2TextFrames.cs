/*
 * Reports whether a frame id belongs to a fixed list of standard text frame ids.
 */
using System.Collections.Generic;

namespace ZalreLia.TagFormats
{
	public static class Id3V2TextFrames
	{
		private static readonly List<string> Frames = new List<string>
		{
			"TALB",
			"TBPM",
			"TCAT",
			"TCOM",
			"TCON",
			"TCOP",
			"TDAT",
			"TDEN",
			"TDES",
			"TDLY",
			"TDOR",
			"TDRC",
			"TDRL",
			"TDTG",
			"TENC",
			"TEXT",
			"TFLT",
			"TGID",
			"TIME",
			"TIPL",
			"TIT1",
			"TIT2",
			"TIT3",
			"TKEY",
			"TKWD",
			"TLAN",
			"TLEN",
			"TMCL",
			"TMED",
			"TMOO",
			"TOAL",
			"TOFN",
			"TOLY",
			"TOPE",
			"TOWN",
			"TPE1",
			"TPE2",
			"TPE3",
			"TPE4",
			"TPOS",
			"TPRO",
			"TPUB",
			"TRCK",
			"TRDA",
			"TRSN",
			"TRSO",
			"TSIZ",
			"TSO2",
			"TSOA",
			"TSOC",
			"TSOP",
			"TSOT",
			"TSRC",
			"TSSE",
			"TSST",
			"TSTU"
		};

		/// <summary>
		/// The lookup is linear and case-sensitive, so "talb" gives false. TXXX, TYER, TORY and
		/// TCMP are not in this list and count as valid only through ValidId3V2Frames' own set.
		/// </summary>
		public static bool IsTextFrame(string key)
		{
			return Frames.IndexOf(key) > -1;
		}
	}
}
