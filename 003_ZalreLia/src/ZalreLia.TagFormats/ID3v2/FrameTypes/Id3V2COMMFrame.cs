/*
 * Parses and writes an ID3v2 comment frame body: one text-encoding byte, a three-byte language
 * code, a terminated description and the content text. LoadFromStream lets the base class read the
 * header first. When asked, it copies the body through Id3V2Helpers.UnsynchronizeData into a
 * memory stream, then decodes both strings according to the encoding and finally seeks using the
 * position and frameSize it captured before the header read. SaveToStream and updateTagSize share
 * one layout and one encoding choice (UTF-16 unless modes.SaveId3V24 is set without
 * modes.SaveInUnicode), so a change to one must be made in the other. IsNative uses the
 * description and language to set apart frames that carry the marker strings below.
 */
using ZalreLia.Abstractions.Interfaces;
using System;
using System.Text;

using System.IO;

namespace ZalreLia.TagFormats.ID3v2
{
    public class Id3V2COMMFrame : Id3V2BaseTagFrame, IId3V2CommFrame
    {
        /// <summary>
        /// SaveToStream writes the ASCII bytes of Language as they are, while updateTagSize always
        /// counts exactly three bytes for it, so it must hold three characters.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Must be non-null before the marker checks run, since they call IndexOf on it. After
        /// Clear, or after a load through one of the three handled encodings, it is at least empty.
        /// </summary>
        public string Description { get; set; }
        public string Content { get; set; }

        public int TagSize { get; set; }

        /// <summary>
        /// Holds the encoding read from the first body byte on load. Every save overwrites it from
        /// the tag modes, so the loaded encoding is not carried into the written frame.
        /// </summary>
        private Id3V2TextEncoding textEncoding;

        public Id3V2COMMFrame() { }
        public Id3V2COMMFrame(string key) : base(key) { }
        public Id3V2COMMFrame(Id3V2FrameHeader header, string key = "") : base(header, key)
        {
        }

        /// <summary>
        /// Searched for anywhere in Description with a case-sensitive IndexOf.
        /// </summary>
        private const string MMJB_MARKER = "MusicMatch_";
        /// <summary>
        /// Searched case-insensitively, and it only counts when Language is exactly "ENG" or "XXX".
        /// </summary>
        private const string MEDIAMONKEY_MARKER = "Songs-DB_";

        /// <summary>
        /// True for the description "Songs-DB_Preference" in any letter case, or for exactly
        /// "Catalog Number"; either one makes IsNative false.
        /// </summary>
        private bool isHeliumSpecialFrame
        {
            get
            {
                if (string.Equals(Description, "Songs-DB_Preference", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (Description == "Catalog Number")
                {
                    return true;
                }
                return false;
            }
        }

        private bool isMusicMatchFrame
        {
            get
            {
                return (Description.IndexOf(MMJB_MARKER) != -1);
            }
        }

        private bool isMediaMonkeyFrame
        {
            get
            {
                // The preference description also contains the marker, so it is excluded here
                // first and left to isHeliumSpecialFrame.
                if (string.Equals(Description, "Songs-DB_Preference", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                bool hasMarker = (Description.IndexOf(MEDIAMONKEY_MARKER, StringComparison.InvariantCultureIgnoreCase) != -1);
                // Case-sensitive: Description "Songs-DB_Custom1" with Language "eng" gives false
                // here, so such a frame is reported as native.
                bool isEnglishOrUnset = ((Language == "ENG") || (Language == "XXX"));
                if (hasMarker && isEnglishOrUnset)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Used to determine if this COMM frame is a native frame
        /// </summary>
        public bool IsNative
        {
            get
            {
                // Description "Catalog Number" is never native, whatever the language, while
                // "catalog number" with no marker is native.
                return ((isMediaMonkeyFrame == false) && (isMusicMatchFrame == false) && (isHeliumSpecialFrame == false));
            }
        }

        /// <summary>
        /// Replaces every character below 32 (tab and newline included) or above 192 with '_', one
        /// for one, so the result keeps the input's length. For example, "a\tb" becomes "a_b" and
        /// 'é' (233) becomes '_', while codes 128 to 192 are kept. Only the ASCII/UTF8 description
        /// goes through this.
        /// </summary>
        private string cleanCommentString(string data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                if ((data[i] < 32) || (data[i] > 192))
                {
                    sb.Append('_');
                }
                else
                {
                    sb.Append(data[i]);
                }
            }

            return sb.ToString();
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            // Both values are captured before the base call moves the position and changes
            // frameSize; the method's last line seeks from them.
            long pos = stream.Position;
            long originalSize = this.frameSize;

            base.LoadFromStream(stream, unsynchroization);

            MemoryStream tempMemory = new MemoryStream();
            long dataLength = 0;

            // For an unsynchronised frame, the whole body is read and decoded, less four bytes
            // when DataLengthIndicator is set. Parsing then continues on a memory stream holding
            // the dataLength decoded bytes; frameSize 20 with the indicator set reads 16 bytes.
            if (unsynchroization)
            {
                int sizeAdditionalBytes = 0;
                if (DataLengthIndicator)
                {
                    sizeAdditionalBytes = 4;
                }
                else
                {
                    sizeAdditionalBytes = 0;
                }

                byte[] buffer = new byte[frameSize - sizeAdditionalBytes];
                stream.Read(buffer, 0, buffer.Length);
                byte[] resultBuffer = Id3V2Helpers.UnsynchronizeData(buffer, out dataLength);
                tempMemory.Write(resultBuffer, 0, (int)dataLength);
                stream = tempMemory;
                stream.Position = 0;
                // The length arithmetic below depends on frameSize, so it is replaced with the
                // decoded byte count.
                this.frameSize = dataLength;
            }

            // start points at the encoding byte; the branch without a language jumps to start +
            // frameSize.
            long start = stream.Position;
            int textEncodingByte = stream.ReadByte();
            textEncoding = Id3V2Helpers.GetTextEncoding((byte)textEncodingByte);

            // The byte after the encoding is tested. Above zero means a language is present: the
            // position steps back one and three bytes are read. Zero means no language, and only
            // that one byte is consumed before the description.
            int secondLanguageByte = stream.ReadByte();
            if (secondLanguageByte > 0)
            {
                stream.Position -= 1;
                Language = CommonHelpers.GetFixedSizeString(stream, 3);
            }
            else
            {
                Language = string.Empty;
            }

            // Kept so the fallback below can seek to the end of the body relative to the
            // description.
            long descriptionStart = stream.Position;

            int descriptionLength = 0;

            switch (textEncoding)
            {
                case Id3V2TextEncoding.ASCII:
                case Id3V2TextEncoding.UTF8:
                    {
                        // The raw, uncleaned string is kept in data because its terminated length
                        // is needed to size the content.
                        string data = textEncoding == Id3V2TextEncoding.ASCII ? CommonHelpers.GetNullTerminatedString(stream) : CommonHelpers.GetNullTerminatedStringUtf8(stream);
                        Description = cleanCommentString(data);

                        if (secondLanguageByte != 0)
                        {
                            int len = textEncoding == Id3V2TextEncoding.ASCII ? CommonHelpers.GetZeroStringLength(data) : CommonHelpers.GetZeroStringLengthUtf8(data);
                            // With frameSize 20 and len 4, descriptionLength is 13 and
                            // descriptionLength - 1 = 12 bytes are read. That is 20 minus the
                            // encoding byte, the three language bytes and the four description
                            // bytes.
                            descriptionLength = (int)frameSize - 3 - len; //this is the length of the actual content of comment
                            // Accepted only from 1 up to frameSize - 4. Otherwise Content keeps
                            // its earlier value and the position moves to descriptionStart +
                            // frameSize - 4, which is the end of the body because four bytes
                            // precede descriptionStart.
                            if (descriptionLength > 0 && descriptionLength < ((frameSize - 4) + 1))
                            {
                                Content = textEncoding == Id3V2TextEncoding.ASCII ? CommonHelpers.GetFixedSizeString(stream, descriptionLength - 1) : CommonHelpers.GetFixedSizeStringUtf8(stream, descriptionLength - 1);
                            }
                            else
                            {
                                stream.Position = descriptionStart;
                                stream.Seek(frameSize - 4, SeekOrigin.Current);
                            }
                        }
                        else
                        {
                            // With no language, the single string serves as both description and
                            // content, and the position jumps to the end of the frame.
                            Content = Description;

                            stream.Position = start + frameSize;
                        }

                        // A null Content becomes empty here. It is then cut at the first '\0', so
                        // a trailing terminator and anything after it are dropped.
                        if (Content == null)
                        {
                            Content = string.Empty;
                        }
                        int spot = Content.IndexOf('\0');
                        if (spot != -1)
                        {
                            Content = Content.Substring(0, spot);
                        }
                    }
                    break;
                case Id3V2TextEncoding.Unicode:
                    {
                        // leaveOpen is true, so disposing the reader leaves the stream open. A
                        // first UTF-16 character of zero means an empty description that took two
                        // bytes.
                        using (BinaryReader reader = new BinaryReader(stream, Encoding.Unicode, true))
                        {
                            char temp = reader.ReadChar();
                            bool hitZero = false;
                            int firstStringLength = 0;
                            if (temp == 0) //0 indicates invalid name, ignore that
                            {
                                Description = string.Empty;
                                hitZero = true;
                            }
                            else
                            {
                                // Steps back over the two bytes just read so the helper sees the
                                // string from its start.
                                reader.BaseStream.Position -= 2;
                                Description = CommonHelpers.GetNullTerminatedStringUnicode(reader.BaseStream);
                                // Taken from the text as read, before ValidateString assigns a new
                                // value: two leading bytes, two bytes per character and a two-byte
                                // terminator, so "abc" gives 10.
                                firstStringLength = 2 + Description.Length * 2 + 2;
                                Description = CommonHelpers.ValidateString(Description);
                            }

                            if (hitZero)
                            {
                                // Subtracts the encoding byte, the three language bytes and the
                                // two-byte zero character; frameSize 30 gives 24.
                                descriptionLength = (int)frameSize - 1 - 3 - 2;
                            }
                            else
                            {
                                // frameSize 30 with description "abc" gives 30 - 1 - 3 - 10 = 16
                                // bytes of content.
                                descriptionLength = (int)frameSize - 1 - 3 - firstStringLength;
                            }

                            Content = CommonHelpers.GetFixedSizeUnicodeStringWithEndianCheck(reader.BaseStream, descriptionLength);
                            Content = Content.Trim();
                        }
                    }
                    break;
            }

            // Runs for every handled encoding and removes spaces and '\0' from both ends,
            // including those left by the Unicode path's whitespace trim.
            Description = Description.Trim(new char[] { ' ', '\0' });
            Content = Content.Trim(new char[] { ' ', '\0' });

            stream.Position = pos + originalSize;
        }

        public override void SaveToStream(Stream stream, Id3V2TagModes modes, Abstractions.Interfaces.IIMTagSettings session)
        {
            // The base class writes the header first; the body follows in the order encoding,
            // language, description, content.
            base.SaveToStream(stream, modes, session);

            // An empty description is replaced by "-" and stored back in the property, which
            // matches what updateTagSize counts.
            if (string.IsNullOrEmpty(Description))
            {
                Description = "-";
            }

            // Same condition as in updateTagSize: UTF-16 unless SaveId3V24 is set and
            // SaveInUnicode is not.
            if (modes.SaveInUnicode || !modes.SaveId3V24)
            {
                textEncoding = Id3V2TextEncoding.Unicode;
            }
            else
            {
                textEncoding = Id3V2TextEncoding.UTF8;
            }

            //write encoding
            stream.WriteByte((byte)textEncoding);

            //write language
            if (string.IsNullOrEmpty(Language))
            {
                // Defaulting here also changes the property itself.
                Language = "ENG";
            }
            byte[] languageBytes = Encoding.ASCII.GetBytes(Language);
            stream.Write(languageBytes, 0, languageBytes.Length);

            //write description and content
            Id3V2Helpers.WriteEncodedStringNullTerminated(stream, Description, textEncoding);
            // Only the description gets a terminator; the content runs to the end of the frame,
            // which is why the loader sizes it from frameSize.
            Id3V2Helpers.WriteEncodedString(stream, Content, textEncoding);
        }

        /// <summary>
        /// Recomputes frameSize from the fields as SaveToStream will write them. It uses a local
        /// "-" for an empty description, so the property is not changed here.
        /// </summary>
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            string description = Description;
            if (string.IsNullOrEmpty(description))
            {
                description = "-";
            }
            frameSize = 4;//encoding + 3 byte language
            if (modes.SaveInUnicode || !modes.SaveId3V24)
            {
                frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(description, true) + CommonHelpers.GetLengthOfUnicodeBOMString(Content, false);
            }
            else
            {
                frameSize += CommonHelpers.GetZeroStringLengthUtf8(description) + Id3V2Helpers.LengthOfUtf8String(Content);
            }
        }

        /// <summary>
        /// Resets every field to empty and the encoding to Undefined; Language then becomes "ENG"
        /// on the next save.
        /// </summary>
        protected override void Clear()
        {
            this.textEncoding = Id3V2TextEncoding.Undefined;
            Language = string.Empty;
            Content = string.Empty;
            Description = string.Empty;
        }

        /// <summary>
        /// A frame that has only a description counts as absent.
        /// </summary>
        protected override bool getExists()
        {
            return (string.IsNullOrEmpty(Content) == false);
        }
    }
}
