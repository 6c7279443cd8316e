using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4ATextTagAtom : M4ABaseTagAtom {
        public M4ATextTagAtom(string key) : base(key) { }
        public int Size { get; set; }

        protected override long getFrameSize() {
            byte[] h = Encoding.UTF8.GetBytes(Content);
            // 8 bytes of key header plus 16 for the "data" header, type flags and locale, then the
            // UTF-8 text. "Hello" gives 29.
            frameSize = 8 + 16 + h.Length;

            return frameSize;
        }

        protected override bool getExists() {
            return !string.IsNullOrEmpty(Content);
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            offsetInStream = stream.Position;
            // Size must be set by the caller before loading and counts the outer header. Anything
            // under 24 leaves no room for the fixed fields.
            if (Size < 24 || Size - 8 > stream.Length - stream.Position) {
                throw new InvalidDataException("Invalid atom size.");
            }

            //this 8 bytes are the size of the tag itself
            stream.Position += 8;

            //this 8 bytes is the content of the frame
            //the size of the information data is adjusted by 24 bytes to point to the actual file string
            stream.Position += 8;
            //8 bytes were already written as part of the atom header
            Content = M4AHelpers.GetStringUtf8(stream, (Size - 24));
        }

        public override void SaveToStream(Stream stream, IIMTagSettings session) {
            //our headers
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);
            M4AHelpers.WriteAtomHeader(stream, "data", (int)FrameSize - 8);
            M4AHelpers.WriteBigEndian(stream, M4AHelpers.GetFlagsForTextAtom(Key));
            M4AHelpers.WriteBigEndian(stream, 0); //actually just 3 bytes locale

            byte[] txt = Encoding.UTF8.GetBytes(Content);
            stream.Write(txt, 0, txt.Length);
        }
    }
}
