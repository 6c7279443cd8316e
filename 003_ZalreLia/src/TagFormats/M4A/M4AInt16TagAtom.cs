using System.IO;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4AInt16TagAtom : M4ABaseTagAtom {
        public M4AInt16TagAtom(string key) : base(key) { }
        public int Size { get; set; }

        protected override long getFrameSize() {
            // 26 bytes: 8 for the key header, 8 for the "data" header, 4 for the type flags, 4 for
            // the locale, and 2 for the value.
            frameSize = 8 + 18;

            return frameSize;
        }

        protected override bool getExists() {
            // Zero and negative values count as absent and are not written.
            return Int16Value > 0;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            offsetInStream = stream.Position;

            //this 8 bytes are the size of the tag itself
            stream.Position += 8;

            //this 8 bytes is the content of the frame
            //the size of the information data is adjusted by 24 bytes to point to the actual file string
            stream.Position += 8;
            //8 bytes were already written as part of the atom header
            Int16Value = (short)M4AHelpers.GetBytes(stream, 2);
        }

        public override void SaveToStream(Stream stream, Abstractions.Interfaces.IIMTagSettings session) {
            //our headers
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);
            M4AHelpers.WriteAtomHeader(stream, "data", (int)FrameSize - 8);
            M4AHelpers.WriteBigEndian(stream, M4AHelpers.GetFlagsForInt16Atom(Key));
            M4AHelpers.WriteBigEndian(stream, 0); //actually just 3 bytes locale

            M4AHelpers.WriteBigEndian16Bit(stream, Int16Value);
        }
    }
}
