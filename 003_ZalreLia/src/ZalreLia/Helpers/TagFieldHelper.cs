/*
 * Picks one tag value for a field out of the values read from each tag format, following a
 * fallback order that depends on the file type. Each method takes one candidate per format and
 * walks the same order. They differ only in the value type and in what counts as missing: blank
 * after trimming for strings, zero or below (or only below zero) for integers, IsEmpty for dates,
 * and null or empty for picture lists. The giveApePriority flag only decides whether APE or ID3v2
 * is tried first, and only for the MP3, AIF, Musepack, WavPack, M4P and M4B types.
 */
using System;
using System.Collections.Generic;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.Helpers
{
	public class TagFieldHelper
	{
		/// <summary>
		/// Passes empty strings for lyrics3 and id3V1, so through this overload MonkeysAudio always
		/// yields an empty string and any fallback to those sources finds nothing.
		/// </summary>
		public string WeigthenedString(AudioFileTypes fileType, bool giveApePriority, string id3v2, string ape, string vorbis, string ogg, string wma, string m4a, string wav)
		{
			return WeigthenedStringExtended(
				fileType, 
				giveApePriority, 
				id3v2, 
				ape, 
				vorbis, 
				ogg, 
				wma, 
				m4a, 
				wav);
		}

		/// <summary>
		/// Every consulted argument except wma is dereferenced directly, so it must not be null;
		/// lyrics3 and id3V1 default to empty strings.
		/// </summary>
		public string WeigthenedStringExtended(AudioFileTypes fileType, bool giveApePriority, string id3v2, string ape, string vorbis, string ogg, string wma, string m4A, string wav, string lyrics3 = "", string id3V1 = "")
		{
			// Only trailing spaces and nulls are removed; leading ones stay.
			char[] charsToTrim = { ' ', '\0' };

			string result;

			switch (fileType)
			{

				// Wav and MP4 take a single source with no fallback. Nulls become spaces first, so
				// interior ones survive as spaces and trailing ones are trimmed; for example,
				// "A\0B\0" becomes "A B".
				case AudioFileTypes.Wav:

					return wav.Replace('\0', ' ').TrimEnd(charsToTrim);

				case AudioFileTypes.Mp4Aac:

					return m4A.Replace('\0', ' ').TrimEnd(charsToTrim);

				// Here trimming comes before null replacement, so a value of only nulls and spaces
				// counts as missing and falls back to ID3v1.
				case AudioFileTypes.Ogg:

					result = ogg.TrimEnd(charsToTrim);

					if (string.IsNullOrEmpty(result))
					{
						result = id3V1.TrimEnd(charsToTrim);
					}

					return result.Replace('\0', ' ');

				case AudioFileTypes.Flac:

					result = vorbis.TrimEnd(charsToTrim);

					if (string.IsNullOrEmpty(result))
					{
						result = id3V1.TrimEnd(charsToTrim);
					}

					return result.Replace('\0', ' ');

				// Only the lyrics3 argument is consulted for this type.
				case AudioFileTypes.MonkeysAudio:

					return lyrics3.Replace('\0', ' ').TrimEnd(charsToTrim);

				// Order: APE and ID3v2 in the order giveApePriority sets, then Lyrics3, ID3v1,
				// Vorbis and MP4. For example, with no APE priority an ID3v2 value of " \0" trims
				// to empty, so an APE value of "Song" wins.
				case AudioFileTypes.Mp3:
				case AudioFileTypes.AIF:

					if (giveApePriority)
					{
						result = ape.TrimEnd(charsToTrim);

						if (string.IsNullOrEmpty(result))
						{
							result = id3v2.TrimEnd(charsToTrim);
						}
					}
					else
					{
						result = id3v2.TrimEnd(charsToTrim);

						if (string.IsNullOrEmpty(result))
						{
							result = ape.TrimEnd(charsToTrim);
						}
					}

					// Each step runs only while the result is still blank, so the first non-blank
					// source in the order wins.
					if (string.IsNullOrEmpty(result))
					{
						result = lyrics3.TrimEnd(charsToTrim);
					}

					if (string.IsNullOrEmpty(result))
					{
						result = id3V1.TrimEnd(charsToTrim);
					}

					if (string.IsNullOrEmpty(result))
					{
						result = vorbis.TrimEnd(charsToTrim);
					}

					if (string.IsNullOrEmpty(result))
					{
						result = m4A.TrimEnd(charsToTrim);
					}

					return result.Replace('\0', ' ');

				// Same chain as MP3, but it stops after ID3v1 and never reaches Vorbis or MP4.
				case AudioFileTypes.MpcMusepack:
				case AudioFileTypes.MpPlus:
				case AudioFileTypes.WavPack:
				case AudioFileTypes.M4P:
				case AudioFileTypes.M4b:

					if (giveApePriority)
					{
						result = ape.TrimEnd(charsToTrim);

						if (string.IsNullOrEmpty(result))
						{
							result = id3v2.TrimEnd(charsToTrim);
						}
					}
					else
					{
						result = id3v2.TrimEnd(charsToTrim);

						if (string.IsNullOrEmpty(result))
						{
							result = ape.TrimEnd(charsToTrim);
						}
					}

					if (string.IsNullOrEmpty(result))
					{
						result = lyrics3.TrimEnd(charsToTrim);
					}

					if (string.IsNullOrEmpty(result))
					{
						result = id3V1.TrimEnd(charsToTrim);
					}
					return result.Replace('\0', ' ');

				case AudioFileTypes.Ape:

					result = ape.TrimEnd(charsToTrim);

					if (string.IsNullOrEmpty(result))
					{
						result = id3V1.TrimEnd(charsToTrim);
					}

					return result.Replace('\0', ' ');

				case AudioFileTypes.WMav:

					// The null-conditional makes a null wma count as missing, so it falls back to
					// ID3v1.
					result = wma?.TrimEnd(charsToTrim);

					if (string.IsNullOrEmpty(result))
					{
						result = id3V1.TrimEnd(charsToTrim);
					}

					return result.Replace('\0', ' ');

			}

			// Any file type without a case above gives an empty string.
			return string.Empty;
		}

		/// <summary>
		/// Treats zero and negatives as missing, so a stored 0 is skipped; with id3v2 = 0, ape = 5
		/// and no APE priority it returns 5. If every source is missing, the last one tried is
		/// returned as it is.
		/// </summary>
		public int WeigthenedInt(AudioFileTypes fileType, bool giveApePriority, int id3v2, int ape, int vorbis, int ogg, int wma, int m4A, int wav, int lyrics3, int id3V1)
		{
			int result;

			switch (fileType)
			{

				// Wav, MP4 and MonkeysAudio return their single source unchecked, even when it is
				// 0 or negative.
				case AudioFileTypes.Wav:

					return wav;

				case AudioFileTypes.Mp4Aac:

					return m4A;

				case AudioFileTypes.Ogg:

					result = ogg;

					if (result <= 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.Flac:

					result = vorbis;

					if (result <= 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.MonkeysAudio:

					return lyrics3;

				case AudioFileTypes.Mp3:
				case AudioFileTypes.AIF:

					if (giveApePriority)
					{
						result = ape;

						if (result <= 0)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result <= 0)
						{
							result = ape;
						}
					}

					if (result <= 0)
					{
						result = lyrics3;
					}

					if (result <= 0)
					{
						result = id3V1;
					}

					if (result <= 0)
					{
						result = vorbis;
					}

					if (result <= 0)
					{
						result = m4A;
					}

					return result;

				case AudioFileTypes.MpcMusepack:
				case AudioFileTypes.MpPlus:
				case AudioFileTypes.WavPack:
				case AudioFileTypes.M4P:
				case AudioFileTypes.M4b:

					if (giveApePriority)
					{
						result = ape;

						if (result <= 0)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result <= 0)
						{
							result = ape;
						}
					}

					if (result <= 0)
					{
						result = lyrics3;
					}

					if (result <= 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.Ape:

					result = ape;

					if (result <= 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.WMav:

					result = wma;

					if (result <= 0)
					{
						result = id3V1;
					}

					return result;

			}

			// Unhandled file types give -1.
			return -1;
		}

		/// <summary>
		/// Same order as WeigthenedInt, but only negatives count as missing, so 0 is kept as a real
		/// value: with id3v2 = 0, ape = 5 and no APE priority it returns 0.
		/// </summary>
		public int WeigthenedIntEx(AudioFileTypes fileType, bool giveApePriority, int id3v2, int ape, int vorbis, int ogg, int wma, int m4A, int wav, int lyrics3, int id3V1)
		{
			int result;

			switch (fileType)
			{

				case AudioFileTypes.Wav:

					return wav;

				case AudioFileTypes.Mp4Aac:

					return m4A;

				case AudioFileTypes.Ogg:

					result = ogg;

					if (result < 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.Flac:

					result = vorbis;

					if (result < 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.MonkeysAudio:

					return lyrics3;

				case AudioFileTypes.Mp3:
				case AudioFileTypes.AIF:

					if (giveApePriority)
					{
						result = ape;

						if (result < 0)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result < 0)
						{
							result = ape;
						}
					}

					if (result < 0)
					{
						result = lyrics3;
					}

					if (result < 0)
					{
						result = id3V1;
					}

					if (result < 0)
					{
						result = vorbis;
					}

					if (result < 0)
					{
						result = m4A;
					}

					return result;

				case AudioFileTypes.MpcMusepack:
				case AudioFileTypes.MpPlus:
				case AudioFileTypes.WavPack:
				case AudioFileTypes.M4P:
				case AudioFileTypes.M4b:

					if (giveApePriority)
					{
						result = ape;

						if (result < 0)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result < 0)
						{
							result = ape;
						}
					}

					if (result < 0)
					{
						result = lyrics3;
					}

					if (result < 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.Ape:

					result = ape;

					if (result < 0)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.WMav:

					result = wma;

					if (result < 0)
					{
						result = id3V1;
					}

					return result;

			}

			return -1;
		}

		/// <summary>
		/// Same per-type order as WeigthenedInt, with IsEmpty deciding when to fall back; unhandled
		/// types get a default-constructed IMDate.
		/// </summary>
		public IMDate WeigthenedDate(AudioFileTypes fileType, bool giveApePriority, IMDate id3v2, IMDate ape, IMDate vorbis, IMDate ogg, IMDate wma, IMDate m4A, IMDate wav, IMDate lyrics3, IMDate id3V1)
		{
			IMDate result;

			switch (fileType)
			{

				case AudioFileTypes.Wav:

					return wav;

				case AudioFileTypes.Mp4Aac:

					return m4A;

				case AudioFileTypes.Ogg:

					result = ogg;

					if (result.IsEmpty)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.Flac:

					result = vorbis;

					if (result.IsEmpty)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.MonkeysAudio:

					return lyrics3;

				case AudioFileTypes.Mp3:
				case AudioFileTypes.AIF:

					if (giveApePriority)
					{
						result = ape;

						if (result.IsEmpty)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result.IsEmpty)
						{
							result = ape;
						}
					}

					if (result.IsEmpty)
					{
						result = lyrics3;
					}

					if (result.IsEmpty)
					{
						result = id3V1;
					}

					if (result.IsEmpty)
					{
						result = vorbis;
					}

					if (result.IsEmpty)
					{
						result = m4A;
					}

					return result;

				case AudioFileTypes.MpcMusepack:
				case AudioFileTypes.MpPlus:
				case AudioFileTypes.WavPack:
				case AudioFileTypes.M4P:
				case AudioFileTypes.M4b:

					if (giveApePriority)
					{
						result = ape;

						if (result.IsEmpty)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result.IsEmpty)
						{
							result = ape;
						}
					}

					if (result.IsEmpty)
					{
						result = lyrics3;
					}

					if (result.IsEmpty)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.Ape:

					result = ape;

					if (result.IsEmpty)
					{
						result = id3V1;
					}

					return result;

				case AudioFileTypes.WMav:

					result = wma;

					if (result.IsEmpty)
					{
						result = id3V1;
					}

					return result;

			}

			return new IMDate();
		}

		/// <summary>
		/// Has no Lyrics3 or ID3v1 candidates, so the MP3 chain goes straight from APE and ID3v2 to
		/// Vorbis and MP4, and the Musepack group stops after APE and ID3v2. The result can be null
		/// or an empty list, and callers must handle both.
		/// </summary>
		public List<IMPictureFrame> WeigthenedPics(AudioFileTypes fileType, bool giveApePriority, List<IMPictureFrame> id3v2, List<IMPictureFrame> ape, List<IMPictureFrame> vorbis, List<IMPictureFrame> ogg, List<IMPictureFrame> wma, List<IMPictureFrame> m4A, List<IMPictureFrame> wav)
		{
			List<IMPictureFrame> result;

			switch (fileType)
			{

				// Wav, MP4, Ogg, Flac, APE and WMA return their own list with no fallback.
				case AudioFileTypes.Wav:

					return wav;

				case AudioFileTypes.Mp4Aac:

					return m4A;

				case AudioFileTypes.Ogg:

					return ogg;

				case AudioFileTypes.Flac:

					return vorbis;

				case AudioFileTypes.Mp3:
				case AudioFileTypes.AIF:

					if (giveApePriority)
					{
						result = ape;

						if (result == null || result.Count == 0)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result == null || result.Count == 0)
						{
							result = ape;
						}
					}

					if (result == null || result.Count == 0)
					{
						result = vorbis;
					}

					if (result == null || result.Count == 0)
					{
						result = m4A;
					}

					return result;

				case AudioFileTypes.MpcMusepack:
				case AudioFileTypes.MpPlus:
				case AudioFileTypes.WavPack:
				case AudioFileTypes.M4P:
				case AudioFileTypes.M4b:

					if (giveApePriority)
					{
						result = ape;

						if (result == null || result.Count == 0)
						{
							result = id3v2;
						}
					}
					else
					{
						result = id3v2;

						if (result == null || result.Count == 0)
						{
							result = ape;
						}
					}

					return result;

				case AudioFileTypes.Ape:

					result = ape;

					return result;

				case AudioFileTypes.WMav:

					result = wma;

					return result;

			}

			// MonkeysAudio has no case here, so it gets null like any other unhandled type.
			return null;
		}
	}
}
