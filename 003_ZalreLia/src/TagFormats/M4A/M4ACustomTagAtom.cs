using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4ACustomTagAtom : M4ABaseTagAtom {
        public M4ACustomTagAtom(string key) : base(key) { }

        protected override bool getExists() {
            // All three strings must be non-empty. Otherwise the atom counts as absent.
            return string.IsNullOrEmpty(Namespace) == false && string.IsNullOrEmpty(Description) == false && string.IsNullOrEmpty(Content) == false;
        }

        public string Namespace { get; set; }

        public string Description { get; set; }

        public int Size { get; set; }

        protected override long getFrameSize() {
            byte[] txt = Encoding.UTF8.GetBytes(Content);

            //20 bytes for the first 2 strut barts = 8 bytes header, 4 bytes 0 padding
            // = 8 + 8 + 4 bytes for the last 2
            //8 bytes for the last 2 strut barts = 8 bytes header
            frameSize = 20 + Encoding.UTF8.GetByteCount(Namespace) + 8 + 4 + Encoding.UTF8.GetByteCount(Description) + 8 + 8 + txt.Length;

            return frameSize;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            // A "mean" atom needs at least its 8-byte header and 4 zero bytes. The namespace
            // therefore takes size - 12 bytes.
            int size = readAtomSize(stream, 12); //is the size of the entire mean frame
            M4AHelpers.GetString(stream, 4); //atom descriptor
            stream.Position += 4; //4 bytes of 0x00
            Namespace = M4AHelpers.GetStringUtf8(stream, (size - 8) - 4); //& get the mean "domain" string

            size = readAtomSize(stream, 12); //is the size of the entire name frame
            M4AHelpers.GetString(stream, 4); //atom descriptor
            stream.Position += 4; //4 bytes of 0x00
            Description = M4AHelpers.GetStringUtf8(stream, (size - 8) - 4); //free format "---- iTunNorm" description

            //next is the size of the metadata string
            size = readAtomSize(stream, 16);
            M4AHelpers.GetString(stream, 4); //atom descriptor (data)
            stream.Position += 8;
            Content = M4AHelpers.GetStringUtf8(stream, (size - 8 - 8));
        }

        /// <summary>
        /// Reads a big-endian atom size. It rejects sizes below the fixed header and sizes that run
        /// past the end of the stream.
        /// </summary>
        private static int readAtomSize(Stream stream, int headerLength) {
            int size = M4AHelpers.GetBytes(stream, 4);
            // The 4 size bytes are already consumed, so only size - 4 must still fit in the
            // stream.
            if (size < headerLength || size - 4 > stream.Length - stream.Position) {
                throw new InvalidDataException("Invalid atom size.");
            }

            return size;
        }

        public override void SaveToStream(Stream stream, IIMTagSettings session) {
            //our headers
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);

            int zero = 0;
            // Each child size counts its own 8-byte header plus the payload. These sizes must add
            // up to what getFrameSize returned.
            int size = Encoding.UTF8.GetByteCount(Namespace) + 8 + 4;
            string mean = "mean";
            M4AHelpers.WriteBigEndian(stream, size);
            byte[] bmean = Encoding.UTF8.GetBytes(mean);
            stream.Write(bmean, 0, bmean.Length);
            M4AHelpers.WriteBigEndian(stream, zero); // 0 (first 4 bytes)

            byte[] bspace = Encoding.UTF8.GetBytes(Namespace);
            stream.Write(bspace, 0, bspace.Length);

            //and the content description
            size = Encoding.UTF8.GetByteCount(Description) + 8 + 4;
            string name = "name";
            M4AHelpers.WriteBigEndian(stream, size);
            bmean = Encoding.UTF8.GetBytes(name);
            stream.Write(bmean, 0, bmean.Length);
            M4AHelpers.WriteBigEndian(stream, zero); // 0 (first 4 bytes)

            byte[] bname = Encoding.UTF8.GetBytes(Description);
            stream.Write(bname, 0, bname.Length);

            //and the content itself
            size = Encoding.UTF8.GetBytes(Content).Length + 8 + 8;
            string data = "data";
            M4AHelpers.WriteBigEndian(stream, size);
            bmean = Encoding.UTF8.GetBytes(data);
            stream.Write(bmean, 0, bmean.Length);
            // The type value 1 is always written, whatever the key.
            M4AHelpers.WriteBigEndian(stream, 1);
            M4AHelpers.WriteBigEndian(stream, zero);

            byte[] bdata = Encoding.UTF8.GetBytes(Content);
            stream.Write(bdata, 0, bdata.Length);
        }
    }
}
