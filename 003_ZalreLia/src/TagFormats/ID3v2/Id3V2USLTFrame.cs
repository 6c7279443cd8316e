/*
 * Reads and writes an ID3v2 lyrics-style frame laid out as an encoding byte, a three-character
 * language code, a null-terminated description and the text. LoadFromStream optionally decodes
 * unsynchronization into a memory copy, then derives the text length from frameSize minus the
 * fixed and description bytes. SaveToStream writes either single-byte ASCII or Unicode, and
 * updateTagSize computes the matching size. getExists keeps the frame only when it has text.
 */
namespace ZalreLia.TagFormats.ID3v2
{
    using System;
    using System.IO;
    using System.Text;

    using ZalreLia.Abstractions.Interfaces;

    public class Id3V2USLTFrame : Id3V2BaseTagFrame
    {
        private Id3V2TextEncoding textEncoding;
        public String                Description { get; set; }
        public String                Content { get; set; }
        public bool                  NoBRConversion { get; set; }
        public string                Language { get; private set; }
        /// <summary>
        /// New frames start with language "ENG" and an empty description, so the language and
        /// description fields are filled on save.
        /// </summary>
        public Id3V2USLTFrame(string key)
        {
            Key = key;
            Language = "ENG";
            Description = string.Empty;
        }
        public Id3V2USLTFrame(Id3V2FrameHeader header, string key = "") : base(header, key) { }
        /// <summary>
        /// Replaces every character below 0x20 or above 0xC0 with '_'. For example, a tab becomes
        /// "_" and 'A' is kept.
        /// </summary>
        private string cleanCommentString(string data)
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < data.Length; i++)
            {
                if (data[i] < 0x20 || data[i] > 0xC0)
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
            base.LoadFromStream(stream, unsynchroization);
            MemoryStream ms = new MemoryStream();
            // Same unsynchronization handling as the other frames: decode into memory, read from
            // there, and replace frameSize with the decoded length.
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
            int encoding = stream.ReadByte();
            int actualDataSize = 0;
            textEncoding = Id3V2Helpers.GetTextEncoding((byte)encoding);
            Language = CommonHelpers.GetFixedSizeString(stream, 3);
            switch (textEncoding)
            {
                case Id3V2TextEncoding.ASCII:
                case Id3V2TextEncoding.UTF8:
                    Description = CommonHelpers.GetNullTerminatedString(stream);
                    // The text length is frameSize minus the encoding byte, the 3 language bytes
                    // and the description's zero-terminated length. The second condition rejects a
                    // zero description length. For example, frameSize 20 with length 4 reads 12
                    // bytes, while length 0 gives 16, which is not below 16, so Content is empty.
                    actualDataSize = (int)frameSize - 1 /* encoding byte */ - 3 /* language bytes */ - CommonHelpers.GetZeroStringLength(Description);
                    if (actualDataSize > 0 && actualDataSize < frameSize - 4)
                    {
                        Content = CommonHelpers.GetFixedSizeString(stream, actualDataSize);

                    }
                    else
                    {
                        Content = String.Empty;
                    }
                    break;
                case Id3V2TextEncoding.Unicode:
                    using (var br = new BinaryReader(stream, Encoding.Unicode, true))
                    {
                        // Reads two bytes ahead. A leading zero means an empty description whose
                        // terminator those two bytes were; otherwise the stream rewinds and the
                        // full Unicode description is read.
                        byte[] peekBytes = br.ReadBytes(2);
                        bool isZero = false;
                        int isAlsoZero = 0;
                        if (peekBytes[0] == 0)
                        {
                            Description = String.Empty;
                            isZero = true;
                        }
                        else
                        {
                            br.BaseStream.Position -= 2;
                            Description = CommonHelpers.GetNullTerminatedStringUnicode(br.BaseStream);
                        }

                        if (isZero)
                        {
                            actualDataSize = (int)frameSize - 1 /* encoding byte */ - 3 /* language bytes */ - 2;
                        }
                        else
                        {
                            // The description is counted as a 2-byte BOM, 2 bytes per character
                            // and a 2-byte terminator. For example, "ab" takes 8 bytes, so
                            // frameSize 30 leaves 30 - 4 - 8 = 18 bytes of text.
                            int calculatedDescSize = 2 + (Description.Length * 2) + 2;
                            if (isAlsoZero == 1)
                            {
                                calculatedDescSize -= 1;
                            }
                            actualDataSize = (int)(frameSize - 1 - 3 - calculatedDescSize);
                        }
                        Content = CommonHelpers.GetFixedSizeUnicodeStringWithEndianCheck(br.BaseStream, actualDataSize);
                        Content = Content.Trim();
                    }
                    break;
            }
            if (Description != null)
            {
                Description = Description.Trim('\0', ' ');
            }
            if (Content != null)
            {
                Content = Content.Trim('\0', ' ');
            }
        }
        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings session)
        {
            base.SaveToStream(stream, modes, session);
            // No UTF-8 here: Unicode mode writes UTF-16, and anything else writes ASCII.
            if (modes.SaveInUnicode)
            {
                textEncoding = Id3V2TextEncoding.Unicode;
            }
            else
            {
                textEncoding = Id3V2TextEncoding.ASCII;
            }
            stream.WriteByte((byte)textEncoding);
            byte[] buff = Encoding.ASCII.GetBytes(Language);
            stream.Write(buff, 0, buff.Length);
            Id3V2Helpers.WriteEncodedStringNullTerminated(stream, Description, textEncoding);
            Id3V2Helpers.WriteEncodedString(stream, Content, textEncoding);
        }
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            // The fixed 4 covers the encoding byte and exactly three language bytes, so Language
            // must be three ASCII characters for the declared size to match what SaveToStream
            // writes.
            frameSize = 4;
            if (modes.SaveInUnicode)
            {
                frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true) + CommonHelpers.GetLengthOfUnicodeBOMString(Content, false);
            }
            else
            {
                frameSize += CommonHelpers.GetZeroStringLength(Description) + Id3V2Helpers.LengthOfASCIIString(Content);
            }
        }
        protected override void Clear()
        {
            textEncoding = Id3V2TextEncoding.Undefined;
            Language = String.Empty;
            Content = String.Empty;
            Description = String.Empty;
        }
        protected override bool getExists() => !String.IsNullOrEmpty(Content);
    }
}
