/*
 * Reads and writes one "data" child of a cover-art atom. The child holds a 4-byte big-endian
 * format code, 4 locale bytes, then the raw image bytes, 16 bytes of overhead in all. Loading
 * validates the declared size, skips non-data children, and can override the stored format from
 * the image's JPEG signature. The two Map methods convert between this atom and the library's
 * `IMPictureFrame`, inferring the format from MIME text in one direction and building MIME text
 * from the format in the other.
 */
using System;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4APictureAtom : M4ABaseTagAtom {
        public M4APictureAtom() { }
        public M4APictureAtom(string key) : base(key) { }

        public M4APictureFormats PictureFormat { get; set; }
        public byte[] PictureData { get; set; }
        public bool Valid { get; set; }

        public int Size { get; set; }

        protected override long getFrameSize() {
            //16 bytes is the last bit without stuff like headers etc.
            frameSize = 16 + PictureData.Length;

            return frameSize;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            // Reads the child header; the checks below treat its `Size` as counting an 8-byte
            // header that is already consumed.
            M4AAtom label = new M4AAtom();
            label.LoadFromStream(stream);

            Valid = label.Name == "data";
            // Rejects sizes smaller than the header, or a body that would run past the stream end,
            // e.g. `Size` 100 with only 50 bytes left.
            if (label.Size < 8 || label.Size - 8 > stream.Length - stream.Position) {
                throw new InvalidDataException("Invalid atom size.");
            }

            // A data atom needs 16 bytes before the image; `Size` 16 yields an empty picture
            // array.
            if (Valid && label.Size < 16) {
                throw new InvalidDataException("Invalid atom size.");
            }

            // Non-data children are skipped whole so the container's read loop stays aligned;
            // `Valid` stays false, so the container drops them.
            if (!Valid) {
                stream.Position += label.Size - 8;
                return;
            }

            int picType = M4AHelpers.GetBytes(stream, 4);
            PictureFormat = (M4APictureFormats)picType;
            stream.Position += 4; // its 4 bytes locale

            //this is the actual picture data
            PictureData = new byte[label.Size - 16];
            stream.Read(PictureData, 0, PictureData.Length);

            // Compares bytes 0-3 and 6-9 with the JPEG/JFIF header signature; a match sets JPEG
            // regardless of the stored format code.
            if (PictureData.Length >= 10 &&
                PictureData[0] == 255 &&
                PictureData[1] == 216 &&
                PictureData[2] == 255 &&
                PictureData[3] == 224 &&
                PictureData[6] == 74 &&
                PictureData[7] == 70 &&
                PictureData[8] == 73 &&
                PictureData[9] == 70) {
                PictureFormat = M4APictureFormats.JPEG;
            }
        }


        /// <summary>
        /// Writes only the data child, with no outer key header, which the container writes; the
        /// size comes from `FrameSize`.
        /// </summary>
        public override void SaveToStream(Stream stream, IIMTagSettings session) {
            M4AHelpers.WriteAtomHeader(stream, "data", (int)FrameSize);
            M4AHelpers.WriteBigEndian(stream, (int)PictureFormat);
            M4AHelpers.WriteBigEndian(stream, 0);

            //write file data
            stream.Write(PictureData, 0, PictureData.Length);
        }

        /// <summary>
        /// Only JPEG and PNG map to an extension; any other format gives an empty string, making
        /// the MIME type just "image/".
        /// </summary>
        private string getFileExtension {
            get {
                if (PictureFormat == M4APictureFormats.JPEG)
                    return "jpg";
                if (PictureFormat == M4APictureFormats.PNG)
                    return "png";

                return string.Empty;
            }
        }

        public IMPictureFrame MapToImPictureFrame() {
            return new IMPictureFrame {
                Data = PictureData,
                Description = string.Empty,
                MIMEType = "image/" + getFileExtension,
                PictureType = 0
            };
        }

        /// <summary>
        /// Frame `Data` is used when present; `LocalFile` is read only when `Data` is null, and a
        /// missing file leaves `PictureData` unchanged. `PictureFormat` changes only if the
        /// lowercased MIME text contains jpg, jpeg or png, e.g. "image/JPEG" becomes JPEG.
        /// </summary>
        public void MapFromIMPictureFrame(IMPictureFrame pic) {
            if (pic.Data == null && !string.IsNullOrEmpty(pic.LocalFile)) {
                if (File.Exists(pic.LocalFile)) {
                    using (FileStream fs = new FileStream(pic.LocalFile, FileMode.Open, FileAccess.Read)) {
                        PictureData = new byte[fs.Length];
                        fs.Read(PictureData, 0, (int)fs.Length);
                        fs.Close();
                    }
                }
            } else {
                PictureData = pic.Data;
            }

            string mime = pic.MIMEType.ToLower();
            string ext = string.Empty;

            if (mime.IndexOf("jpg") != -1 || mime.IndexOf("jpeg") != -1) {
                ext = "jpg";
            } else if (mime.IndexOf("png") != -1) {
                ext = "png";
            }

            if (!string.IsNullOrEmpty(ext)) {
                if (ext == "jpg") {
                    PictureFormat = M4APictureFormats.JPEG;
                } else {
                    PictureFormat = M4APictureFormats.PNG;
                }
            }
        }
    }
}
