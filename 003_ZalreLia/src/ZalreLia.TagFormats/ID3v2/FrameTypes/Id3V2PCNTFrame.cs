/*
 * Reads and writes a play counter frame: after the base header, the body is a fixed four-byte
 * big-endian unsigned count, so the frame size is always 4 and a zero count marks the frame as
 * absent.
 */
using System.Text;

using System.IO;

namespace ZalreLia.TagFormats.ID3v2
{
    public class Id3V2PCNTFrame : Id3V2BaseTagFrame
    {
        public uint Counter { get; set; }

        public Id3V2PCNTFrame(Id3V2FrameHeader header, string key = "")
                : base(header, key)
        {
            Counter = 0;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);

            using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                var counter = reader.ReadBytes(4); // big-endian, as ID3v2 stores it
                // Bytes 00 00 01 02 give 258.
                Counter = (uint)(counter[0] << 24 | counter[1] << 16 | counter[2] << 8 | counter[3]);
            }
        }

        public override void SaveToStream(Stream stream, Id3V2TagModes modes, Abstractions.Interfaces.IIMTagSettings session)
        {
            base.SaveToStream(stream, modes, session);

            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                // Writes the most significant byte first, matching the read; each cast keeps the
                // low eight bits of its shift.
                writer.Write(new[] { (byte)(Counter >> 24), (byte)(Counter >> 16), (byte)(Counter >> 8), (byte)Counter });
            }
        }

        protected override void updateTagSize(Id3V2TagModes modes)
        {
            // Always four bytes, whatever the counter value.
            this.frameSize = 4;
        }

        protected override void Clear()
        {
            Counter = 0;
        }

        protected override bool getExists()
        {
            // A counter of zero is reported as absent, so it cannot be told apart from no frame.
            return Counter != 0;
        }
    }
}
