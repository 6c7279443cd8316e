/*
 * Keeps an atom it does not interpret as raw bytes so it can be written back unchanged. Loading
 * copies the body after the header, and saving emits the key header followed by those bytes.
 */
using System.IO;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4AUnknownTagAtom : M4ABaseTagAtom {
        public byte[] Data;

        public M4AUnknownTagAtom(string key) : base(key) { }
        public int Size { get; set; }

        protected override bool getExists() {
            return Data.Length != 0;
        }

        protected override long getFrameSize() {
            frameSize = 8 + Data.Length;

            return frameSize;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            offsetInStream = stream.Position;
            // `Size` must be set beforehand and counts the 8-byte header already consumed; `Size`
            // 8 gives empty `Data`, making `getExists` false.
            if (Size < 8 || Size - 8 > stream.Length - stream.Position) {
                throw new InvalidDataException("Invalid atom size.");
            }

            Data = new byte[(Size - 8)];
            stream.Read(Data, 0, Data.Length);
        }

        public override void SaveToStream(Stream stream, IIMTagSettings session) {
            //our headers
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);
            stream.Write(Data, 0, Data.Length);
        }
    }
}
