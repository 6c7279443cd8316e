/*
 * Reads a 32-byte WavPack block header field by field in file order: a four-byte ASCII id, then
 * block size, version, track and index bytes, total samples, block index, block samples, flags and
 * CRC, all little-endian. WavPackAudioFile checks Id for "wvpk" and derives channels, duration and
 * bitrate from Flags, TotalSamples and Size.
 */
using System;
using System.IO;
using System.Text;

namespace ZalreLia.AudioFormats.WavPack
{
    public class WavPackHeader
    {
        public string Id { get; set; }

        public uint Size { get; set; }

        public ushort Version { get; set; }

        public byte TrackNo { get; set; }

        public byte IndexNo { get; set; }

        public uint TotalSamples { get; set; }

        public uint BlockIndex { get; set; }

        public uint BlockSamples { get; set; }

        public uint Flags { get; set; }

        public uint CRC { get; set; }

        public void LoadFromStream(BinaryReader reader)
        {
            byte[] id = new byte[4];
            reader.Read(id, 0, id.Length);
            Id = Encoding.ASCII.GetString(id);
            Size = reader.ReadUInt32();
            Version = reader.ReadUInt16();
            TrackNo = reader.ReadByte();
            IndexNo = reader.ReadByte();
            TotalSamples = reader.ReadUInt32();
            BlockIndex = reader.ReadUInt32();
            BlockSamples = reader.ReadUInt32();
            Flags = reader.ReadUInt32();
            CRC = reader.ReadUInt32();
        }
    }
}
