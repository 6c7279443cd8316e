/*
 * Reads and writes ID3v2 tag data: the 10-byte tag header, the length of an extended header, and
 * single frames. Every frame derives from a base frame that records where its payload starts,
 * holds the payload size, and on save writes the key, the size and two zero flag bytes before the
 * subclass writes its payload. The base save calls updateTagSize first, so each subclass must
 * compute frameSize from the same data and encoding it then writes. Text frames decode an encoding
 * byte and a string, with several key-specific repairs on load and temporary key or content
 * changes on save. Undefined frames keep their payload as raw bytes.
 */
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZalreLia.TagFormats.ID3v2
{
    /// <summary>
    /// Text frame whose payload is one encoding byte followed by the encoded string.
    /// </summary>
    public class Id3V2TextFrame : Id3V2BaseTagFrame
    {
        /// <summary>
        /// Set on load from the first payload byte and overwritten on every save.
        /// </summary>
        private Id3V2TextEncoding textEncoding;
        public string Content { get; set; }

        public Id3V2TextFrame() : base()
        { }
        public Id3V2TextFrame(string key) : base(key)
        { }

        /// <summary>
        /// Only this constructor sets Content to empty; the other two leave it null until a load or
        /// SetContent.
        /// </summary>
        public Id3V2TextFrame(Id3V2FrameHeader header, string key = "") : base(header, key)
        {
            Content = string.Empty;
        }

        /// <summary>
        /// Expects the stream to be positioned at the frame payload, just after the 10-byte frame
        /// header.
        /// </summary>
        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);
            var remaining = Math.Max(0, stream.Length - stream.Position);
            // Clamps the declared size to the bytes left, e.g. frameSize 100 with 40 bytes
            // remaining reads only 40.
            if (frameSize > remaining)
            {
                frameSize = remaining;
            }
            // An empty payload returns at once and leaves Content unchanged.
            if (frameSize <= 0)
            {
                frameSize = 0;
                return;
            }
            long newSize = 0;
            var frameData = new MemoryStream();
            // The payload is read, passed through UnsynchronizeData and replaced by a MemoryStream
            // of the result. frameSize becomes the decoded length, so all later reads run over the
            // decoded bytes, not the caller's stream.
            if (unsynchroization == true)
            {
                var dataLengthSize = DataLengthIndicator ? 4 : 0;
                var frameBytes = new byte[Math.Max(0, frameSize - dataLengthSize)];
                stream.Read(frameBytes, 0, frameBytes.Length);
                var unsynchronizedBytes = Id3V2Helpers.UnsynchronizeData(frameBytes, out newSize);
                frameData.Write(unsynchronizedBytes, 0, (int)newSize);
                stream = frameData;
                stream.Position = 0;
                frameSize = newSize;
            }
            // The first payload byte selects the text encoding; pos is kept so the UTF-16 repair
            // below can rewind.
            var idx = stream.ReadByte();
            textEncoding = Id3V2Helpers.GetTextEncoding((byte)idx);
            var pos = stream.Position;
            switch (textEncoding)
            {
                // An unknown encoding skips the remaining frameSize - 1 bytes and keeps Content as
                // it was.
                case Id3V2TextEncoding.Undefined:
                    stream.Seek(frameSize - 1, SeekOrigin.Current);
                    break;
                case Id3V2TextEncoding.ASCII:
                case Id3V2TextEncoding.UTF8:
                    if (textEncoding == Id3V2TextEncoding.UTF8)
                    {
                        Content = CommonHelpers.GetFixedSizeStringUtf8(stream, (int)frameSize - 1);
                    }
                    else
                    {
                        Content = CommonHelpers.GetFixedSizeString(stream, (int)frameSize - 1);
                    }

                    var untrimmed = Content;
                    Content = Content.Trim('\0', ' ');
                    if (!string.IsNullOrEmpty(Content) && Content != "\0")
                    {
                        // When the raw text has this fixed character pattern at positions 0, 1 and
                        // 3 to 6, the payload is re-read as UTF-16. Position moves 4 bytes past
                        // the encoding byte, frameSize - 5 bytes go into an array of frameSize - 1
                        // whose tail stays zero, and the bytes are decoded over newSize.
                        if (untrimmed.Length > 6 && frameSize > 5 && untrimmed[0] == 0 && untrimmed[1] == 0 && untrimmed[3] == 1 && untrimmed[4] == 255 && untrimmed[5] == 0 && untrimmed[6] == 254)
                        {
                            stream.Position = pos + 4;
                            var frameBytes = new byte[frameSize - 1];
                            stream.Read(frameBytes, 0, (int)frameSize - 1 - 4);
                            var unsynchronizedBytes = Id3V2Helpers.UnsynchronizeData(frameBytes, out newSize);
                            MemoryStream unicodeStream = new MemoryStream();
                            unicodeStream.Write(unsynchronizedBytes, 0, (int)newSize);
                            unicodeStream.Position = 0;
                            Content = CommonHelpers.GetFixedSizeStringUnicode(unicodeStream, (int)newSize);
                        }
                        // Nulls separating several genre values become ';', e.g. "Rock\0Pop"
                        // becomes "Rock;Pop".
                        if (Key == "TCON")
                        {
                            Content = Content.Replace('\0', ';');
                        }
                    }
                    // These four keys keep embedded nulls as separators; for every other key any
                    // remaining null is removed. This runs even when the trimmed text was empty.
                    if (Key != "TMCL" && Key != "IPLS" && Key != "TPE1" && Key != "TIPL" && Content.IndexOf('\0') > -1)
                    {
                        Content = Content.Replace("\0", "");
                    }
                    break;

                case Id3V2TextEncoding.Unicode:
                    // Peeks at the next byte and steps back so the decoder still sees it.
                    idx = stream.ReadByte();
                    stream.Position -= 1;
                    // A frameSize of 1 means only the encoding byte was present.
                    if (frameSize == 1)
                    {
                        Content = string.Empty;
                    }
                    else
                    {
                        if (idx == 0xFF)
                        {
                            // For these two keys nulls are kept while decoding and then each one
                            // becomes Environment.NewLine.
                            if (Key == "TIPL" || Key == "TMCL")
                            {
                                var ccontent = CommonHelpers.GetFixedSizeStringUnicodeReplaceNullsWithBr(stream, (int)frameSize - 1);
                                Content = ccontent.Replace("\0", Environment.NewLine);
                            }
                            else
                            {
                                Content = CommonHelpers.GetFixedSizeStringUnicode(stream, (int)frameSize - 1);
                            }
                        }
                        else if (idx == 0xFE)
                        {
                            // A first byte of 0xFE goes to the decoder that checks byte order.
                            Content = CommonHelpers.GetFixedSizeUnicodeStringWithEndianCheck(stream, (int)frameSize - 1);
                        }
                        else
                        {
                            // Any other first byte is read as a single-byte string and then passed
                            // through ExtendedNullReplace.
                            Content = CommonHelpers.GetFixedSizeString(stream, (int)frameSize - 1);
                            Content = Content.ExtendedNullReplace();
                        }
                    }

                    Content = Content.Trim('\0', ' ');
                    break;
            }
            // Removes U+FEFF characters, whichever encoding was decoded.
            Content = Content.Replace("\uFEFF", "");
            if (Key == "TBPM" && !string.IsNullOrEmpty(Content))
            {
                // A five-character BPM without a separator gets a dot after the third character,
                // e.g. "12000" becomes "120.00". This matches the "00" suffix added on save when
                // SavePCDJBPM is set.
                if (Content.Length == 5 && !Content.Contains(".") && !Content.Contains(","))
                {
                    var firstContent = Content.Substring(0, 3);
                    var lastContent = Content.Substring(3);
                    Content = firstContent + "." + lastContent;
                }
            }
            Content = Content.Trim();
        }

        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings session)
        {
            // Content is kept here and restored at the end, so suffixes added for writing stay out
            // of the in-memory value. Key is not restored and keeps any renamed value.
            var content = Content;
            // For tags saved below version 2.4, TDRC becomes TYER (only for MP3 files) and TIPL
            // becomes IPLS.
            if (Key == "TDRC" && !modes.SaveId3V24 && IsMp3File)
            {
                Key = "TYER";
            }
            else if (Key == "TIPL" && !modes.SaveId3V24)
            {
                Key = "IPLS";
            }
            else if (Key == "TBPM")
            {
                // With SavePCDJBPM the value is padded with "00", e.g. "120" is written as
                // "12000". Otherwise, with StoreITunesTags set, a null character is appended.
                if (modes.SavePCDJBPM)
                {
                    SetContent(Content + "00");
                }
                else if (session != null && session.StoreITunesTags)
                {
                    SetContent(Content + "\0");
                }
            }
            // The base call writes the frame header with a size from updateTagSize, computed from
            // the already modified Content. Its encoding test matches the one below, so the
            // written size agrees with the bytes that follow.
            base.SaveToStream(stream, modes, session);
            if (modes.SaveInUnicode || !modes.SaveId3V24)
            {
                textEncoding = Id3V2TextEncoding.Unicode;
            }
            else
            {
                textEncoding = Id3V2TextEncoding.UTF8;
            }
            // Writes the encoding byte, then the string in that encoding.
            stream.WriteByte((byte)textEncoding);
            Id3V2Helpers.WriteEncodedString(stream, Content, textEncoding);
            Content = content;
        }

        /// <summary>
        /// Size is one encoding byte plus the encoded string length: UTF-16 when SaveInUnicode is
        /// set or the tag is below version 2.4, UTF-8 otherwise.
        /// </summary>
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            if (modes.SaveInUnicode || !modes.SaveId3V24)
            {
                frameSize = 1 + Content.GetLengthOfUnicodeBOMString(false);
            }
            else
            {
                frameSize = 1 + Id3V2Helpers.LengthOfUtf8String(Content);
            }
        }

        public void SetContent(string data)
        {
            Content = data;
        }

        /// <summary>
        /// A TBPM frame exists only when its text parses under the invariant culture to a number
        /// above zero. "120.5" counts, while "0" and "abc" do not, because a failed TryParse leaves
        /// result at 0. Other keys exist when Content is non-empty.
        /// </summary>
        protected override bool getExists()
        {
            if (Key == "TBPM")
            {
                if (string.IsNullOrEmpty(Content))
                {
                    return false;
                }
                var oldValue = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                var newCulture = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
                newCulture.NumberDecimalSeparator = ".";
                Single result = -1;
                Single.TryParse(Content, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
                newCulture.NumberDecimalSeparator = oldValue;

                return !(result <= (Single)0.0);
            }
            else
            {
                return !string.IsNullOrEmpty(Content);
            }
        }
    }

    /// <summary>
    /// The 10-byte tag header: "ID3", major version, minor version, flag byte and a 4-byte
    /// sync-safe size that excludes these 10 bytes.
    /// </summary>
    public class Id3V2InternalHeader
    {
        private bool exists;
        private byte majorVersion;
        private byte minorVersion;
        private int tagSize;
        private bool unsynchronization;
        private bool extendedHeader;
        private bool experimental;
        private bool footerPresent;
        private bool brokenHeader;

        /// <summary>
        /// Only major versions 2, 3 and 4 count as valid.
        /// </summary>
        private bool validVersion
        {
            get
            {
                return !(majorVersion < 2 || majorVersion > 4);
            }
        }

        /// <summary>
        /// Defaults describe a version 4 header that does not exist yet, with tagSize -1.
        /// </summary>
        public Id3V2InternalHeader()
        {
            exists = false;
            majorVersion = 4;
            minorVersion = 0;
            tagSize = -1;
            unsynchronization = false;
            extendedHeader = false;
            experimental = false;
            footerPresent = false;
        }

        /// <summary>
        /// Prepares the header for writing: the version follows SaveId3V24 and all four flags are
        /// cleared. Exists is left unchanged.
        /// </summary>
        public void Update(int newTagSize, Id3V2TagModes tagModes)
        {
            tagSize = newTagSize;
            if (tagModes.SaveId3V24)
            {
                majorVersion = 4;
            }
            else
            {
                majorVersion = 3;
            }
            minorVersion = 0;
            unsynchronization = false;
            extendedHeader = false;
            experimental = false;
            footerPresent = false;
        }

        /// <summary>
        /// Like AdjustTagSize, this only replaces tagSize.
        /// </summary>
        public void UpdateHeaderSize(int newTagSize)
        {
            tagSize = newTagSize;
        }

        /// <summary>
        /// Copies the first 10 bytes and loads them without the end check, because a real tag size
        /// would always reach past this 10-byte stream. A buffer shorter than 10 bytes makes the
        /// write throw.
        /// </summary>
        public void LoadFromBuffer(byte[] buffer)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(buffer, 0, 10);
                stream.Position = 0;
                LoadFromStream(stream, false);
            }
        }

        /// <summary>
        /// The reader is created with leaveOpen true, so the caller's stream stays open. When the
        /// first three characters are not "ID3", only exists changes and the other fields keep
        /// their earlier values.
        /// </summary>
        public void LoadFromStream(Stream stream, bool checkEnd = true)
        {
            brokenHeader = false;
            using (var reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                var buffer = new string(reader.ReadChars(3));

                exists = (buffer == "ID3");
                if (exists)
                {
                    majorVersion = reader.ReadByte();
                    minorVersion = reader.ReadByte();
                    var flags = reader.ReadByte();
                    // Flag bits 7 to 4 map to unsynchronization, extended header, experimental and
                    // footer.
                    unsynchronization = CommonHelpers.GetBit(flags, 7);
                    extendedHeader = CommonHelpers.GetBit(flags, 6);
                    experimental = CommonHelpers.GetBit(flags, 5);
                    footerPresent = CommonHelpers.GetBit(flags, 4);
                    byte[] sizeBuffer = new byte[4];
                    sizeBuffer = reader.ReadBytes(4);
                    tagSize = Id3V2Helpers.ConvertToSyncSafeInteger(sizeBuffer);
                    // A size reaching the stream length marks the header broken and zeroes
                    // tagSize, e.g. size 6000 in a 5000-byte stream.
                    if (checkEnd && tagSize >= stream.Length)
                    {
                        tagSize = 0;
                        brokenHeader = true;
                    }
                }
            }
        }

        public void SaveToStream(Stream stream)
        {
            var sBuffer = Encoding.ASCII.GetBytes("ID3");
            stream.Write(sBuffer, 0, sBuffer.Length);
            stream.WriteByte(majorVersion);
            stream.WriteByte(minorVersion);
            // Bit values 128, 64, 32 and 16 mirror the bits read in LoadFromStream. After Update
            // they are all clear and the byte is 0.
            byte flags = 0;
            if (unsynchronization)
            {
                flags += 128;
            }
            if (extendedHeader)
            {
                flags += 64;
            }
            if (experimental)
            {
                flags += 32;
            }
            if (footerPresent)
            {
                flags += 16;
            }
            stream.WriteByte(flags);
            CommonHelpers.WriteSyncSafeInteger(stream, tagSize);
        }

        /// <summary>
        /// Header plus tag body, e.g. tagSize 2038 gives 2048. A footer is not counted. A missing
        /// tag gives 0.
        /// </summary>
        public int SizeOnDisc
        {
            get
            {
                if (exists)
                {
                    return tagSize + 10;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// A loaded broken header fails this test even though exists is true.
        /// </summary>
        public bool ValidTag
        {
            get
            {
                return exists && validVersion && (tagSize > 0) && !brokenHeader;
            }
        }
        public void AdjustTagSize(int newSize)
        {
            tagSize = newSize;
        }

        public bool Exists
        {
            get
            {
                return exists;
            }
        }
        public int MajorVersion
        {
            get
            {
                return majorVersion;
            }
        }
        public int MinorVersion
        {
            get
            {
                return minorVersion;
            }
        }
        public bool Unsynchronization
        {
            get
            {
                return unsynchronization;
            }
        }
        public bool ExtendedHeader
        {
            get
            {
                return extendedHeader;
            }
        }
        public bool Experimental
        {
            get
            {
                return experimental;
            }
        }
        public bool FooterPresent
        {
            get
            {
                return footerPresent;
            }
        }
        public bool BrokenHeader
        {
            get
            {
                return brokenHeader;
            }
        }
        public int TagSize
        {
            get
            {
                return tagSize;
            }
        }
    }

    public static class Id3V2ExtendedHeader
    {
        /// <summary>
        /// Reads 10 bytes, advancing the stream by 10, and returns the sync-safe size from that
        /// buffer plus 10.
        /// </summary>
        public static int Decode(Stream stream)
        {
            var buffer = new byte[10];
            stream.Read(buffer, 0, 10);
            int size = Id3V2Helpers.GetSyncSafeInteger(buffer);

            return size + 10;
        }
    }

    /// <summary>
    /// Common frame base: key, payload size and the header write shared by all frames.
    /// </summary>
    public class Id3V2BaseTagFrame : BaseTagField
    {
        /// <summary>
        /// Payload bytes only; TotalFrameSize adds the 10-byte frame header.
        /// </summary>
        protected long frameSize;
        private readonly bool dataLengthIndicator;
        public bool IsMp3File { get; set; }

        protected virtual void updateTagSize(Id3V2TagModes modes)
        { }

        protected override long getFrameSize()
        {
            return frameSize;
        }

        public long TotalFrameSize
        {
            get
            {
                return frameSize + 10;
            }
        }

        /// <summary>
        /// Only records the payload offset; subclasses read the payload itself.
        /// </summary>
        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            offsetInStream = stream.Position;
        }

        /// <summary>
        /// Writes Key.Length ASCII bytes, the size and two zero flag bytes. Flags from a loaded
        /// header, including the data length indicator, are not written back. Sizes use sync-safe
        /// form for version 2.4 and WriteSize otherwise.
        /// </summary>
        public virtual void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings session)
        {
            updateTagSize(modes);
            byte nirvana = 0;
            var buffer = Encoding.ASCII.GetBytes(Key);
            stream.Write(buffer, 0, Key.Length);

            if (modes.SaveId3V24)
            {
                CommonHelpers.WriteSyncSafeInteger(stream, (int)frameSize);
            }
            else
            {
                CommonHelpers.WriteSize(stream, (int)frameSize);
            }

            stream.WriteByte(nirvana);
            stream.WriteByte(nirvana);
        }

        public Id3V2BaseTagFrame() : base()
        { }

        public Id3V2BaseTagFrame(string key) : base()
        {
            Key = key;
        }

        /// <summary>
        /// A non-empty key overrides header.Key; size and the data length indicator are copied from
        /// the header when one is given.
        /// </summary>
        public Id3V2BaseTagFrame(Id3V2FrameHeader header, string key = "")
        {
            if (string.IsNullOrEmpty(key))
            {
                Key = header.Key;
            }
            else
            {
                Key = key;
            }
            if (header != null)
            {
                frameSize = header.Size;
                dataLengthIndicator = header.DataLengthIndicator;
            }
        }

        public bool DataLengthIndicator { get { return dataLengthIndicator; } }
    }

    /// <summary>
    /// Frame whose payload is kept and rewritten byte for byte, without decoding.
    /// </summary>
    public class Id3V2UndefinedFrame : Id3V2BaseTagFrame
    {
        private byte[] data;
        public Id3V2UndefinedFrame(Id3V2FrameHeader header, string key = "") : base(header, key)
        {
            data = null;
        }

        /// <summary>
        /// Reads up to frameSize bytes, limited to what remains in the stream. Unsynchronization is
        /// not undone here.
        /// </summary>
        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);
            var remaining = Math.Max(0, stream.Length - stream.Position);
            data = new byte[Math.Max(0, Math.Min(frameSize, remaining))];
            stream.Read(data, 0, data.Length);
        }

        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings session)
        {
            // updateTagSize sets the written size to data.Length, so the header matches the bytes
            // written next.
            base.SaveToStream(stream, modes, session);
            stream.Write(data, 0, data.Length);
        }

        protected override void updateTagSize(Id3V2TagModes modes)
        {
            frameSize = data.Length;
        }

        /// <summary>
        /// Clearing drops the payload, so getExists then reports false.
        /// </summary>
        protected override void Clear()
        {
            data = null;
        }

        protected override bool getExists()
        {
            return data != null;
        }
    }
}
