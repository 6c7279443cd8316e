/*
 * Reads one RIFF chunk header, a four-byte ASCII id and a little-endian 32-bit size;
 * WavPackAudioFile reuses one instance to walk the chunks.
 */
using System.IO;
using System.Text;

namespace ZalreLia.AudioFormats.WavPack
{
    public class WavPackChunk
    {
        public string Id { get; set; }

        public uint Size { get; set; }

        public void LoadFromStream(BinaryReader reader)
        {
            byte[] id = new byte[4];
            reader.Read(id, 0, id.Length);
            Id = Encoding.ASCII.GetString(id);
            Size = reader.ReadUInt32();
        }
    }
}
