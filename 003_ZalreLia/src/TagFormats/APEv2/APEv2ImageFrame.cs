/*
 * Reads and writes the body of an APEv2 picture item: a little-endian Int32 byte count, a second
 * Int32, a null-terminated picture-type name, a null-terminated UTF-8 description and the raw
 * image bytes. LoadFromStream and SaveToStream share that layout. MapToImPictureFrame and
 * MapFromIMPictureFrame convert to and from the shared IMPictureFrame model, and the MIME type is
 * derived from the image's leading bytes.
 */
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.TagFormats.APEv2
{
    public class APEv2ImageFrame : BaseTextFrame
    {
        public string Description { get; private set; }
        public byte[] PictureData { get; private set; }
        public IMPictureTypes PictureType { get; private set; }
        
        /// <summary>
        /// Sniffs the image signature. FF D8 FF gives "jpg" and 89 50 4E 47 gives "png"; data
        /// shorter than four bytes, or any other prefix, gives an empty string.
        /// </summary>
        private string getFileExtension() {
          if (PictureData != null && PictureData.Length >= 4) {
            if (PictureData[0] == 0xFF && PictureData[1] == 0xD8 && PictureData[2] == 0xFF)
            {
              return "jpg";
            }

            if (PictureData[0] == 0x89 && PictureData[1] == 0x50 && PictureData[2] == 0x4E && PictureData[3] == 0x47)
            {
              return "png";
            }
          }

          return string.Empty;
        }

        protected override bool getExists() {
            return PictureData != null && PictureData.Length != 0;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            using (var br = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // The first Int32 counts the description bytes, the description's terminator and
                // the image bytes. The second Int32 is read and discarded.
                int pictureLength = br.ReadInt32();
                br.ReadInt32();
                string pictureType = CommonHelpers.GetNullTerminatedString(stream);
                // A one-character type name stops loading early, so PictureData keeps its previous
                // value and getExists may report the frame as absent.
                if (pictureType.Length == 1)
                {
                    pictureType = string.Empty;
                    return;
                }

                PictureType = TagHelpers.GetPictureTypeFromString(pictureType);
                Description = CommonHelpers.GetNullTerminatedStringUtf8(stream);

                // The image length is the first Int32 minus the terminator and the description's
                // UTF-8 byte count. For example, a count of 1000 with description "Cover" (5
                // bytes) leaves 994 image bytes.
                int pictureDataLength = pictureLength - 1 - Encoding.UTF8.GetByteCount(Description);
                PictureData = new byte[pictureDataLength];
                stream.Read(PictureData, 0, PictureData.Length);
            }
        }

        public override void SaveToStream(Stream stream)
        {
            using (var bw = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                int bytesToWrite = Encoding.UTF8.GetByteCount(Description) + 1;

                bytesToWrite += PictureData.Length;

                // Writes the count that LoadFromStream subtracts from (description bytes + 1 +
                // image bytes), then the constant 2 in the slot that the reader skips.
                bw.Write(bytesToWrite);
                int streamPosition = 2;
                bw.Write(streamPosition);

                string pictureType = TagHelpers.PictureTypeDisplayName(PictureType);
                var encoded = Encoding.UTF8.GetBytes(pictureType);
                bw.Write(encoded, 0, encoded.Length);
                CommonHelpers.WriteNullTermination(stream);
                encoded = Encoding.UTF8.GetBytes(Description);
                bw.Write(encoded, 0, encoded.Length);
                CommonHelpers.WriteNullTermination(stream);
                bw.Write(PictureData, 0, PictureData.Length);
            }
        }
        
        public IMPictureFrame MapToImPictureFrame() {
          return new IMPictureFrame {
              Data = PictureData,
              Description = Description,
              MIMEType = "image/" + getFileExtension(),
              PictureType = PictureType,
          };
        }
        
        public void MapFromIMPictureFrame(IMPictureFrame pic) {
          PictureData = pic.Data ?? File.ReadAllBytes(pic.LocalFile);
          Description = pic.Description ?? "";
          PictureType = pic.PictureType;
        }
    }
}
