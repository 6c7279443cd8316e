/*
 * Represents one Vorbis comment entry as a key and text content. LoadFromStream reads a 32-bit
 * length followed by a UTF-8 "KEY=value" string, upper-cases the key and splits off the content,
 * and SaveToStream writes the same layout back. getFrameSize predicts exactly the bytes
 * SaveToStream emits, so the two must change together. The key lists below classify entries by
 * exact, case-sensitive match, which works for loaded fields because loading upper-cases the key.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZalreLia.Helpers;

namespace ZalreLia.TagFormats.Vorbis
{
    public class VorbisCommentField : BaseTextFrame
    {
        /// <summary>
        /// Byte count read from the length prefix; it stays set even when the entry is skipped for
        /// running past the stream end.
        /// </summary>
        private int tagLength;
        private bool exists;

        public int TagLength => tagLength;

        public VorbisCommentField()
        {
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor above, so these defaults
        /// apply only when at least one argument is passed.
        /// </summary>
        public VorbisCommentField(string key = "", bool exists = false)
        {
            Key = key;
            this.exists = exists;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            // leaveOpen is true so disposing the reader does not close the caller's stream, and
            // ReadInt32 reads the prefix little-endian.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                tagLength = reader.ReadInt32();
                // An entry whose declared length runs past the stream end is skipped, leaving Key
                // and Content as they were.
                if (tagLength + stream.Position > stream.Length)
                    return;
                var frameText = stream.GetFixedSizeStringUtf8(tagLength);
                // Only the first '=' splits, so " artist=A=B" gives key "ARTIST" and content
                // "A=B"; text without '=' sets neither.
                var delimiter = frameText.IndexOf('=');
                if (delimiter > -1)
                {
                    var keyData = frameText.Substring(0, delimiter);
                    Key = keyData.Trim().ToUpperInvariant();
                    var contentData = frameText.Substring(delimiter + 1);
                    SetContent(contentData);
                }
                // Only an H2_RATING entry whose content parses as an integer is passed through
                // UpsizeSmallRating.
                if ((int.TryParse(Content, out var currentRating)) && (Key == "H2_RATING"))
                {
                    SetContent(CommonHelpers.UpsizeSmallRating(Content));
                }
            }
        }

        public override void SaveToStream(Stream stream)
        {
            // The length prefix counts UTF-8 bytes of "KEY=" plus the content: key "ARTIST" with
            // content "Abc" gives 7 + 3 = 10, and an "é" adds two bytes, not one.
            var contentString = Encoding.UTF8.GetBytes(Content);
            var keyString = Key + "=";
            var keyData = Encoding.UTF8.GetBytes(keyString);
            var totalSize = (keyData.Length + contentString.Length);
            // Only an int and raw byte arrays are written, so the writer's encoding does not
            // affect the output; the prefix is little-endian.
            using (var writer = new BinaryWriter(stream, Encoding.Default, true))
            {
                writer.Write(totalSize);
                writer.Write(keyData, 0, keyData.Length);
                writer.Write(contentString, 0, contentString.Length);
            }
        }

        /// <summary>
        /// Keys listed here count as absent in getExists when their content is "0" or "-1".
        /// </summary>
        private bool isIntegerField
        {
            get
            {
                var numbers = new List<string> {"OBSCURE", "QUALITY", "RELEASE_TYPE", "DISCTOTAL"};
                return numbers.IndexOf(Key) != -1;
            }
        }

        protected override bool getExists()
        {
            if (isIntegerField)
            {
                // For DISCTOTAL, content "0" reports false, while for TITLE the same "0" reports
                // true.
                return !string.IsNullOrEmpty(Content) && Content != "0" && Content != "-1";
            }
            return !string.IsNullOrEmpty(Content);
        }

        /// <summary>
        /// True for the five ReplayGain keys and H2_SUBTRACKS, and also for any key missing from
        /// IsKnownField, so unrecognised entries qualify too.
        /// </summary>
        public bool IsCopyNeeded =>
            string.Equals("REPLAYGAIN_ALBUM_GAIN", Key) ||
            string.Equals("REPLAYGAIN_ALBUM_PEAK", Key) ||
            string.Equals("REPLAYGAIN_REFERENCE_LOUDNESS", Key) ||
            string.Equals("REPLAYGAIN_TRACK_GAIN", Key) ||
            string.Equals("REPLAYGAIN_TRACK_PEAK", Key) ||
            string.Equals("H2_SUBTRACKS", Key) ||
            !IsKnownField;

        public bool IsReplayGainField => new List<string>
        {
            "REPLAYGAIN_TRACK_PEAK",
            "REPLAYGAIN_TRACK_GAIN",
            "REPLAYGAIN_ALBUM_PEAK",
            "REPLAYGAIN_ALBUM_GAIN",
            "REPLAYGAIN_REFERENCE_LOUDNESS"
        }.IndexOf(Key) != -1;

        /// <summary>
        /// Exact ordinal match against a fixed list rebuilt on each access; a lower-case or padded
        /// key is treated as unknown.
        /// </summary>
        public bool IsKnownField => new List<string>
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
        }.IndexOf(Key) != -1;

        /// <summary>
        /// Returns the total SaveToStream writes, including its Int32 prefix: key "ARTIST" and
        /// content "Abc" give 4 + 10 = 14.
        /// </summary>
        protected override long getFrameSize()
        {
            //size = 4 for tag length + size of key, '=' and content
            var contentString = Encoding.UTF8.GetBytes(Content);
            var keyString = Key + "=";
            var keyData = Encoding.UTF8.GetBytes(keyString);
            var totalSize = keyData.Length + contentString.Length;
            return 4 + totalSize;
        }
    }
}
