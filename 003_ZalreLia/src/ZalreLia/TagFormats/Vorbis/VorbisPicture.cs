/*
 * Holds one embedded picture and moves it between a stream, an image file and an IMPictureFrame.
 * LoadFromStream reads the type, MIME, description, four image properties, and the data length and
 * bytes in sequence from a given offset. SaveToStream writes the same fields in the same order,
 * optionally preceded by a four-byte marker. FrameSize must add up exactly what SaveToStream
 * writes after that marker, and TotalFrameSize adds the marker itself. Width, height, colour depth
 * and colours used are only filled by LoadFromStream.
 */
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Types;
using ZalreLia.Helpers;
using ZalreLia.TagFormats.ID3v2;

namespace ZalreLia.TagFormats.Vorbis
{
    public class VorbisPicture
    {
        private int colorDepth;
        private int colorsUsed;
        private int descriptionSize;
        private int height;
        private int mimeSize;
        private long offset;
        private byte[] pictureData;
        private int pictureSize;
        private int width;

        public string Description { get; private set; }
        private string mime;
        public IMPictureTypes PictureType { get; private set; }

        public int TotalFrameSize => FrameSize + 4;

        public int PictureDataSize => pictureSize;

        public void LoadFromStream(Stream stream, long offset)
        {
            this.offset = offset;

            stream.Position = offset;
            // The value is narrowed to a byte before the enum cast, so only its low eight bits
            // select the picture type.
            PictureType = (IMPictureTypes)(byte)Id3V2Helpers.GetId3V2SizeFromStream(stream);
            mimeSize = Id3V2Helpers.GetId3V2SizeFromStream(stream);
            mime = stream.GetFixedSizeString(mimeSize);
            descriptionSize = Id3V2Helpers.GetId3V2SizeFromStream(stream);
            Description = descriptionSize > 0
                ? stream.GetFixedSizeStringUtf8(descriptionSize)
                : string.Empty;
            width = Id3V2Helpers.GetId3V2SizeFromStream(stream);
            height = Id3V2Helpers.GetId3V2SizeFromStream(stream);
            colorDepth = Id3V2Helpers.GetId3V2SizeFromStream(stream);
            colorsUsed = Id3V2Helpers.GetId3V2SizeFromStream(stream);

            pictureSize = Id3V2Helpers.GetId3V2SizeFromStream(stream);

            // Clamping a negative length to zero keeps the array allocation below from throwing.
            if (pictureSize < 0)
                pictureSize = 0;
            pictureData = new byte[pictureSize];
            stream.Read(pictureData, 0, pictureSize);
        }

        /// <summary>
        /// Takes the whole file as picture data and the text fields and type from source; width,
        /// height, colour depth and colours used keep their current values.
        /// </summary>
        public void LoadPictureFromFile(string filename, IMPictureFrame source)
        {
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                pictureSize = (int)fileStream.Length;
                pictureData = new byte[pictureSize];
                fileStream.Read(pictureData, 0, pictureSize);
                Description = source.Description ?? "";
                mime = source.MIMEType ?? "";
                PictureType = source.PictureType;
            }
        }

        public void SaveToStream(Stream stream, bool writeMarker = true)
        {
            //write picture block marker / size
            var frameSize = FrameSize;
            // The size is split into three big-endian bytes after the marker's first byte: 70000
            // gives 1, 17 and 112, since 1*65536 + 17*256 + 112 = 70000.
            var highByteSize = frameSize % (256 * 256 * 256);
            var upperMidByteSize = highByteSize / (256 * 256);
            var lowByteSize = frameSize % (256 * 256);
            var lowerMidByteSize = lowByteSize / 256;
            var finalByteSize = (byte)(lowByteSize % 256);

            byte[] pictureMarker = {6, (byte)upperMidByteSize, (byte)lowerMidByteSize, finalByteSize};
            if (writeMarker)
                stream.Write(pictureMarker, 0, pictureMarker.Length);

            stream.WriteSize((int)PictureType);
            stream.WriteSize(mime.Length);
            byte[] buffer = Encoding.ASCII.GetBytes(mime);
            stream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.UTF8.GetBytes(Description);
            stream.WriteSize(buffer.Length);
            stream.Write(buffer, 0, buffer.Length);

            stream.WriteSize(width);
            stream.WriteSize(height);
            stream.WriteSize(colorDepth);
            stream.WriteSize(colorsUsed);

            //write picture data
            stream.WriteSize(pictureSize);
            stream.Write(pictureData, 0, pictureData.Length);
        }

        private int FrameSize
        {
            get
            {
                var desLength = Encoding.UTF8.GetBytes(Description);
                // 8 covers the type and MIME-length fields, then 4 each for the description
                // length, width, height, colour depth, colours used and data-length fields,
                // matching SaveToStream's order.
                return 8 + mime.Length + 4 + desLength.Length + 4 + 4 + 4 + 4 + 4 + pictureSize;
            }
        }

        public IMPictureFrame MapToImPictureFrame()
        {
            return new IMPictureFrame
            {
                Data = pictureData,
                Description = Description,
                MIMEType = mime,
                PictureType = PictureType
            };
        }

        /// <summary>
        /// pic.Data must not be null, since its length becomes pictureSize.
        /// </summary>
        public void MapFromIMPictureFrame(IMPictureFrame pic)
        {
            pictureData = pic.Data;
            Description = pic.Description ?? "";
            mime = pic.MIMEType ?? "";
            PictureType = pic.PictureType;
            pictureSize = pic.Data.Length;
        }
    }
}
