/*
 * Reads, holds and writes one picture record. LoadFromStream parses the type, MIME type,
 * description, dimensions, colour fields and image bytes at a given offset. LoadPictureFromFile
 * and MapFromIMPictureFrame fill the same state from a file or an IMPictureFrame instead.
 * SaveToStream writes the fields back in the order they are read, optionally after a four-byte
 * header. FrameSize counts those bytes, and TotalFrameSize adds the header.
 */
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.TagFormats
{
	public class VorbisPicture
	{
		#region Private Attributes
		long offset;
		int mimeSize;
		string mime;
		int descriptionSize;
		int width;
		int height;
		int colorDepth;
		int colorsUsed;
		int pictureSize;
		byte[] pictureData;
		#endregion

		#region Properties
		public string Description { get; private set; }

		public IMPictureTypes PictureType { get; private set; }

		/// <summary>
		/// The extra 4 is the header that SaveToStream writes when writeMarker is true.
		/// </summary>
		public int TotalFrameSize => FrameSize + 4;

		public int PictureDataSize => pictureSize;
		#endregion

		#region Public Functions
		public void LoadFromStream(Stream stream,long offset)
		{
			this.offset = offset;
			stream.Position = offset;
			// Casting through byte keeps only the low 8 bits of the value read.
			PictureType = (IMPictureTypes)(byte)Id3V2Helpers.GetId3V2SizeFromStream(stream);
			mimeSize = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			mime = CommonHelpers.GetFixedSizeString(stream,mimeSize);
			descriptionSize = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			Description = descriptionSize > 0 ? CommonHelpers.GetFixedSizeStringUtf8(stream,descriptionSize) : string.Empty;
			width = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			height = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			colorDepth = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			colorsUsed = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			pictureSize = Id3V2Helpers.GetId3V2SizeFromStream(stream);
			// A negative size, or one larger than the bytes left, becomes 0, so the picture data
			// is then empty.
			if (pictureSize < 0 || pictureSize > stream.Length - stream.Position)
			{
				pictureSize = 0;
			}
			pictureData = new byte[pictureSize];
			stream.Read(pictureData,0,pictureSize);
		}

		public void LoadPictureFromFile(string filename,IMPictureFrame source)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// Width, height, colour depth and colours used are not set here, so they keep
				// their earlier values, or 0 on a new instance.
				pictureSize = (int) stream.Length;
				pictureData = new byte[pictureSize];
				stream.Read(pictureData,0,pictureSize);
				Description = source.Description ?? "";
				mime = source.MIMEType ?? "";
				PictureType = source.PictureType;
			}
		}

		public void SaveToStream(Stream stream,bool writeMarker = true)
		{
			int sizeOfframe = FrameSize;
			// The header is 6 followed by the frame size as three big-endian bytes, keeping only
			// the low 24 bits. For example, 70000 gives 6, 1, 17, 112, since 1*65536 + 17*256 +
			// 112 = 70000.
			int header3 = sizeOfframe % (256 * 256 * 256);
			int header2 = header3 / (256 * 256);
			int header1 = header3 % (256 * 256);
			int header0 = header1 / 256;
			byte header00 = (byte)(header1 % 256);
			byte[] header = {6,
				              (byte)header2,
				              (byte)header0,
				              header00}; 
			if (writeMarker)
			stream.Write(header,0,header.Length);
			CommonHelpers.WriteSize(stream,(int)PictureType);
			CommonHelpers.WriteSize(stream,mime.Length);
			byte[] bytes = Encoding.ASCII.GetBytes(mime);
			stream.Write(bytes,0,bytes.Length);

			bytes = Encoding.UTF8.GetBytes(Description);

			CommonHelpers.WriteSize(stream,bytes.Length);
			stream.Write(bytes,0,bytes.Length);

			CommonHelpers.WriteSize(stream,width);
			CommonHelpers.WriteSize(stream,height);
			CommonHelpers.WriteSize(stream,colorDepth);
			CommonHelpers.WriteSize(stream,colorsUsed);
			CommonHelpers.WriteSize(stream,pictureSize);

			stream.Write(pictureData,0,pictureData.Length);
		}
		#endregion

		#region Private Functions
		int FrameSize
		{
			get
			{
				byte[] descrTotal = Encoding.UTF8.GetBytes(Description);
				// The 8 covers the picture type and the MIME length, the next 4 the description
				// length, and the five 4s the width, height, colour depth, colours used and
				// picture size.
				int total = 8+
				            mime.Length+
				            4+
				            descrTotal.Length+
				            4+4+4+4+4+
				            pictureSize;
				return total;
			}
		}

		#endregion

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

		public void MapFromIMPictureFrame(IMPictureFrame pic)
		{
			pictureData = pic.Data;
			Description = pic.Description ?? "";
			mime = pic.MIMEType ?? "";
			PictureType = pic.PictureType;
			// A null pic.Data throws here. A null Description or MIME type becomes an empty string
			// so that FrameSize and SaveToStream can encode it.
			pictureSize = pic.Data.Length;
		}
	}
}
