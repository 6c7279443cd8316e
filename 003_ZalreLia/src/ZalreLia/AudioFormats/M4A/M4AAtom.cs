/*
 * Reads one atom header: it records the stream position as Offset, then reads a 4-byte size and a
 * 4-byte name.
 */
using System.IO;

namespace ZalreLia.AudioFormats.M4A
{
	public class M4AAtom
	{
		public string Name { get; internal set; } = string.Empty;

		public int Size { get; internal set; }

		public long Offset { get; internal set; }

		public void LoadFromStream(Stream stream)
		{
			Offset = stream.Position;
			Size = M4AHelpers.GetBytes(stream, 4);
			Name = M4AHelpers.GetString(stream, 4);
		}
	}
}
