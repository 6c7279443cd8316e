using System.IO;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4ABooleanTagAtom : M4ABaseTagAtom {
        public M4ABooleanTagAtom(string key) : base(key) { }
        public bool BoolValue { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// Always reported as present, so a false flag is still written.
        /// </summary>
        protected override bool getExists() {
            return true;
        }

        protected override long getFrameSize() {
            // 25 bytes: 8 for the key atom header, 8 for the "data" header, 4 for the type value,
            // 4 for the locale, and 1 for the flag.
            frameSize = 8 + 17;

            return frameSize;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            offsetInStream = stream.Position;

            //this 8 bytes are the size of the tag itself
            stream.Position += 8;

            //this 8 bytes is the content of the frame
            //the size of the information data is adjusted by 24 bytes to point to the actual file string
            stream.Position += 8;
            //8 bytes were already written as part of the atom header
            byte bte = (byte)stream.ReadByte();
            // Only the byte 1 reads as true; any other value reads as false.
            BoolValue = bte == 1;
        }

        public override void SaveToStream(Stream stream, Abstractions.Interfaces.IIMTagSettings session) {
            //our headers
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);
            M4AHelpers.WriteAtomHeader(stream, "data", (int)FrameSize - 8);
            M4AHelpers.WriteBigEndian(stream, 21);
            M4AHelpers.WriteBigEndian(stream, 0); //0, and then 2 bytes locale

            if (BoolValue) {
                stream.WriteByte(1);
            } else {
                stream.WriteByte(0);
            }
        }
    }
}
