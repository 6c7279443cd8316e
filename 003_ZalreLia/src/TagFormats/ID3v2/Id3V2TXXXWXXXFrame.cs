/*
 * Parses and writes user-defined ID3v2 frames whose body is an encoding byte, a null-terminated
 * description and a value; Key "WXXX" switches to URL behaviour. LoadFromStream first undoes
 * unsynchronization into a memory copy when asked, then splits description from value using
 * frameSize arithmetic that differs per encoding. SaveToStream picks the encoding from the save
 * modes, and updateTagSize must follow the same branches so the declared size matches the bytes
 * written. getExists and IsNative decide, from the description text, whether a frame is worth
 * keeping and whether it falls outside the reserved and custom-mapped fields.
 */
namespace ZalreLia.TagFormats.ID3v2
{
    using System;
    using System.IO;

    using ZalreLia.Abstractions.Interfaces;

    public class Id3V2TXXXWXXXFrame : Id3V2BaseTagFrame
    {
        /// <summary>
        /// Encoding of the last load or save. In LoadFromStream a local int with the same name
        /// shadows it, which is why the field is reached through this. there.
        /// </summary>
        private Id3V2TextEncoding textEncoding;
        public string                Content { get; set; }
        public string                Description { get; set; }
        public Id3V2TXXXWXXXFrame() { }
        public Id3V2TXXXWXXXFrame(string key) : base(key) { }
        public Id3V2TXXXWXXXFrame(Id3V2FrameHeader header, string key = "") : base(header, key) { }
        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            // Records the entry position and the frameSize present before the base call. The final
            // line seeks to their sum, so where reading ends does not depend on how many bytes the
            // string readers consumed.
            long initPos = stream.Position;
            long sizeAfterHeader = frameSize;
            base.LoadFromStream(stream, unsynchroization);

            MemoryStream ms = new MemoryStream();
            int textEncoding;
            // When unsynchronized, the payload (minus 4 bytes if a data length indicator is
            // present) is decoded into a memory stream. Reading continues from that stream, and
            // frameSize becomes the decoded length so that the size arithmetic below works on real
            // bytes.
            if (unsynchroization)
            {
                int index = 0;
                if (DataLengthIndicator)
                {
                    index = 4;
                }
                else
                {
                    index = 0;
                }
                byte[] unsynched = new byte[frameSize - index];
                stream.Read(unsynched, 0, unsynched.Length);
                long trueSize;
                byte[] synched = Id3V2Helpers.UnsynchronizeData(unsynched, out trueSize);
                ms.Write(synched, 0, (int)trueSize);
                stream = ms;
                stream.Position = 0;
                frameSize = trueSize;
            }
            textEncoding = stream.ReadByte();
            this.textEncoding = Id3V2Helpers.GetTextEncoding((byte)textEncoding);
            switch (this.textEncoding)
            {
                case Id3V2TextEncoding.ASCII:
                case Id3V2TextEncoding.UTF8:
                    // A frameSize of 1 holds only the encoding byte, so there is no description or
                    // value to read.
                    if (frameSize > 1)
                    {
                        Description = this.textEncoding == Id3V2TextEncoding.ASCII ? CommonHelpers.GetNullTerminatedString(stream) : CommonHelpers.GetNullTerminatedStringUtf8(stream);
                        int strLen = this.textEncoding == Id3V2TextEncoding.ASCII ? CommonHelpers.GetZeroStringLength(Description) : CommonHelpers.GetZeroStringLengthUtf8(Description);
                        // The value length is frameSize minus the description length reported by
                        // the helper, minus one for the encoding byte. For example, frameSize 12
                        // with strLen 4 gives 8, which drops to 7 bytes read as Content.
                        long actualSize = frameSize - strLen;
                        if (actualSize > 0)
                        {
                            actualSize--;
                            if (this.textEncoding == Id3V2TextEncoding.UTF8)
                            {
                                Content = CommonHelpers.GetFixedSizeStringUtf8(stream, (int)actualSize);
                            }
                            else
                            {
                                Content = CommonHelpers.GetFixedSizeString(stream, (int)actualSize);
                            }
                        }
                    }
                    else
                    {
                        Content = String.Empty;
                    }
                    // Guarantees a non-null Content on this path, including when actualSize was
                    // zero or negative and no value was read.
                    if (!String.IsNullOrEmpty(Content))
                    {
                        Content = Content.Trim('\0', ' ');
                    }
                    else
                    {
                        Content = String.Empty;
                    }
                    break;
                case Id3V2TextEncoding.Unicode:
                    // Peeks one byte and steps back. A leading 0xFF marks a byte-order mark, which
                    // selects the UTF-16 reader instead of the single-byte one.
                    textEncoding = stream.ReadByte();
                    stream.Position = stream.Position - 1;
                    if (frameSize == 1)
                    {
                        Content = String.Empty;
                    }
                    else if (frameSize <= 4)
                    {
                        // Bodies of 2 to 4 bytes are skipped without being decoded.
                        stream.Position += frameSize - 1;
                        Content = String.Empty;
                    }
                    else
                    {
                        int actualSizeLeft = 0;
                        // With a BOM, the bytes left for the value are frameSize minus the
                        // encoding byte minus the description's BOM-inclusive length. Without one,
                        // the description is read as single-byte text and only its character count
                        // plus the encoding byte are subtracted.
                        if (textEncoding == 0xFF)
                        {
                            Description = CommonHelpers.GetNullTerminatedStringUnicode(stream);

                            actualSizeLeft = (int)frameSize - 1 - CommonHelpers.GetLengthOfUnicodeBOMString(Description, true);
                        }
                        else
                        {
                            Description = CommonHelpers.GetNullTerminatedString(stream);

                            actualSizeLeft = (int)frameSize - Description.Length - 1;
                        }

                        // Peeks again at the start of the value. A BOM there means an
                        // endian-checked UTF-16 read of actualSizeLeft bytes; otherwise one byte
                        // fewer is read as single-byte text.
                        textEncoding = stream.ReadByte();
                        stream.Position = stream.Position - 1;
                        if (textEncoding == 0xFF)
                        {
                            Content = CommonHelpers.GetFixedSizeUnicodeStringWithEndianCheck(stream, actualSizeLeft);
                        }
                        else
                        {
                            Content = CommonHelpers.GetFixedSizeString(stream, actualSizeLeft - 1);
                        }
                    }
                    break;
            }

            // Removes spaces and the terminators that fixed-size reads can pick up at either end.
            Description = Description.Trim(' ', '\0');
            Content = Content.Trim(' ', '\0');

            stream.Position = initPos + sizeAfterHeader;
        }
        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings session)
        {
            base.SaveToStream(stream, modes, session);
            // UTF-8 is written only for ID3v2.4 output when Unicode mode is off. All other cases
            // use the Unicode encoding byte.
            if (modes.SaveInUnicode || !modes.SaveId3V24)
            {
                textEncoding = Id3V2TextEncoding.Unicode;
            }
            else
            {
                textEncoding = Id3V2TextEncoding.UTF8;
            }

            stream.WriteByte((byte)textEncoding);
            Id3V2Helpers.WriteEncodedStringNullTerminated(stream, Description, textEncoding);
            // For WXXX, the value is always encoded as UTF-8 whatever the encoding byte says; only
            // the description follows textEncoding.
            if (Key == "WXXX")
            {
                Id3V2Helpers.WriteEncodedString(stream, Content, Id3V2TextEncoding.UTF8);
            }
            else
            {
                Id3V2Helpers.WriteEncodedString(stream, Content, textEncoding);
            }
        }
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            // Starts at 1 for the encoding byte and must mirror SaveToStream's branches. In
            // Unicode mode, WXXX adds Content.Length characters for its UTF-8 value, while TXXX
            // adds the BOM-inclusive Unicode length of both strings.
            frameSize = 1;
            if (modes.SaveInUnicode || !modes.SaveId3V24)
            {
                if (Key == "WXXX")
                {
                    frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true) + Content.Length;
                }
                else
                {
                    frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true) + CommonHelpers.GetLengthOfUnicodeBOMString(Content, false);
                }
            }
            else
            {
                frameSize += CommonHelpers.GetZeroStringLengthUtf8(Description) + Id3V2Helpers.LengthOfUtf8String(Content);
            }
        }
        protected override void Clear()
        {
            Description = string.Empty;
            Content = string.Empty;
        }
        /// <summary>
        /// WXXX counts as present only when it has a value. TXXX frames holding certain default
        /// values report absent, and so does the album-ID description whatever its value. Any other
        /// TXXX needs both a description and a value. These comparisons are ordinal and
        /// case-sensitive.
        /// </summary>
        protected override bool getExists ()
        {
            if (Key == "WXXX")
            {
                return !string.IsNullOrEmpty(Content);
            }

            if (String.Equals(Description, "#Helium Rating") && Content == "0")
            {
                return false;
            }
            // A non-numeric value parses to 0, so "abc" and "0" are absent, "21" is over the limit
            // and absent, and "5" is present.
            if (String.Equals(Description, "ReleaseType"))
            {
                int content;
                int.TryParse(Content, out content);
                if (content == 0 || content > 20)
                {
                    return false;
                }
                return true;
            }
            if (String.Equals(Description, "Obscure") && Content == "0")
            {
                return false;
            }
            if (String.Equals(Description, "Obscure") && Content == "-1")
            {
                return false;
            }
            if (String.Equals(Description, "#Helium Obscure") && Content == "0")
            {
                return false;
            }
            if (String.Equals(Description, "#Helium2 AlbumID"))
            {
                return false;
            }

            return !String.IsNullOrEmpty(Description) && !String.IsNullOrEmpty(Content);
        }

        /// <summary>
        /// Returns false when the description matches, case-insensitively, any non-empty custom
        /// field mapping or any name in the reserved list below; otherwise it returns true. A null
        /// mapper skips the mapping checks.
        /// </summary>
        public bool IsNative(ICustomFieldMapper mapper)
        {
            if (mapper != null)
            {
                if (mapper.CustomFieldMap1 != string.Empty && string.Equals(Description, mapper.CustomFieldMap1, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap2 != string.Empty && string.Equals(Description, mapper.CustomFieldMap2, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap3 != string.Empty && string.Equals(Description, mapper.CustomFieldMap3, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap4 != string.Empty && string.Equals(Description, mapper.CustomFieldMap4, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap5 != string.Empty && string.Equals(Description, mapper.CustomFieldMap5, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap6 != string.Empty && string.Equals(Description, mapper.CustomFieldMap6, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap7 != string.Empty && string.Equals(Description, mapper.CustomFieldMap7, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap8 != string.Empty && string.Equals(Description, mapper.CustomFieldMap8, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap9 != string.Empty && string.Equals(Description, mapper.CustomFieldMap9, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                if (mapper.CustomFieldMap10 != string.Empty && string.Equals(Description, mapper.CustomFieldMap10, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            // Reserved descriptions, compared case-insensitively. Any match makes the frame
            // non-native.
            if (!String.Equals(Description, "#Helium Rating", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "ReleaseType", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Multiple Artists", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "Comment", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium2 MixTag", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "Obscure", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "PartOfSeries", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "AlbumArtist", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "Album Artist", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "AlbumVersion", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "PREFERENCE", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "SITUATION", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "TEMPO", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Album Artist Sort Order", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 1", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 2", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 3", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 4", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 5", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 6", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 7", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 8", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 9", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(Description, "#Helium Custom Field 10", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
