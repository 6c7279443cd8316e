/*
 * Holds the first 42 bytes of a FLAC stream: the marker, the first block header, and the 34-byte
 * STREAMINFO split into 18 info bytes and a 16-byte MD5. Saving writes them back in the same
 * order.
 */
using System.IO;
using System.Text;

namespace ZalreLia.AudioFormats.Flac
{
	public class FlacHeader
	{
		public string StreamMarker;
	    public byte[] MetaDataBlockHeader = new byte[4];
	    public byte[] Info = new byte[18];
        public byte[] Md5Sum = new byte[16];

		public void LoadFromStream(Stream stream)
		{
			// Load from the stream
			using (BinaryReader br = new BinaryReader(stream, Encoding.ASCII, true))
			{

				StreamMarker = new string(br.ReadChars(4));
				MetaDataBlockHeader = br.ReadBytes(4);
				Info = br.ReadBytes(18);
                Md5Sum = br.ReadBytes(16);
			}
		}

		public void SaveToStream(Stream stream)
		{
			// Save to the stream
			byte[] temp = Encoding.ASCII.GetBytes(StreamMarker);
			stream.Write(temp, 0, temp.Length);
			stream.Write(MetaDataBlockHeader, 0, MetaDataBlockHeader.Length);
			stream.Write(Info, 0, Info.Length);
            stream.Write(Md5Sum, 0, Md5Sum.Length);

		}

		public bool HeaderFound
		{
			get { return (this.StreamMarker == "fLaC"); }
		}
	}
}
