/*
 * Reads the body of a chunk offset table atom. After version and flags it reads a 32-bit entry
 * count, then that many 32-bit offsets, capped by the bytes left before end.
 */
using System;
using System.IO;

namespace ZalreLia.AudioFormats.M4A
{
	public class M4ASTCOAtom
	{
		public long Offset { get; private set; }

		public int NumberOfEntries { get; private set; }

		public uint[] ChunkList { get; private set; } = new uint[0];

		internal void LoadFromStream(Stream stream, long end)
		{
			Offset = stream.Position;
			stream.Position += 4; // version and flags
			long count = (uint)M4AHelpers.GetBytes(stream, 4);
			// Offset is where version and flags begin, so 8 bytes precede the entries; with end
			// minus Offset of 24, at most 4 entries are read even if the count claims 100.
			NumberOfEntries = (int)Math.Max(0, Math.Min(count, (end - Offset - 8) / 4));
			ChunkList = new uint[NumberOfEntries];
			for (int i = 0; i < NumberOfEntries; i++)
			{
				ChunkList[i] = (uint)M4AHelpers.GetBytes(stream, 4);
			}
		}
	}
}
