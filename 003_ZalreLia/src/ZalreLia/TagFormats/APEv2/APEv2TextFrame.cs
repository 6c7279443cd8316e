/*
 * Reads and writes one APEv2 item: a 4-byte value length, 4-byte flags, a null-terminated key,
 * then the value bytes. LoadFromStream reads the header, skips items over 1048576 bytes and
 * decodes UTF-8 content unless the item is a picture. SaveToStream writes the same layout with
 * flags set to zero. IsPicture depends on flags that only LoadFromStream sets.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace ZalreLia.TagFormats.APEv2
{
    /// <summary>
    /// Represents an APEv2 tag.
    /// </summary>
    public class APEv2TextFrame : BaseTextFrame
    {
        /// <summary>
        /// Value length in bytes from the item header, and the byte count skipped or decoded for
        /// the value.
        /// </summary>
        private int _tagLength;
        /// <summary>
        /// Item flags from the header. These must be nonzero, together with a picture key, for
        /// IsPicture to be true.
        /// </summary>
        private uint _tagFlags;

        protected override bool getExists()
        {
            // When TryParse fails, value stays 0, so content "abc" or "0" gives false and "3"
            // gives true.
            if (Key == APEv2TagFrameConstants.RELEASE_TYPE || Key == APEv2TagFrameConstants.QUALITY
                || Key == APEv2TagFrameConstants.OBSCURE || Key == APEv2TagFrameConstants.BPM)
            {
                //Check Non Null or Zero
                int value;
                int.TryParse(Content, out value);
                return value > 0;
            }
            else
            {
                return !string.IsNullOrEmpty(Content);
            }
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            // leaveOpen is true so the stream stays usable for reading the value after the reader
            // is disposed.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                _tagLength = reader.ReadInt32();

                //http://rsdn.org/forum/development/5395037.all
                //https://mail.gnome.org/archives/banshee-list/2010-August/000009.html
                //By default readingAPIC can bring huge OutOfMemoryce Exception, to avoid this kind of error, we just check the frame lenght
                //once, so large images are skipped, and tag reading is complete
                //Our limit is actually set to 1048576
                if (_tagLength > 1048576) {
                    // The flags and key are consumed only to reach the value, which is then seeked
                    // past.
                    reader.ReadInt32();
                    CommonHelpers.GetNullTerminatedString(reader.BaseStream);
                    stream.Seek(_tagLength, SeekOrigin.Current);
                    Content = string.Empty;
                    Key = string.Empty;
                    return;
                }

                _tagFlags = (uint)reader.ReadInt32();
                Key = CommonHelpers.GetNullTerminatedString(reader.BaseStream);
            }

            //fill the Content Property is not a picture

            if (!IsPicture)
            {
                // If reading the value throws, SetContent is skipped and the exception is
                // discarded.
                try
                {
                    var value = CommonHelpers.GetFixedSizeStringUtf8(stream, _tagLength);
                    SetContent(value);
                }
                catch
                {
                    // ignored
                }
            }
        }

        public bool IsCopyNeeded
        {
            get
            {
                // The list is rebuilt on every get. Its IndexOf needs an exact key, while the
                // substring checks are case-sensitive.
                var copyNeededList = new List<string>() { 
                APEv2TagFrameConstants.DEBUT_ALBUM,
                APEv2TagFrameConstants.PUBLICATIONRIGHT,
                APEv2TagFrameConstants.EAN_UPC,
                APEv2TagFrameConstants.ISBN,
                APEv2TagFrameConstants.SUBTRACKS
            };
                if (Key.IndexOf("MP3GAIN") != -1 || Key.IndexOf("REPLAYGAIN") != -1 || (copyNeededList.IndexOf(Key) != -1))
                {
                    return true;
                }
                return false;
            }
        }

        public override void SaveToStream(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // The length written is the UTF-8 byte count, so "é" counts as 2.
                byte[] contentBytes = Encoding.UTF8.GetBytes(Content);
                writer.Write(contentBytes.Length);
                // Flags are always written as 0, so a saved item carries no picture flag.
                writer.Write(0);
                byte[] bytes = Encoding.UTF8.GetBytes(Key);
                writer.Write(bytes, 0, bytes.Length);
                // The key is null-terminated. The value is not terminated, and its extent comes
                // from the length field.
                CommonHelpers.WriteNullTermination(stream);
                writer.Write(contentBytes, 0, contentBytes.Length);
            }
        }

        public bool IsPicture
        {
            get { return (CommonHelpers.IsPicture(Key) && _tagFlags != 0); }
        }
    }
}
