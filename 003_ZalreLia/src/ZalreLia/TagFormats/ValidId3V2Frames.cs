/*
 * Decides whether a four-character frame id is known. IsValid checks its own set of non-text ids
 * first, then the text and web frame lists. IsValidExtended also admits experimental ids.
 */
using System;
using System.Collections.Generic;

namespace ZalreLia.TagFormats
{
	public static class ValidId3V2Frames
	{
		/// <summary>
		/// Comparison is ordinal, so lowercase ids never match.
		/// </summary>
		private static readonly HashSet<string> Frames = new HashSet<string>(StringComparer.Ordinal)
		{
			"AENC",
			"APIC",
			"ASPI",
			"CHAP",
			"COMM",
			"COMR",
			"CTOC",
			"ENCR",
			"EQU2",
			"EQUA",
			"ETCO",
			"GEOB",
			"GRID",
			"GRP1",
			"IPLS",
			"LINK",
			"MCDI",
			"MJCF",
			"MLLT",
			"MVIN",
			"MVNM",
			"NCON",
			"NORM",
			"OWNE",
			"PCNT",
			"PCST",
			"POPM",
			"POSS",
			"PRIV",
			"RBUF",
			"RGAD",
			"RVA2",
			"RVAD",
			"RVRB",
			"SEEK",
			"SIGN",
			"SYLT",
			"SYTC",
			"TCMP",
			"TORY",
			"TXXX",
			"TYER",
			"UFID",
			"USER",
			"USLT",
			"WFED",
			"WXXX"
		};

		public static bool IsValid(string frameId)
		{
			// Null gives false before any lookup runs.
			return frameId != null && (Frames.Contains(frameId) || Id3V2TextFrames.IsTextFrame(frameId) || Id3V2WebFrames.IsWebFrame(frameId));
		}

		public static bool IsValidExtended(string frameId)
		{
			if (IsValid(frameId))
			{
				return true;
			}
			// Experimental ids start with X, Y or Z followed by three uppercase letters or digits:
			// XAB1 passes, while Xab1, XAB and QABC fail.
			if (frameId == null || frameId.Length != 4)
			{
				return false;
			}
			if (frameId[0] != 'X' && frameId[0] != 'Y' && frameId[0] != 'Z')
			{
				return false;
			}
			for (int i = 1; i < 4; i++)
			{
				char c = frameId[i];
				if (!((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')))
				{
					return false;
				}
			}
			return true;
		}
	}
}
