/*
 * Sorts M4A metadata atom names into value kinds using fixed name sets, and provides the
 * big-endian writers and readers used to encode and decode atoms. An atom is written as a 4-byte
 * size followed by its name (WriteAtomHeader), and multi-byte numbers are read back through
 * GetBytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalreLia.AudioFormats.M4A
{
	public static class M4AHelpers
	{
		/// <summary>
		/// Names whose value is read as text. Lookup is exact, so case and the leading © character
		/// both matter.
		/// </summary>
		private static readonly HashSet<string> TextAtoms = new HashSet<string>
		{
			"©ART", "©nam", "©alb", "©cmt", "©gen", "©lyr", "©wrt", "©cpy", "©enc", "©day", "©grp", "©too", "©ope",
			"ISRC", "aART", "alba", "also", "alve", "arso", "astt", "aurl", "biog", "cat#", "cond", "curl", "furl",
			"h2ra", "hcf1", "hcf2", "hcf3", "hcf4", "hcf5", "hcf6", "hcf7", "hcf8", "hcf9", "hcfx", "labl", "lyrt",
			"mlng", "mood", "muar", "olyr", "orch", "orfn", "otit", "owne", "oyer", "pose", "pref", "pron", "puid",
			"purl", "rely", "remx", "rurl", "situ", "soaa", "soal", "soar", "sonm", "stud", "surl", "sutr", "temp",
			"tipl", "tiso", "tit3", "tkey", "tmcl", "tmed"
		};

		private static readonly HashSet<string> Int16Atoms = new HashSet<string>
		{
			"tmpo", "gnre", "obsc", "qual", "rati", "rtyp"
		};

		private static readonly HashSet<string> TrackAtoms = new HashSet<string> { "trkn", "disk" };

		private static readonly HashSet<string> BoolAtoms = new HashSet<string> { "cpil", "pgap", "pcst" };

		public static void WriteBigEndian(Stream s, int value)
		{
			CommonHelpers.WriteSize(s, value);
		}

		public static void WriteBigEndian16Bit(Stream s, short value)
		{
			// High byte first, so 0x1234 is written as 0x12 then 0x34.
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)value);
		}

		public static void WriteAtomHeader(Stream s, string name, int size)
		{
			WriteBigEndian(s, size);
			// Each char is cast to a single byte, so only its low 8 bits are kept. © fits because
			// it is below 256, and a four-character name completes the 8-byte header.
			foreach (char c in name)
			{
				s.WriteByte((byte)c);
			}
		}

		public static void WriteString(Stream s, string value)
		{
			// Encoding.ASCII turns any non-ASCII character into '?'.
			byte[] data = Encoding.ASCII.GetBytes(value);
			s.Write(data, 0, data.Length);
		}

		public static int GetBytes(Stream s, int count)
		{
			// Builds a big-endian number from count bytes, and a read past the end counts as 0.
			// Reading 2 bytes with only 0x05 left gives 0x0500. With count above 4, the earliest
			// bytes are shifted out of the int.
			int result = 0;
			for (int i = 0; i < count; i++)
			{
				int b = s.ReadByte();
				if (b < 0)
				{
					b = 0;
				}
				result = (result << 8) | b;
			}

			return result;
		}

		public static string GetString(Stream s, int length)
		{
			return CommonHelpers.GetFixedSizeString(s, length);
		}

		public static string GetStringUtf8(Stream s, int length)
		{
			return CommonHelpers.GetFixedSizeStringUtf8(s, length);
		}

		public static int GetFlagsForTextAtom(string key)
		{
			// Returns 1 for every key.
			return 1;
		}

		public static int GetFlagsForInt16Atom(string key)
		{
			// Only "gnre" gets 0, and every other name gets 21.
			return key == "gnre" ? 0 : 21;
		}

		public static bool IsTextAtom(string name)
		{
			return TextAtoms.Contains(name);
		}

		public static bool IsInt16Atom(string name)
		{
			return Int16Atoms.Contains(name);
		}

		public static bool IsTrackAtom(string name)
		{
			return TrackAtoms.Contains(name);
		}

		public static bool IsBoolAtom(string name)
		{
			return BoolAtoms.Contains(name);
		}

		public static bool IsPictureAtom(string name)
		{
			return name == "covr";
		}

		public static bool IsCustomAtom(string name)
		{
			return name == "----";
		}
	}
}
