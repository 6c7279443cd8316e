using System.IO;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4ATrackTagAtom : M4ABaseTagAtom {
        public M4ATrackTagAtom(string key) : base(key) { }
        public int Size { get; set; }

        protected override bool getExists() {
            // Written when either number is positive.
            return Current > 0 || Total > 0;
        }

        protected override long getFrameSize() {
            // 30 bytes: 8 + 8 for the two headers, 4 + 4 for type and locale, then a 2-byte pad,
            // current and total. "trkn" adds 2 trailing zero bytes, giving 32.
            frameSize = 8 + 22;
            if (Key == "trkn") {
                frameSize += 2;
            }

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
            stream.Position += 2;
            // The casts to short make raw values above 32767 negative. SaveToStream then writes
            // them as 0.
            Current = (short)M4AHelpers.GetBytes(stream, 2);
            Total = (short)M4AHelpers.GetBytes(stream, 2);
            //4 remaining bytes are reserved and have to be 0

            //and we now simply jump the stream forward here if there was an unknown size...
            if (Size > 30) {
                stream.Position += (Size - 30);
            }
        }

        public override void SaveToStream(Stream stream, Abstractions.Interfaces.IIMTagSettings session) {
            //our headers
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);
            M4AHelpers.WriteAtomHeader(stream, "data", (int)(FrameSize - 8));
            M4AHelpers.WriteBigEndian(stream, 0); // 0 (first 4 bytes)
            M4AHelpers.WriteBigEndian(stream, 0); //0, and then 2 bytes locale

            M4AHelpers.WriteBigEndian16Bit(stream, 0);

            // Negative numbers are clamped to 0 before writing.
            var current = Current;
            if (current < 0) {
                current = 0;
            }

            M4AHelpers.WriteBigEndian16Bit(stream, current);

            var total = Total;
            if (total < 0) {
                total = 0;
            }

            M4AHelpers.WriteBigEndian16Bit(stream, total);

            // This matches the 2 extra bytes that getFrameSize counts for "trkn".
            if (Key == "trkn") {
                M4AHelpers.WriteBigEndian16Bit(stream, 0);
            }
        }
    }
}
