/*
 * Reads, edits and writes an APEv2 tag, kept in memory as one ordered list of key/value text
 * frames and picture frames. Loading starts at a stream position just past the tag's 32-byte
 * footer. It reads the footer to learn the tag size and item count, seeks back to the header or to
 * the first item, then parses every item. Getters find keys without regard to case, and many fall
 * back to an "H2_"-prefixed key; setters overwrite a matching frame or append a new one. Ratings
 * are stored as a single "H2_Rating" string and parsed into a second list after each load and each
 * SetRating. SaveToStream writes the header, the items and the footer at the stream's current
 * position, recomputing size and count from the frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Types;
using ZalreLia.Interfaces;
using ZalreLia.TagFormats.ID3v2;
using ZalreLia.Abstractions.Models;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Structs;

namespace ZalreLia.TagFormats.APEv2
{
    /// <summary>
    /// Exposes one APEv2 tag through the shared getter, setter and dictionary interfaces.
    /// Everything is backed by _frameList. Its order is the order items are written on save, and
    /// setString appends keys it has not seen at the end. BindInterfaces should run before members
    /// that read the settings or the custom field mapper.
    /// </summary>
    public class APEv2Tag : IBaseTag, ITagPropertyGetter, ITagPropertySetter, ITagDictionary
    {
        #region Methods
        /// <summary>
        /// Header and footer share this 32-byte layout: 8 bytes "APETAGEX", then 4 bytes version, 4
        /// bytes tag size, 4 bytes item count, 4 bytes flags and 8 reserved bytes. The seeks in
        /// LoadFromStream and the writers both rely on it.
        /// </summary>
        private const int APE_FOOTER_SIZE = 32;
        /// <summary>
        /// Marker at the start of both header and footer. On read it is compared as 8 ASCII chars;
        /// on write it is emitted as 8 bytes.
        /// </summary>
        private const string APE_HEADER_FOOTER_NAME = "APETAGEX";

        /// <summary>
        /// Set true only once a load has found a valid footer and header and read the items. Clear
        /// resets it. Exists and Size read it.
        /// </summary>
        private bool _tagExists;
        /// <summary>
        /// Taken from bit 0 of the header flags. Only ReadHeader assigns it, so a tag with no
        /// header leaves it unchanged.
        /// </summary>
        private bool _readOnly;
        /// <summary>
        /// Bit 31 of the flags. When read from the footer, it decides whether LoadFromStream seeks
        /// back to a header or straight to the first item.
        /// </summary>
        private bool _hasHeader;
        /// <summary>
        /// Bit 30 of the flags, as decoded by ReadFooter and ReadHeader.
        /// </summary>
        private bool _hasFooter;
        /// <summary>
        /// True when the 8 chars read at the footer position are "APETAGEX". Nothing else is parsed
        /// unless this holds.
        /// </summary>
        private bool _validFooter;
        /// <summary>
        /// True after a header was matched, and also when the footer says there is no header. In
        /// both cases the stream sits at the first item.
        /// </summary>
        private bool _validHeader;

        /// <summary>
        /// Size field from the footer, overwritten by the header's field when a header is read.
        /// LoadFromStream uses it to seek back from the footer. Size reports it while the tag
        /// exists.
        /// </summary>
        private int _tagSize;
        /// <summary>
        /// Item count from the footer or header. ReadIndividualFields reads exactly this many items
        /// in sequence.
        /// </summary>
        private int _numberOfItems;
        /// <summary>
        /// Start of the header when one was matched; otherwise start of the first item (no header)
        /// or 32 bytes past where the header check began.
        /// </summary>
        private long _offsetInStream;
        /// <summary>
        /// Stream from the last LoadFromStream. The private read helpers work on it at its current
        /// position, so they depend on the seeks made just before them.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// Settings passed to the rating, track and CD helpers. Null until BindInterfaces runs.
        /// </summary>
        private IIMTagSettings iimTagSettings;

        /// <summary>
        /// Optional mapper giving replacement keys for the ten custom fields. Every custom getter
        /// and setter checks it for null.
        /// </summary>
        private ICustomFieldMapper customFieldMapper;

        /// <summary>
        /// Every frame of the tag, text and picture alike. Lookups return the first frame whose key
        /// matches without regard to case, so a duplicate key read from a file stays hidden behind
        /// the first one.
        /// </summary>
        private readonly List<BaseTagField> _frameList = new List<BaseTagField>();
        /// <summary>
        /// POPM frames derived from the "H2_Rating" text. ConvertRatings rebuilds this list; it is
        /// never written to the stream directly.
        /// </summary>
        private readonly List<Id3V2POPMFrame> ratingsList = new List<Id3V2POPMFrame>();


        /// <summary>
        /// Copies each text frame of the source into this tag through setString. Matching keys are
        /// overwritten, keys not present are appended, and frames that only this tag has are kept.
        /// Picture frames are not copied.
        /// </summary>
        public void CopyFrom(APEv2Tag source)
        {
            foreach (BaseTagField frame in source._frameList)
                if (frame is APEv2TextFrame)
                {
                    var frameCheck = (APEv2TextFrame) frame;
                    setString(frameCheck.Key, frameCheck.Content);
                }
        }

        /// <summary>
        /// Same as CopyFrom, but only text frames whose IsCopyNeeded flag is set are transferred.
        /// </summary>
        public void CopyNeededFields(APEv2Tag source)
        {
            foreach (BaseTagField frame in source._frameList)
                if (frame is APEv2TextFrame)
                {
                    var frameCheck = (APEv2TextFrame) frame;
                    if (frameCheck.IsCopyNeeded)
                        setString(frameCheck.Key, frameCheck.Content);
                }
        }

        /// <summary>
        /// Blanks the content of every frame whose key contains "H2_" anywhere, with case counted.
        /// The frames themselves stay in the list.
        /// </summary>
        public void ClearFrames()
        {
            foreach (BaseTagField field in _frameList)
                // Most fields are always retained, but to clear when saveing from track, these need to clear.
                if (field.Key.IndexOf("H2_") != -1)
                    ((APEv2TextFrame) field).Content = string.Empty;
        }

        /// <summary>
        /// Looks up any key by name. A missing key gives an empty string, not null.
        /// </summary>
        public string GetNamedTag(string key)
        {
            return GetStringOrDefault(key);
        }

        /// <summary>
        /// Rebuilds ratingsList from "H2_Rating", whose entries are separated by ';'. An entry with
        /// '=' splits at the first '=' into e-mail and rating; an entry without one is a bare
        /// rating with an empty e-mail. For example, "a=200;50" yields ("a", 200) and ("", 50). An
        /// empty or missing string leaves the list empty.
        /// </summary>
        private void ConvertRatings()
        {
            ratingsList.Clear();
            var ratingsString = GetStringOrDefault("H2_Rating");
            if (!string.IsNullOrEmpty(ratingsString))
            {
                List<string> ratingsSplit = ratingsString.Split(';').ToList();
                foreach (string rs in ratingsSplit)
                {
                    int equalPos = rs.IndexOf('=');
                    if (equalPos != -1)
                    {
                        string email = rs.Substring(0, equalPos);
                        int rating;
                        // A rating that fails to parse leaves 0. The byte cast below keeps only
                        // the low 8 bits, so 300 becomes 44.
                        int.TryParse(rs.Substring(equalPos + 1), out rating);
                        var newItem = new Id3V2POPMFrame("POPM");
                        newItem.EMail = email;
                        newItem.Rating = (byte)rating;
                        ratingsList.Add(newItem);
                    }
                    else
                    {
                        int rating;
                        // Same parsing as above: non-numeric text gives 0, and the value is
                        // truncated to a byte.
                        int.TryParse(rs, out rating);
                        var newItem = new Id3V2POPMFrame("POPM");
                        newItem.EMail = string.Empty;
                        newItem.Rating = (byte)rating;
                        ratingsList.Add(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the settings and mapper used later by ratings, track and CD formatting, and the
        /// custom fields. It can be called again to replace them.
        /// </summary>
        public void BindInterfaces(IIMTagSettings iimTagSettings, ICustomFieldMapper customFieldMapper)
        {
            this.iimTagSettings = iimTagSettings;
            this.customFieldMapper = customFieldMapper;
        }

        /// <summary>
        /// The stream position after the first seek must be the end of the tag, right after its
        /// footer. The method moves 32 bytes back from there to read the footer. The frame list is
        /// emptied first, so a failed load leaves no frames, and ratings are rebuilt whatever the
        /// outcome.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            _frameList.Clear();

            _stream = stream;
            _stream.Seek(offset, seekOrigin);
            // Steps back over the 32-byte footer. ReadFooter consumes exactly 32 bytes, so
            // afterwards the stream is back at the tag's end.
            _stream.Seek(-APE_FOOTER_SIZE, SeekOrigin.Current);

            ReadFooter();

            if (_validFooter)
            {
                if (_hasHeader)
                {
                    // The footer's size covers the items plus the footer but not the header. Going
                    // back size + 32 from the tag's end therefore lands on the header's first
                    // byte. Example: tag size 100 moves 132 bytes back.
                    stream.Seek(-(_tagSize + APE_FOOTER_SIZE), SeekOrigin.Current);
                    ReadHeader();
                }
                else
                {
                    // With no header, size bytes back from the tag's end is the first item,
                    // because the size includes the footer.
                    stream.Seek(-_tagSize, SeekOrigin.Current);
                    _offsetInStream = stream.Position;
                    _validHeader = true;
                }
                if (_validHeader)
                {
                    // At this point the stream is at the first item in both branches.
                    ReadIndividualFields();
                    _tagExists = true;
                }
            }
            ConvertRatings();
        }

        /// <summary>
        /// Reads a 32-byte header at the current position. On success it overwrites size, count and
        /// flags with the header's values and leaves the stream at the first item. The version must
        /// equal 2000 to set _tagExists here.
        /// </summary>
        private void ReadHeader()
        {
            // The reader is opened with leaveOpen set to true, so disposing it does not close
            // _stream.
            using (var sReader = new BinaryReader(_stream, System.Text.Encoding.ASCII, true))
            {
                if (new string(sReader.ReadChars(APE_HEADER_FOOTER_NAME.Length)) == APE_HEADER_FOOTER_NAME)
                {
                    // Records where the header starts, which is 8 bytes before the position after
                    // reading the marker.
                    _offsetInStream = _stream.Position - APE_HEADER_FOOTER_NAME.Length;
                    int version = sReader.ReadInt32();
                    _tagExists = version == 2000;
                    _tagSize = sReader.ReadInt32();
                    _numberOfItems = sReader.ReadInt32();
                    var flag = (uint) sReader.ReadInt32();
                    // Bit 31 of the header flags says the tag contains a header.
                    _hasHeader = (byte) ((flag & (1u << 31)) >> 31) == 1;
                    _hasFooter = (byte) ((flag & (1u << 30)) >> 30) == 1;
                    // Bit 0 marks the tag as read-only.
                    _readOnly = (byte) (flag & 1u) == 1;
                    // Skips the 8 reserved bytes so the stream ends on the first item.
                    sReader.ReadChars(8);
                    _validHeader = true;
                }
                else
                {
                    // Returns to the start of the expected header, then moves 32 bytes forward, a
                    // net gain of 24 from where the marker read ended.
                    _stream.Seek(-APE_HEADER_FOOTER_NAME.Length, SeekOrigin.Current);
                    _stream.Seek(APE_FOOTER_SIZE, SeekOrigin.Current);
                    _offsetInStream = _stream.Position;
                    _tagExists = false;
                    _validHeader = false;
                }
            }
        }

        /// <summary>
        /// Reads all 32 footer bytes at the current position, whether or not the marker matches.
        /// The stream therefore always ends 32 bytes further on, which the seeks in LoadFromStream
        /// count on. The version field is read and discarded.
        /// </summary>
        private void ReadFooter()
        {
            using (var sReader = new BinaryReader(_stream, System.Text.Encoding.ASCII, true))
            {
                var footerString = new string(sReader.ReadChars(APE_HEADER_FOOTER_NAME.Length));
                _validFooter = footerString == APE_HEADER_FOOTER_NAME;
                sReader.ReadInt32();
                _tagSize = sReader.ReadInt32();
                _numberOfItems = sReader.ReadInt32();
                var flag = (uint) sReader.ReadInt32();
                // Bit 31 tells whether a header precedes the items; LoadFromStream branches on it.
                _hasHeader = (byte) ((flag & (1u << 31)) >> 31) == 1;
                _hasFooter = (byte) ((flag & (1u << 30)) >> 30) == 1;
                // Skips the 8 reserved bytes.
                sReader.ReadChars(8);
            }
        }

        /// <summary>
        /// Reads _numberOfItems items back to back from the current stream position.
        /// </summary>
        private void ReadIndividualFields()
        {
            for (int i = 0; i < _numberOfItems; i++)
            {
                long pos = _stream.Position;
                var apeFrame = new APEv2TextFrame();
                // Each item is first parsed as text; the text frame reports whether the item is a
                // picture.
                apeFrame.LoadFromStream(_stream, false);

                if (apeFrame.IsPicture)
                {
                    // Picture items are parsed a second time from their start as image frames.
                    // Their key is forced to "IMAGE", which Pictures and SetPictures match on.
                    _stream.Position = pos;
                    var pictureFrame = new APEv2ImageFrame();
                    pictureFrame.LoadFromStream(_stream, false);
                    pictureFrame.Key = "IMAGE";
                    _frameList.Add(pictureFrame);
                }
                else if (!string.IsNullOrEmpty(apeFrame.Key))
                    _frameList.Add(apeFrame);
            }
        }

        /// <summary>
        /// Returns the first frame matching the key without regard to case, or an empty string when
        /// none matches. A null key matches nothing. The match is cast to a text frame.
        /// </summary>
        private string GetStringOrDefault(string key)
        {
            BaseTagField frame =
                _frameList.FirstOrDefault(k => k.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            return frame != null ? ((APEv2TextFrame) frame).Content : string.Empty;
        }

        private int GetIntOrDefault(string key)
        {
            // Missing or non-numeric content gives -1. For example, "7" gives 7, while "" and
            // "abc" give -1.
            return int.TryParse(GetStringOrDefault(key), out int num) ? num : -1;
        }

        /// <summary>
        /// Empty content gives a default IMDate. Otherwise IMDate.Populate parses the stored text.
        /// </summary>
        private IMDate GetIMDateOrDefault(string key)
        {
            var content = GetStringOrDefault(key);
            if (!string.IsNullOrEmpty(content))
            {
                var date = new IMDate();
                date.Populate(content);
                return date;
            }

            return new IMDate();
        }

        /// <summary>
        /// Empty content gives Current = -1 and Total = -1. The CD getters test for -1 to decide
        /// when to try the next key.
        /// </summary>
        private IMTrackNumber GetIMTrackNumberOrDefault(string key)
        {
            var content = GetStringOrDefault(key);
            if (!string.IsNullOrEmpty(content))
            {
                var trackNum = new IMTrackNumber();
                trackNum.Populate(content);
                return trackNum;
            }

            return new IMTrackNumber() { Current = -1, Total = -1 };
        }

        /// <summary>
        /// Returns the byte size written into the header and footer: the 32-byte footer plus every
        /// item whose frame exists, excluding the header. numItems counts the same items. This sum
        /// must stay in step with what the frames' SaveToStream writes, because readers seek back
        /// by it.
        /// </summary>
        private int calculateTagSize(out int numItems)
        {
            numItems = 0;
            int ret = APE_FOOTER_SIZE;
            foreach (BaseTagField tagFrame in _frameList)
            {
                if (tagFrame is APEv2TextFrame)
                {
                    if (tagFrame.Exists)
                    {
                        var frame = (APEv2TextFrame) tagFrame;
                        // Per text item: 8 bytes (value length and item flags), the key, a 1-byte
                        // terminator, and the UTF-8 value. Example: "Artist" with "Abc" adds 8 + 6
                        // + 1 + 3 = 18. Key.Length counts chars, which equals bytes only for ASCII
                        // keys.
                        ret += 8 + frame.Key.Length + 1 + System.Text.Encoding.UTF8.GetByteCount(frame.Content);
                        numItems++;
                    }
                }
                else if (tagFrame is APEv2ImageFrame)
                {
                    var ImageFrame = (APEv2ImageFrame) tagFrame;
                    if (ImageFrame.Exists)
                    {
                        // An image item's key is counted as the display name of its picture type,
                        // not "IMAGE".
                        string pictureContent = ZalreLia.Abstractions.Helpers.TagHelpers.PictureTypeDisplayName(ImageFrame.PictureType);
                        // 8 fixed bytes, the key plus terminator, the UTF-8 description plus
                        // terminator, then the raw picture bytes.
                        ret += 8 + pictureContent.Length + 1 + System.Text.Encoding.UTF8.GetByteCount(ImageFrame.Description) + 1 + ImageFrame.PictureData.Length;
                        numItems++;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes a 32-byte header at the stream's current position. Size and count come from
        /// calculateTagSize. BinaryWriter writes the integers little-endian, and leaveOpen keeps
        /// the stream open.
        /// </summary>
        private void writeHeader(Stream stream)
        {
            using (var aWriter = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                // All marker chars are ASCII, so these UTF-8 bytes are the same 8 bytes the footer
                // writes.
                byte[] apeHeaderBytes = System.Text.Encoding.UTF8.GetBytes(APE_HEADER_FOOTER_NAME);
                aWriter.Write(apeHeaderBytes, 0, apeHeaderBytes.Length);

                int version = 2000;
                aWriter.Write(version);

                int numItems;
                int size = calculateTagSize(out numItems);
                aWriter.Write(size);
                aWriter.Write(numItems);

                // Bit 31 says the tag has a header. Bit 29 is added; uint.MaxValue & (1u << 29) is
                // just 1u << 29. That bit is set only here and not in the footer.
                var flags = (1u << 31);
                flags += uint.MaxValue & (1u << 29);
                aWriter.Write(flags);
                // Two zero ints fill the 8 reserved bytes, completing 32 bytes.
                int zero = 0;
                aWriter.Write(zero);
                aWriter.Write(zero);
            }
        }

        /// <summary>
        /// Writes the existing frames in list order. The same Exists test as in calculateTagSize
        /// keeps the written items in line with the counted size and number.
        /// </summary>
        private void writeIndividualFields(Stream stream)
        {
            foreach (BaseTagField tagFrame in _frameList)
            {
                if (tagFrame is APEv2TextFrame)
                {
                    var frame = (APEv2TextFrame) tagFrame;
                    if (frame.Exists)
                    {
                        frame.SaveToStream(stream);
                    }
                }
                else if (tagFrame is APEv2ImageFrame)
                {
                    var imageFrame = (APEv2ImageFrame) tagFrame;
                    if (imageFrame.Exists)
                    {
                        imageFrame.SaveToStream(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the 32-byte footer. Its fields match the header's except bit 29. Because bit 31
        /// is set, a later LoadFromStream will look for the header that writeHeader put before the
        /// items.
        /// </summary>
        private void writeFooter(Stream stream)
        {
            using (var aWriter = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                byte[] apeFooterBytes = System.Text.Encoding.ASCII.GetBytes(APE_HEADER_FOOTER_NAME);
                aWriter.Write(apeFooterBytes, 0, apeFooterBytes.Length);

                int version = 2000;
                aWriter.Write(version);

                int numItems;
                // Recomputed here, not shared with writeHeader, so both calls must see the same
                // frames.
                int size = calculateTagSize(out numItems);
                aWriter.Write(size);
                aWriter.Write(numItems);

                var flags = (1u << 31);
                aWriter.Write(flags);
                int zero = 0;
                aWriter.Write(zero);
                aWriter.Write(zero);
            }
        }


        /// <summary>
        /// Writes the whole tag at the stream's current position, in the order header, items,
        /// footer. The footer must come last because loading locates the tag from its end. Nothing
        /// is truncated or repositioned here.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            writeHeader(stream);
            writeIndividualFields(stream);
            writeFooter(stream);
        }

        /// <summary>
        /// Removes all pictures, then blanks the content of every other frame whose key,
        /// upper-cased, is not one of the six gain keys below. Blanked frames stay in the list.
        /// </summary>
        public void ClearAllExceptReplayGain()
        {
            var keepTheseFields = new List<string>() {"REPLAYGAIN_ALBUM_GAIN", "REPLAYGAIN_ALBUM_PEAK", "REPLAYGAIN_TRACK_GAIN", "REPLAYGAIN_TRACK_PEAK", "MP3GAIN_ALBUM_MINMAX", "MP3GAIN_MINMAX"};

            // Pictures go first, so the loop only meets frames it can cast to text frames.
            SetPictures(new List<IMPictureFrame>());
            foreach (BaseTagField field in _frameList)
                if (keepTheseFields.IndexOf(field.Key.ToUpperInvariant()) == -1)
                    ((APEv2TextFrame) field).Content = string.Empty;
        }

        /// <summary>
        /// Empties frames and ratings and marks the tag as absent. Offset, size and flag fields
        /// keep their last values, but Size reports 0 while Exists is false.
        /// </summary>
        public void Clear()
        {
            _frameList.Clear();
            ratingsList.Clear();
            _tagExists = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Position recorded by the last load (see _offsetInStream).
        /// </summary>
        public long OffsetInStream => _offsetInStream;

        public bool Exists => _tagExists;

        public string Name => "APE";

        public string Version => "2.0";

        /// <summary>
        /// The size field last read, which does not include the header. It is 0 whenever the tag is
        /// not marked as existing.
        /// </summary>
        public long Size => Exists ? _tagSize : 0;

        #region Get Properties
        /// <summary>
        /// Plain getters return the first matching key's content, or an empty string.
        /// </summary>
        public string Artist => GetStringOrDefault("Artist");
        public string Title => GetStringOrDefault("Title");
        public string Album => GetStringOrDefault("Album");
        public string Comment => GetStringOrDefault("Comment");
        public string Genre => GetStringOrDefault("Genre");

        public string ISRC => GetStringOrDefault("ISRC");

        /// <summary>
        /// The getters of this form try the plain key first and then the "H2_" key. Their setters
        /// write only the plain key. Setting an empty value therefore lets a stored "H2_" value
        /// show through again.
        /// </summary>
        public string Lyrics
        {
            get
            {
                string temp = GetStringOrDefault("Lyrics");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Lyrics");
                return temp;
            }
        }

        public string Subtitle => GetStringOrDefault("Subtitle");

        public string AlbumArtist
        {
            get
            {
                string temp = GetStringOrDefault("AlbumArtist");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_AlbumArtist");
                return temp;
            }
        }

        public string Remix
        {
            get
            {
                string temp = GetStringOrDefault("Remix");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Remix");
                return temp;
            }
        }

        public string ArtistSortOrder
        {
            get
            {
                string temp = GetStringOrDefault("ArtistSortOrder");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_ArtistSortOrder");
                return temp;
            }
        }

        public string AlbumSortOrder
        {
            get
            {
                string temp = GetStringOrDefault("AlbumSortOrder");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_AlbumSortOrder");
                return temp;
            }
        }

        public string TitleSortOrder
        {
            get
            {
                string temp = GetStringOrDefault("TitleSortOrder");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_TitleSortOrder");
                return temp;
            }
        }

        public string BandOrchestra
        {
            get
            {
                string temp = GetStringOrDefault("BandOrchestra");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_BandOrchestra");
                return temp;
            }
        }

        /// <summary>
        /// Getter and setter share the key "Bibliography".
        /// </summary>
        public string Biography => GetStringOrDefault("Bibliography");

        /// <summary>
        /// Tries "BPM", then "MM/BPM", then "WM/BPM". SetBpm writes only "BPM".
        /// </summary>
        public string Bpm
        {
            get
            {
                string temp = GetStringOrDefault("BPM");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("MM/BPM");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("WM/BPM");
                return temp;
            }
        }

        public string Composer => GetStringOrDefault("Composer");

        public string Conductor => GetStringOrDefault("Conductor");

        public string Copyright => GetStringOrDefault("Copyright");

        public string EncodedBy
        {
            get
            {
                string temp = GetStringOrDefault("EncodedBy");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_EncodedBy");
                return temp;
            }
        }

        public string Lyricist
        {
            get
            {
                string temp = GetStringOrDefault("Lyricist");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Lyricist");
                return temp;
            }
        }

        public string Mood
        {
            get
            {
                string temp = GetStringOrDefault("Mood");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Mood");
                return temp;
            }
        }

        public string OriginalFilename
        {
            get
            {
                string temp = GetStringOrDefault("OriginalFilename");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_OriginalFilename");
                return temp;
            }
        }

        public string Preference
        {
            get
            {
                string temp = GetStringOrDefault("Preference");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Preference");
                return temp;
            }
        }

        public string Publisher => GetStringOrDefault("Publisher");

        public string Situation
        {
            get
            {
                string temp = GetStringOrDefault("Situation");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Situation");
                return temp;
            }
        }

        /// <summary>
        /// Getter and setter share the key "Record Location".
        /// </summary>
        public string Studio => GetStringOrDefault("Record Location");

        public string Tempo
        {
            get
            {
                string temp = GetStringOrDefault("Tempo");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Tempo");
                return temp;
            }
        }

        public string OriginalTitle
        {
            get
            {
                string temp = GetStringOrDefault("OriginalTitle");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_OriginalTitle");
                return temp;
            }
        }

        public string OriginalArtist
        {
            get
            {
                string temp = GetStringOrDefault("OriginalArtist");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_OriginalArtist");
                return temp;
            }
        }

        public string ArtistUrl
        {
            get
            {
                string temp = GetStringOrDefault("ArtistURL");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_ArtistURL");
                return temp;
            }
        }

        public string AudioFileUrl
        {
            get
            {
                string temp = GetStringOrDefault("AudioFileURL");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_AudioFileURL");
                return temp;
            }
        }

        public string OriginalLyricist
        {
            get
            {
                string temp = GetStringOrDefault("OriginalLyricist");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_OriginalLyricist");
                return temp;
            }
        }

        public string Language => GetStringOrDefault("Language");

        public string PartOfSeries
        {
            get
            {
                string temp = GetStringOrDefault("PartOfSeries");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_PartOfSeries");
                return temp;
            }
        }

        public string Subtracks => GetStringOrDefault("H2_Subtracks");

        /// <summary>
        /// Both track getters parse "Track" and give -1 when it is missing.
        /// </summary>
        public int CurrentTrack => GetIMTrackNumberOrDefault("Track").Current;

        public int TotalTracks => GetIMTrackNumberOrDefault("Track").Total;

        /// <summary>
        /// Tries "CD", then "Discnumber", then "H2_CD", moving on while Current is -1. TotalCds
        /// runs the same chain on Total, so the two values can come from different keys.
        /// </summary>
        public int CurrentCd
        {
            get
            {
                var temp = GetIMTrackNumberOrDefault("CD");
                if (temp.Current == -1)
                    temp = GetIMTrackNumberOrDefault("Discnumber");
                if (temp.Current == -1)
                    temp = GetIMTrackNumberOrDefault("H2_CD");
                return temp.Current;
            }
        }

        public int TotalCds
        {
            get
            {
                var temp = GetIMTrackNumberOrDefault("CD");
                if (temp.Total == -1)
                    temp = GetIMTrackNumberOrDefault("Discnumber");
                if (temp.Total == -1)
                    temp = GetIMTrackNumberOrDefault("H2_CD");
                return temp.Total;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the e-mail in ratingsList. Returns null when there is
        /// none.
        /// </summary>
        private Id3V2POPMFrame findRating(string name)
        {
            return ratingsList.FirstOrDefault(k => k.EMail == name);
        }

        /// <summary>
        /// Delegates to CommonHelpers with the bound settings and the parsed rating frames.
        /// </summary>
        public int Rating => CommonHelpers.GetRatingFromList(iimTagSettings, ratingsList);

        public IEnumerable<IId3V2POPMFrame> Ratings => ratingsList;

        /// <summary>
        /// Reads "Obscure" and falls back to "H2_Obscure" only when the first gives -1, that is
        /// when it is missing or not numeric.
        /// </summary>
        public int Obscure
        {
            get
            {
                int temp = GetIntOrDefault("Obscure");
                if (temp == -1)
                    temp = GetIntOrDefault("H2_Obscure");
                return temp;
            }
        }

        public string AlbumSubtitle
        {
            get
            {
                string temp = GetStringOrDefault("SetSubtitle");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_SetSubtitle");
                return temp;
            }
        }

        public string Media
        {
            get
            {
                string temp = GetStringOrDefault("Media");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Media");
                return temp;
            }
        }

        public string SoftwareSettings
        {
            get
            {
                string temp = GetStringOrDefault("SoftwareSettings");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_SoftwareSettings");
                return temp;
            }
        }

        public string AlbumArtistSortOrder
        {
            get
            {
                string temp = GetStringOrDefault("AlbumArtistSort");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_AlbumArtistSO");
                return temp;
            }
        }

        /// <summary>
        /// Tries the mapper's key first, when a mapper is bound, then "Custom1", then "H2_Custom1".
        /// A null mapped key matches nothing and falls through. The other nine custom getters
        /// follow the same order.
        /// </summary>
        public string CustomTagField1
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap1);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom1");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom1");
                return temp;
            }
        }

        public string CustomTagField2
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap2);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom2");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom2");
                return temp;
            }
        }

        public string CustomTagField3
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap3);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom3");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom3");
                return temp;
            }
        }

        public string CustomTagField4
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap4);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom4");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom4");
                return temp;
            }
        }

        public string CustomTagField5
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap5);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom5");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom5");
                return temp;
            }
        }

        public string CustomTagField6
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap6);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom6");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom6");
                return temp;
            }
        }

        public string CustomTagField7
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap7);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom7");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom7");
                return temp;
            }
        }

        public string CustomTagField8
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap8);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom8");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom8");
                return temp;
            }
        }

        public string CustomTagField9
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap9);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom9");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom9");
                return temp;
            }
        }

        public string CustomTagField10
        {
            get
            {
                string temp = string.Empty;
                if(this.customFieldMapper!=null)
                    temp = GetStringOrDefault(customFieldMapper.CustomFieldMap10);
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("Custom10");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_Custom10");
                return temp;
            }
        }

        public string InitialKey => GetStringOrDefault("InitialKey");

        public string Albumversion => GetStringOrDefault("AlbumVersion");

        public string ContentGroupDescription
        {
            get
            {
                string temp = GetStringOrDefault("ContentGroupDescription");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_ContentGroupDescription");
                return temp;
            }
        }

        public string CommercialUrl
        {
            get
            {
                string temp = GetStringOrDefault("CommercialURL");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_CommercialURL");
                return temp;
            }
        }

        public string RadioStationUrl
        {
            get
            {
                string temp = GetStringOrDefault("RadioStationURL");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_RadioStationURL");
                return temp;
            }
        }

        public string PublisherUrl
        {
            get
            {
                string temp = GetStringOrDefault("PublisherURL");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_PublisherURL");
                return temp;
            }
        }

        public string InvolvedPeoples => GetStringOrDefault("H2_TIPL");

        public string MusicianCreditsList => GetStringOrDefault("H2_TMCL");

        public string Owner
        {
            get
            {
                string temp = GetStringOrDefault("FileOwner");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_FileOwner");
                return temp;
            }
        }

        public string ProducedNotice
        {
            get
            {
                string temp = GetStringOrDefault("ProducedNotice");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_ProducedNotice");
                return temp;
            }
        }

        public string CatalogNumber
        {
            get
            {
                string temp = GetStringOrDefault("CatalogNumber");
                if (string.IsNullOrEmpty(temp))
                    temp = GetStringOrDefault("H2_CatalogNumber");
                return temp;
            }
        }

        public string MultipleArtists => GetStringOrDefault("H2_MultipleArtists");

        public string Puid => GetStringOrDefault("Musicip_Puid");

        public string MusicBrainzArtistId => GetStringOrDefault("Musicbrainz_Artistid");

        public string MusicBrainzAlbumId => GetStringOrDefault("Musicbrainz_Albumid");

        public string MusicBrainzRecordingId => GetStringOrDefault("Musicbrainz_Trackid");

        public string DiscogsReleaseId => GetStringOrDefault("Discogs_ReleaseId");

        public string DiscogsArtistId => GetStringOrDefault("Discogs_ArtistId");

        public string AcoustIdFingerprint => GetStringOrDefault("Acoustid_Fingerprint");

        public string AcoustId => GetStringOrDefault("Acoustid");

        public string AccurateRipId => GetStringOrDefault("AccurateRipDiscID");

        /// <summary>
        /// A missing or non-numeric value is cast from -1.
        /// </summary>
        public ReleaseTypes ReleaseType => (ReleaseTypes) GetIntOrDefault("ReleaseType");

        public TrackQuality Quality => CommonHelpers.GetTrackQuality(GetStringOrDefault("Quality"));

        /// <summary>
        /// Collects frames whose key is exactly "IMAGE", with case counted, and maps each one to a
        /// new IMPictureFrame, keeping list order.
        /// </summary>
        public List<IMPictureFrame> Pictures
        {
            get
            {
                IEnumerable<BaseTagField> pictures = _frameList.Where(k => k.Key == "IMAGE");
                var picFrames = new List<IMPictureFrame>();
                foreach (BaseTagField p in pictures)
                {
                    IMPictureFrame frame = ((APEv2ImageFrame) p).MapToImPictureFrame();
                    picFrames.Add(frame);
                }

                return picFrames;
            }
        }

        /// <summary>
        /// Only a year is kept, parsed as an int, so a missing or non-numeric value gives Year =
        /// -1. RecordingDate and TaggingTime work the same way.
        /// </summary>
        public IMDate OriginalRecordingDate => new IMDate() { Year = GetIntOrDefault("OriginalRecordingDate") };

        public IMDate RecordingDate => new IMDate() { Year = GetIntOrDefault("Record Date") };

        public IMDate TaggingTime => new IMDate() { Year = GetIntOrDefault("H2_TaggingTime") };

        /// <summary>
        /// Unlike the dates above, the stored text goes through IMDate.Populate. SetReleaseDate
        /// stores only the year.
        /// </summary>
        public IMDate ReleaseDate => GetIMDateOrDefault("ReleaseYear");

        #endregion

        #region Set Properties
        /// <summary>
        /// Updates the content of the first frame matching the key without regard to case, keeping
        /// that frame's key spelling. If none matches, it appends a new text frame with the key as
        /// given. For example, with a stored "ARTIST" frame, SetArtist changes its content and the
        /// key stays "ARTIST".
        /// </summary>
        private void setString(string key, string content)
        {
            BaseTagField frame = _frameList.FirstOrDefault(k => k.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            if (frame != null)
                ((APEv2TextFrame)frame).Content = content;
            else
            {
                var newFrame = new APEv2TextFrame {Key = key, Content = content};
                _frameList.Add(newFrame);
            }
        }

        /// <summary>
        /// Stores the number as its ToString text. GetIntOrDefault reads it back.
        /// </summary>
        private void setInt(string key, int value)
        {
            setString(key, value.ToString());
        }

        public void SetArtist(string artist)
        {
            setString("Artist", artist);
        }

        public void SetTitle(string title)
        {
            setString("Title", title);
        }

        public void SetAlbum(string album)
        {
            setString("Album", album);
        }

        public void SetComment(string comment)
        {
            setString("Comment", comment);
        }

        public void SetGenre(string genre)
        {
            setString("Genre", genre);
        }

        public void SetISRC(string isrc)
        {
            setString("ISRC", isrc);
        }

        public void SetLyrics(string lyrics)
        {
            setString("Lyrics", lyrics);
        }

        public void SetSubtitle(string subtitle)
        {
            setString("Subtitle", subtitle);
        }

        public void SetAlbumArtist(string albumArtist)
        {
            setString("AlbumArtist", albumArtist);
        }

        public void SetRemix(string remix)
        {
            setString("Remix", remix);
        }

        public void SetArtistSortOrder(string artistSortOrder)
        {
            setString("ArtistSortOrder", artistSortOrder);
        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {
            setString("AlbumSortOrder", albumSortOrder);
        }

        public void SetTitleSortOrder(string titleSortOrder)
        {
            setString("TitleSortOrder", titleSortOrder);
        }

        public void SetBandOrchestra(string bandOrchestra)
        {
            setString("BandOrchestra", bandOrchestra);
        }

        public void SetBiography(string biography)
        {
            setString("Bibliography", biography);
        }

        public void SetBpm(string bpm)
        {
            setString("BPM", bpm);
        }

        public void SetComposer(string composer)
        {
            setString("Composer", composer);
        }

        public void SetConductor(string conductor)
        {
            setString("Conductor", conductor);
        }

        public void SetCopyright(string copyright)
        {
            setString("Copyright", copyright);
        }

        public void SetEncodedBy(string encodedBy)
        {
            setString("EncodedBy", encodedBy);
        }

        public void SetLyricist(string lyricist)
        {
            setString("Lyricist", lyricist);
        }

        public void SetMood(string mood)
        {
            setString("Mood", mood);
        }

        public void SetOriginalFilename(string originalFilename)
        {
            setString("OriginalFilename", originalFilename);
        }

        public void SetPreference(string preference)
        {
            setString("Preference", preference);
        }

        public void SetPublisher(string publisher)
        {
            setString("Publisher", publisher);
        }

        public void SetSituation(string situation)
        {
            setString("Situation", situation);
        }

        public void SetStudio(string studio)
        {
            setString("Record Location", studio);
        }

        public void SetTempo(string tempo)
        {
            setString("Tempo", tempo);
        }

        public void SetOriginalTitle(string originalTitle)
        {
            setString("OriginalTitle", originalTitle);
        }

        public void SetOriginalArtist(string originalArtist)
        {
            setString("OriginalArtist", originalArtist);
        }

        public void SetArtistUrl(string artistUrl)
        {
            setString("ArtistURL", artistUrl);
        }

        public void SetAudioFileUrl(string audioFileUrl)
        {
            setString("AudioFileURL", audioFileUrl);
        }

        public void SetOriginalLyricist(string originalLyricist)
        {
            setString("OriginalLyricist", originalLyricist);
        }

        public void SetLanguage(string language)
        {
            setString("Language", language);
        }

        public void SetPartOfSeries(string partOfSeries)
        {
            setString("PartOfSeries", partOfSeries);
        }

        public void SetSubtracks(string subtracks)
        {
            setString("H2_Subtracks", subtracks);
        }

        /// <summary>
        /// The text form comes from IMTrackNumber using the bound settings. CurrentTrack and
        /// TotalTracks parse it back.
        /// </summary>
        public void SetTrack(IMTrackNumber track)
        {
            setString("Track", track.ContentAsString(iimTagSettings));
        }

        public void SetCD(IMTrackNumber cd)
        {
            setString("CD", cd.ContentAsString(iimTagSettings));
        }

        /// <summary>
        /// Joins the frames as "email=rating" with ';' between them, stores the result in
        /// "H2_Rating" and re-parses it into ratingsList. An e-mail must not contain ';' or '=' to
        /// survive the parse. No frames stores an empty string.
        /// </summary>
        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings)
        {
            var ratingsString = string.Empty;
            foreach (IId3V2POPMFrame id3Frame in ratings)
            {
                ratingsString += string.Format("{0}={1}", id3Frame.EMail, id3Frame.Rating);
                ratingsString += ";";
            }
            // Drops the trailing ';' added after the last entry.
            if (!string.IsNullOrEmpty(ratingsString))
                ratingsString = ratingsString.Substring(0, ratingsString.Length - 1);
            setString("H2_Rating", ratingsString);
            ConvertRatings();
        }

        public void SetObscure(int obscure)
        {
            setInt("Obscure", obscure);
        }

        public void SetReleaseType(ReleaseTypes releaseType)
        {
            setInt("ReleaseType", (int) releaseType);
        }

        public void SetQuality(TrackQuality quality)
        {
            setInt("Quality", (int) quality);
        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {
            setString("SetSubtitle", albumSubtitle);
        }

        public void SetMedia(string media)
        {
            setString("Media", media);
        }

        public void SetSoftwareSettings(string softwareSettings)
        {
            setString("SoftwareSettings", softwareSettings);
        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {
            setString("AlbumArtistSort", albumArtistSortOrder);
        }

        /// <summary>
        /// Writes to the mapper's key when a mapper is bound and the key is non-empty; otherwise
        /// writes to "Custom1". The remaining custom setters do the same with their own numbers.
        /// </summary>
        public void SetCustomTagField1(string customTagField1)
        {
            var assignField = "Custom1";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap1))
                assignField = customFieldMapper.CustomFieldMap1;
            setString(assignField, customTagField1);
        }

        public void SetCustomTagField2(string customTagField2)
        {
            var assignField = "Custom2";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap2))
                assignField = customFieldMapper.CustomFieldMap2;
            setString(assignField, customTagField2);
        }

        public void SetCustomTagField3(string customTagField3)
        {
            var assignField = "Custom3";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap3))
                assignField = customFieldMapper.CustomFieldMap3;
            setString(assignField, customTagField3);
        }

        public void SetCustomTagField4(string customTagField4)
        {
            var assignField = "Custom4";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap4))
                assignField = customFieldMapper.CustomFieldMap4;
            setString(assignField, customTagField4);
        }

        public void SetCustomTagField5(string customTagField5)
        {
            var assignField = "Custom5";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap5))
                assignField = customFieldMapper.CustomFieldMap5;
            setString(assignField, customTagField5);
        }

        public void SetCustomTagField6(string customTagField6)
        {
            var assignField = "Custom6";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap6))
                assignField = customFieldMapper.CustomFieldMap6;
            setString(assignField, customTagField6);
        }

        public void SetCustomTagField7(string customTagField7)
        {
            var assignField = "Custom7";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap7))
                assignField = customFieldMapper.CustomFieldMap7;
            setString(assignField, customTagField7);
        }

        public void SetCustomTagField8(string customTagField8)
        {
            var assignField = "Custom8";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap8))
                assignField = customFieldMapper.CustomFieldMap8;
            setString(assignField, customTagField8);
        }

        public void SetCustomTagField9(string customTagField9)
        {
            var assignField = "Custom9";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap9))
                assignField = customFieldMapper.CustomFieldMap9;
            setString(assignField, customTagField9);
        }

        public void SetCustomTagField10(string customTagField10)
        {
            var assignField = "Custom10";
            if (customFieldMapper != null && !string.IsNullOrEmpty(customFieldMapper.CustomFieldMap10))
                assignField = customFieldMapper.CustomFieldMap10;
            setString(assignField, customTagField10);
        }

        public void SetInitialKey(string initialKey)
        {
            setString("InitialKey", initialKey);
        }

        public void SetAlbumversion(string albumversion)
        {
            setString("AlbumVersion", albumversion);
        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {
            setString("ContentGroupDescription", contentGroupDescription);
        }

        public void SetCommercialUrl(string commercialUrl)
        {
            setString("CommercialURL", commercialUrl);
        }

        public void SetRadioStationUrl(string radioStationUrl)
        {
            setString("RadioStationURL", radioStationUrl);
        }

        public void SetPublisherUrl(string publisherUrl)
        {
            setString("PublisherURL", publisherUrl);
        }

        public void SetInvolvedPeoples(string involvedPeoples)
        {
            setString("H2_TIPL", involvedPeoples);
        }

        public void SetMusicianCreditsList(string musicianCreditsList)
        {
            setString("H2_TMCL", musicianCreditsList);
        }

        public void SetOwner(string owner)
        {
            setString("FileOwner", owner);
        }

        public void SetProducedNotice(string producedNotice)
        {
            setString("ProducedNotice", producedNotice);
        }

        public void SetCatalogNumber(string catalogNumber)
        {
            setString("CatalogNumber", catalogNumber);
        }

        public void SetMultipleArtists(string multipleArtists)
        {
            setString("H2_MultipleArtists", multipleArtists);
        }

        public void SetOriginalRecordingDate(IMDate originalRecordingDate)
        {
            setInt("OriginalRecordingDate", originalRecordingDate.Year);
        }

        public void SetRecordingDate(IMDate recordingDate)
        {
            setInt("Record Date", recordingDate.Year);
        }

        /// <summary>
        /// Stored through the shared date-string helper, not as a bare year like the other date
        /// setters.
        /// </summary>
        public void SetTaggingTime(IMDate taggingTime)
        {
            setString("H2_TaggingTime", CommonHelpers.GetDateTimeStringForSave(taggingTime, false));
        }

        public void SetReleaseDate(IMDate releaseDate)
        {
            setInt("ReleaseYear", releaseDate.Year);
        }

        public void SetPuid(string puid)
        {
            setString("Musicip_Puid", puid);
        }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId)
        {
            setString("Musicbrainz_Artistid", musicBrainzArtistId);
        }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId)
        {
            setString("Musicbrainz_Albumid", musicBrainzAlbumId);
        }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId)
        {
            setString("Musicbrainz_Trackid", musicBrainzRecordingId);
        }

        public void SetDiscogsReleaseId(string id)
        {
            setString("Discogs_ReleaseId", id);
        }

        public void SetDiscogsArtistId(string id)
        {
            setString("Discogs_ArtistId", id);
        }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint)
        {
            setString("Acoustid_Fingerprint", acoustIdFingerprint);
        }

        public void SetAcoustId(string acoustId)
        {
            setString("Acoustid", acoustId);
        }

        public void SetAccurateRipId(string accurateRipId)
        {
            setString("AccurateRipDiscID", accurateRipId);
        }

        /// <summary>
        /// Replaces every "IMAGE" frame with new ones built from the list. A picture is kept only
        /// if it has data or its LocalFile exists on disk. File.Exists returns false for null or an
        /// empty path. Passing an empty list removes all pictures.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures)
        {
            _frameList.RemoveAll(k => k.Key == "IMAGE");
            foreach (IMPictureFrame frame in pictures)
            {
                if ((frame.Data != null && frame.Data.Length > 0) || File.Exists(frame.LocalFile))
                {
                    var newFrame = new APEv2ImageFrame();
                    newFrame.Key = "IMAGE";
                    newFrame.MapFromIMPictureFrame(frame);
                    _frameList.Add(newFrame);
                }
            }
        }

        #endregion

        /// <summary>
        /// Lists only text frames, as key/content pairs in list order. Picture frames are left out.
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                var ret = new List<PlainTagFrame>();
                foreach (BaseTagField f in _frameList)
                {
                    if (f is APEv2TextFrame)
                    {
                        var frame = (APEv2TextFrame)f;
                        ret.Add(new PlainTagFrame(f.Key, frame.Content, false));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Also true when the footer reported no header, since loading then starts straight at the
        /// items.
        /// </summary>
        public bool ValidHeader => _validHeader;
        #endregion
    }
}
