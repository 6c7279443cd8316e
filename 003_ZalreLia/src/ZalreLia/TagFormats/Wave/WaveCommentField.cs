/*
 * Reads and writes one text chunk: a four-byte key, a 32-bit little-endian length, then UTF-8 text
 * with a null terminator and, when needed, an extra zero byte. Loading sets Error instead of
 * throwing when the declared length cannot fit, and getFrameSize returns the same byte count that
 * SaveToStream emits.
 */
using System;
using System.IO;
using System.Text;

namespace ZalreLia.TagFormats.Wave
{
    public class WaveCommentField : BaseTagField
    {
        public bool Error {get; set;}
        public string Content {get; set;}
        /// <summary>
        /// This is the declared length from the header; SaveToStream writes it as the UTF-8 byte
        /// count plus one for the null, without the extra zero byte.
        /// </summary>
        private int frameSize;

		public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            byte[] b = new byte[4];

            using (BinaryReader r = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
            {
                stream.Read(b, 0, b.Length);
                frameSize = r.ReadInt32();
                Key = System.Text.Encoding.UTF8.GetString(b);

                // A negative length, or one longer than what remains in a seekable stream, marks
                // the field as broken instead of reading past the end.
                if (frameSize < 0 || (stream.CanSeek && frameSize > stream.Length - stream.Position))
                {
                    Error = true;
                    Content = string.Empty;
                    return;
                }

                try
                {
					string strFieldFull = CommonHelpers.GetFixedSizeStringUtf8(stream, frameSize);
					// Trimming strips null terminators and space fill from the stored text.
					Content = strFieldFull.Trim('\0', ' ');
                    Error = false;
                }
                catch (OutOfMemoryException)
                {
                    // A huge declared size on a non-seekable stream can fail allocation, and that
                    // failure is reported through Error too.
                    Error = true;
                    Content = string.Empty;
                }
            }
        }

        public override void SaveToStream(Stream stream)
        {
            byte[] b = System.Text.Encoding.ASCII.GetBytes(Key);
            stream.Write(b, 0, b.Length);
            using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                // For example, "ab" is stored with size 3 and followed by two zero bytes.
                var siz = (System.Text.Encoding.UTF8.GetByteCount(Content) + 1);
                writer.Write(siz);
            }
            b = System.Text.Encoding.UTF8.GetBytes(Content);
            stream.Write(b, 0, b.Length);

            if (isTwoByteField())
            {
                stream.WriteByte(0);
                stream.WriteByte(0);
            }
            else
            {
                stream.WriteByte(0);
            }
        }

        public bool IsCopyNeeded
        {
            // True for SBTR and for any key not in the list below.
            get { return Key == "SBTR" || !IsKnownField; }
        }

        private bool IsKnownField
        {
			get
			{
				string[] familiarKeys = {"INAM", "IPRD", "TRKN", "IART", "ICMS", "ICMT", "IGNR", "ICRD", "ISTD", "ICOP", "ICMS", "ISRC",  
                                    "CATN", "IMED", "ITCH", "ISFT", "IMUS", "IWRI", "COND", "BAOR", "PAOS", "IRTD", "SUBT","ALSU", 
                                    "FTAR", "DISC", "IBPM", "IRTD", "MOOD", "SITU", "PREF", "TMPO", "RELT", "ICRD", "ALBS", "ARTS", 
                                    "TITS", "BIOG", "COND", "IMUS", "ITCH", "OWNE", "IAAR", "SBTR", "LYRI", "IWRI", "ORFN", "ORTI", 
                                    "ORAR", "WART", "WAFL", "ILNG", "OLYR", "PAOS", "TDTG", "QUAL", "ORGY", "ALBI", "IMED", "ISFT",
                                    "WCOM", "CGDE", "OWNE", "IPRO", "WPUB", "WRST", "TIPL", "TMCL", "CATN", "ISRC"};

				var famList = new System.Collections.Generic.List<string>(familiarKeys);
				if (famList.IndexOf(Key)!=-1)
					return true;

				return false;
			}
        }

        protected override bool getExists()
        {
            return !string.IsNullOrEmpty(Content);
        }

        protected override long getFrameSize()
        {
            byte[] enc = Encoding.UTF8.GetBytes(this.Content);

            long size = Key.Length + 4 + enc.Length + 1; //the key + four for indicating size of comment +the actual comment size + the null comment terminator

            if (isTwoByteField())
            {
                // This matches the extra zero SaveToStream writes, so a four-byte key with content
                // "ab" gives 4+4+2+1+1 = 12.
                size++;
            }

            return size;
        }

        /// <summary>
        /// Tests whether the field needs an extra padding byte for word alignment
        /// </summary>
        /// <returns></returns>
        private bool isTwoByteField()
        {
            // An even byte count needs a second zero so the written data stays even: "abc" plus
            // one null is 4 bytes, and "ab" plus two zeros is 4.
            return Encoding.UTF8.GetByteCount(Content) % 2 != 1;
        }
    }
}
