/*
 * Represents one Vorbis comment entry as a key and its text content. LoadFromStream reads a
 * length-prefixed UTF-8 "KEY=value" record, SaveToStream writes the same layout back, and
 * getFrameSize reports how many bytes SaveToStream will produce. The key lists below use exact,
 * case-sensitive matching. Keys read from a stream match them because loading upper-cases the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.TagFormats
{
	public class VorbisCommentField : BaseTextFrame
	{
		/// <summary>
		/// Body length read by the last LoadFromStream call; stays 0 on a field that was never
		/// loaded.
		/// </summary>
		int tagLength;
		bool exists;

		public int TagLength => tagLength;

		/// <summary>
		/// new VorbisCommentField() binds here rather than to the constructor whose parameters are
		/// all optional, so this path assigns no Key.
		/// </summary>
		public VorbisCommentField()
		{
		}

		public VorbisCommentField(string key = "",bool exists = false)
		{
			Key = key;
			this.exists = exists;
		}

		public override void LoadFromStream(Stream stream,bool unsynchroization = false)
		{
			// leaveOpen is true so that disposing the reader does not close the caller's stream.
			using (BinaryReader br = new BinaryReader(stream,Encoding.UTF8,true))
			{
				tagLength = br.ReadInt32();
				// If the length runs past the end of the stream, loading stops with Key and
				// Content unchanged, and the 4 length bytes have already been consumed.
				if (tagLength + stream.Position > stream.Length)
				{
					return;
				}
				string all = CommonHelpers.GetFixedSizeStringUtf8(stream,tagLength);
				// Only the first '=' splits the text, so "Artist=A=B" gives Key "ARTIST" and
				// Content "A=B". A record with no '=' leaves Key and Content as they were.
				int index = all.IndexOf('=');
				if (index > -1)
				{
					string key = all.Substring(0,index);
					Key = key.Trim().ToUpperInvariant();
					string content = all.Substring(index+1);
					SetContent(content);
				}

				//Deal with old H2_RATING's
				if (Key == "H2_RATING" && int.TryParse(Content,out int _))
				{
					// Only H2_RATING content that parses as an integer is passed to
					// UpsizeSmallRating; any other content is kept as read.
					SetContent(CommonHelpers.UpsizeSmallRating(Content));
				}
			}
		}

		public override void SaveToStream(Stream stream)
		{
			byte[] bytesValue = Encoding.UTF8.GetBytes(Content);
			string key = Key+"=";
			byte[] bytesKey = Encoding.UTF8.GetBytes(key);

			int len = bytesKey.Length + bytesValue.Length;
			// Encoding.Default does not affect the output, since only an int and raw byte arrays
			// are written. The int goes out little-endian, which is the form LoadFromStream reads
			// it in.
			using (BinaryWriter bw = new BinaryWriter(stream,Encoding.Default,true))
			{
				bw.Write(len);
				bw.Write(bytesKey,0,bytesKey.Length);
				bw.Write(bytesValue,0,bytesValue.Length);
			}
		}

		bool isIntegerField
		{
			get
			{
				List<string> integerFields = new List<string> {
					"OBSCURE",
					"QUALITY",
					"RELEASE_TYPE",
					"DISCTOTAL",};
				if (integerFields.IndexOf(Key) != -1)
				{
					return true;
				}
				return false;
			}
		}

		#region BaseTextFrame Implementation
		protected override bool getExists()
		{
			if (isIntegerField)
			{
				// For integer fields, "0" and "-1" count as absent, so OBSCURE=0 reports false
				// while TITLE=0 reports true.
				return !string.IsNullOrEmpty(Content) && (Content != "0" && Content != "-1");
			}
			return !string.IsNullOrEmpty(Content);
		}

		/// <summary>
		/// REPLAYGAIN_REFERENCE_LOUDNESS is missing from the known list, so it would also qualify
		/// through !IsKnownField.
		/// </summary>
		public bool IsCopyNeeded => string.Equals("REPLAYGAIN_ALBUM_GAIN",Key)
		                            || string.Equals("REPLAYGAIN_ALBUM_PEAK",Key)
		                            || string.Equals("REPLAYGAIN_REFERENCE_LOUDNESS",Key)
		                            || string.Equals("REPLAYGAIN_TRACK_GAIN",Key)
		                            || string.Equals("REPLAYGAIN_TRACK_PEAK",Key)
		                            || string.Equals("H2_SUBTRACKS",Key)
		                            || !IsKnownField;

		public bool IsReplayGainField
		{
			get
			{
				List<string> replayGainFields = new List<string> {
					"REPLAYGAIN_TRACK_PEAK",
					"REPLAYGAIN_TRACK_GAIN",
					"REPLAYGAIN_ALBUM_PEAK",
					"REPLAYGAIN_ALBUM_GAIN",
					"REPLAYGAIN_REFERENCE_LOUDNESS",
				};
				if (replayGainFields.IndexOf(Key) != -1)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsKnownField
		{
			get
			{
				List<string> knownFields = new List<string>
				{
					"TITLE",
					"MUSICIP_PUID",
					"ALBUMVERSION",
					"ALBUM ARTIST",
					"ALBUMARTIST",
					"CATALOG NUMBER",
					"VERSION",
					"ALBUM",
					"TRACKNUMBER",
					"ARTIST",
					"ORGANIZATION",
					"COMMENT",
					"GENRE",
					"DATE",
					"LOCATION",
					"COPYRIGHT",
					"PUBLISHER",
					"ISRC",
					"LABELNO",
					"SOURCEMEDIA",
					"ENCODED-BY",
					"ENCODING",
					"COMPOSER",
					"LYRICIST",
					"CONDUCTOR",
					"ENSEMBLE",
					"PART",
					"RATING",
					"H2_SUBTITLE",
					"H2_ALBUM_SUBTITLE",
					"H2_BAND_ORCH",
					"H2_FEAT_ARTIST",
					"DISCNUMBER",
					"BPM",
					"H2_RATING",
					"ORIGYEAR",
					"MOOD",
					"ORIGINALLYRICIST",
					"ORIGINALTITLE",
					"PRODUCEDNOTICE",
					"PUBLISHERURL",
					"RELEASEYEAR",
					"PREFERENCE",
					"TEMPO",
					"BIOGRAPHY",
					"FILEOWNER",
					"INVOLVEDPEOPLES",
					"H2_MOOD",
					"MUSICIANCREDITS",
					"COMMERCIALURL",
					"CONTENCTGROUPDESCRIPTION",
					"CONTENTGROUPDESCRIPTION",
					"ORIGINALFILENAME",
					"ALBUMARTISTSORT",
					"ALBUMSORTORDER",
					"ARTISTSORT",
					"TITLESORTORDER",
					"SITUATION",
					"H2_SITUATION",
					"H2_PREFERENCE",
					"H2_TEMPO",
					"RELEASE_TYPE",
					"H2_RELEASE_YEAR",
					"H2_ASO",
					"H2_ARSO",
					"H2_TSO",
					"H2_BIO",
					"H2_CONDUCTOR",
					"H2_COMP",
					"H2_ENCODEDBY",
					"H2_FILEOWNER",
					"H2_ALBUM_ARTIST",
					"H2_SUBTRACKS",
					"H2_LYRICS",
					"LYRICS",
					"H2_LYRICIST",
					"H2_ORIGINAL_FILENAME",
					"H2_ORIGINAL_TITLE",
					"H2_ORIGINAL_ARTIST",
					"ORIGINALARTIST",
					"H2_ARTIST_URL",
					"H2_AUDIO_FILE_URL",
					"H2_LANGUAGE",
					"LANGUAGE",
					"H2_ORIGINAL_LYRICIST",
					"PART_OF_SERIES",
					"TAGGING_TIME",
					"QUALITY",
					"H2_ORIGINAL_DATE",
					"AUDIOFILEURL",
					"RADIOSTATIONURL",
					"AUTHORURL",
					"H2_ALBUM_GUID",
					"H2_MEDIA",
					"H2_SOFTWARE_SETTINGS",
					"H2_COMMERCIAL_URL",
					"H2_CONTENTGROUPDESCRIPTION",
					"H2_FILEOWNER",
					"H2_PRODUCEDNOTICE",
					"H2_PUBLISHERURL",
					"H2_RADIOSTATIONURL",
					"H2_TIPL",
					"H2_TMCL",
					"H2_CATALOG_NUMBER",
					"H2_ISRC",
					"REPLAYGAIN_TRACK_PEAK",
					"REPLAYGAIN_TRACK_GAIN",
					"REPLAYGAIN_ALBUM_PEAK",
					"REPLAYGAIN_ALBUM_GAIN"
				};

				if (knownFields.IndexOf(Key) != -1)
				{
					return true;
				}
				return false;
			}
		}

		override protected long getFrameSize()
		{
			// Must stay in step with SaveToStream: 4 length bytes plus the UTF-8 bytes of "KEY="
			// and the content. For example, "TITLE" with "Hi" gives 4 + 6 + 2 = 12.
			byte[] bytesValue = Encoding.UTF8.GetBytes(Content);
			string key = Key+"=";
			byte[] bytesKey = Encoding.UTF8.GetBytes(key);

			int len = bytesKey.Length + bytesValue.Length;
			return 4+len;
		}

		#endregion
	}
}
