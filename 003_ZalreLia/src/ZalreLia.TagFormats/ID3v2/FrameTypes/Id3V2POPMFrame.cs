/*
 * Reads and writes an ID3v2 popularimeter frame: a null-terminated email, one rating byte, and any
 * remaining bytes, which are kept raw in counter and written back unchanged. On load, the email
 * loses a two-character byte-order mark if one is present, and an empty email or one fixed older
 * name becomes "Default"; some rating values are also remapped. updateTagSize counts the same
 * pieces that SaveToStream writes.
 */
using ZalreLia.Abstractions.Interfaces;
using System;
using System.Text;

using System.IO;

namespace ZalreLia.TagFormats.ID3v2
{
    public class Id3V2POPMFrame : Id3V2BaseTagFrame, IId3V2POPMFrame
    {
        public byte Rating { get; set; }
        public string EMail { get; set; }

        /// <summary>
        /// Raw trailing bytes, null when the frame has none; they are never decoded as a number
        /// here.
        /// </summary>
        private byte[] counter;

        public Id3V2POPMFrame(string key) { this.Key = key; }

        public Id3V2POPMFrame(Id3V2FrameHeader header, string key = "")
                : base(header, key)
        {
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);

            EMail = CommonHelpers.GetNullTerminatedString(stream);

            string emailRead = EMail;
            int unicodeMarker = 0;
            // A leading 0xFF 0xFE or 0xFE 0xFF pair, read as two characters, is stripped, and
            // unicodeMarker takes one more byte off the counter size.
            if (!string.IsNullOrEmpty(EMail) && EMail.Length > 1) //unicode null string?
            {
                if ((EMail[0] == (char)0xff) && (EMail[1] == (char)0xfe))
                {
                    unicodeMarker = 1;
                    EMail = EMail.Substring(2);
                }
                else if ((EMail[0] == (char)0xfe) && (EMail[1] == (char)0xff))
                {
                    unicodeMarker = 1;
                    EMail = EMail.Substring(2);
                }
            }

            int tempRating = stream.ReadByte();
            // ReadByte returns -1 at the end of the stream, which the cast turns into 255.
            Rating = (byte)tempRating;

            long size = (frameSize - (emailRead.Length + 1 + 1) - unicodeMarker);
            if (size > 0)
            {
                counter = new byte[size];
                stream.Read(counter, 0, (int)size);
            }

            if (string.Equals(EMail, "Helium Music Manager"))
            {
                //outdated
                EMail = "Default";
            }

            if (string.IsNullOrEmpty(EMail))
            {
                EMail = "Default";
            }

            //fix Songs DB rating saved as MM star list
            switch (Rating)
            {
                // 0x40, 0x80, 0xC4 and 0x01 become 0x66, 0x99, 0xCC and 0x33; 0xFF and every other
                // value stay the same.
                case 0x40:
                    Rating = 0x66;
                    break;
                case 0x80:
                    Rating = 0x99;
                    break;
                case 0xc4:
                    Rating = 0xcc;
                    break;
                case 0xff:
                    Rating = 0xff;
                    break;
                case 0x01:
                    Rating = 0x33;
                    break;
            }
        }

        public override void SaveToStream(Stream stream, Id3V2TagModes modes, Abstractions.Interfaces.IIMTagSettings session)
        {
            base.SaveToStream(stream, modes, session);

            // Encoding.ASCII writes '?' for non-ASCII characters, and no byte-order mark is
            // written before the email.
            byte[] emailBuffer = Encoding.ASCII.GetBytes(EMail);
            stream.Write(emailBuffer, 0, emailBuffer.Length);
            CommonHelpers.WriteNullTermination(stream);

            stream.WriteByte(Rating);

            if (counter != null)
            {
                stream.Write(counter, 0, counter.Length);
            }
        }

        protected override void updateTagSize(Id3V2TagModes modes)
        {
            // The +1 is the rating byte, added to the terminated email length; counter bytes are
            // added when present.
            frameSize = (CommonHelpers.GetZeroStringLength(EMail) + 1);
            if (counter != null)
            {
                frameSize += counter.Length;
            }
        }

        protected override void Clear()
        {
            // Only the rating is reset; EMail and counter keep their values, and getExists then
            // reports absent.
            Rating = 0;
        }

        protected override bool getExists()
        {
            return (Rating > 0);
        }
    }
}
