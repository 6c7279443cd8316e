using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Types;
using ZalreLia.Example;
using ZalreLia.Helpers;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class FlacTests
	{
		// The metadata blocks after STREAMINFO (type, data) and the audio behind them.
		static (List<(int Type, byte[] Data)> Blocks, byte[] Audio) Parse(byte[] flac)
		{
			var blocks = new List<(int Type, byte[] Data)>();
			// "fLaC" (4), the STREAMINFO block header (4) and STREAMINFO (34) end at 42, where the
			// next block header starts.
			int position = 4 + 4 + 34;
			// Bit 7 of a block header's first byte is the last-block flag, here for STREAMINFO.
			bool last = (flac[4] & 0x80) != 0;
			while (!last)
			{
				last = (flac[position] & 0x80) != 0;
				// The block length is 24 bits, big-endian.
				int length = (flac[position + 1] << 16) | (flac[position + 2] << 8) | flac[position + 3];
				blocks.Add((flac[position] & 0x7F, flac.Skip(position + 4).Take(length).ToArray()));
				position += 4 + length;
			}
			return (blocks, flac.Skip(position).ToArray());
		}

		// picture.flac (STREAMINFO, VORBIS_COMMENT, PICTURE, PADDING, audio) rebuilt with these block types after its
		// STREAMINFO: 1 padding, 2 application, 3 seektable, 4 Vorbis comment, 5 cue sheet, 6 picture, 9 unknown.
		static string Build(params int[] types)
		{
			string filename = FacadeTests.Copy("picture.flac");
			var (blocks, audio) = Parse(File.ReadAllBytes(filename));
			// 395 fixed bytes, the track count, then one 36-byte track give 432; track number 255
			// is the lead-out.
			var cueSheet = new byte[432];
			cueSheet[395] = 1;
			cueSheet[404] = 255;
			// The seektable holds one 18-byte placeholder point, whose first 8 bytes are all 0xFF.
			var data = new Dictionary<int, byte[]>
			{
				{ 1, blocks.Single(b => b.Type == 1).Data },
				{ 2, "ZLiaapplication data"u8.ToArray() },
				{ 3, Enumerable.Repeat((byte)0xFF, 8).Concat(new byte[10]).ToArray() },
				{ 4, blocks.Single(b => b.Type == 4).Data },
				{ 5, cueSheet },
				{ 6, blocks.Single(b => b.Type == 6).Data },
				{ 9, "unknown block"u8.ToArray() },
			};
			var flac = new MemoryStream();
			byte[] streamInfo = File.ReadAllBytes(filename).Take(42).ToArray();
			// STREAMINFO is the last block only when no other block follows it.
			streamInfo[4] = (byte)(types.Length == 0 ? 0x80 : 0);
			flac.Write(streamInfo);
			for (int i = 0; i < types.Length; i++)
			{
				byte[] block = data[types[i]];
				// Only the final block gets 0x80; the length bytes keep just the low 24 bits.
				flac.Write(new[] { (byte)(types[i] | (i == types.Length - 1 ? 0x80 : 0)), (byte)(block.Length >> 16), (byte)(block.Length >> 8), (byte)block.Length });
				flac.Write(block);
			}
			flac.Write(audio);
			File.WriteAllBytes(filename, flac.ToArray());
			return filename;
		}

		// Writing a FLAC keeps its application, seektable, cue sheet and unknown blocks, in place (padding to spare)
		// or in a full rewrite (no padding), with the last-block flag on the last block and the audio behind it.
		[Theory]
		[InlineData(new int[0])]
		[InlineData(new[] { 4, 6, 3, 2, 5 })]
		[InlineData(new[] { 4, 3, 9, 6 })]
		[InlineData(new[] { 9, 4, 2, 6, 3 })]
		[InlineData(new[] { 4, 5, 6, 1 })]
		[InlineData(new[] { 4, 9, 6, 1 })]
		[InlineData(new[] { 3, 4, 6, 1, 9 })]
		public void FlacWriteKeepsItsOtherMetadataBlocks(int[] types)
		{
			string filename = Build(types);
			var (blocks, audio) = Parse(File.ReadAllBytes(filename));
			Program.Write(FacadeTests.Load(filename), filename, new[] { "Title=Kept" });

			var written = Parse(File.ReadAllBytes(filename));
			Assert.Equal(Convert.ToHexString(audio), Convert.ToHexString(written.Audio));
			// Application, seektable, cue sheet and unknown blocks must keep their order and
			// bytes; padding, comment and picture may be rebuilt.
			Assert.Equal(blocks.Where(b => b.Type == 2 || b.Type == 3 || b.Type == 5 || b.Type == 9).Select(b => b.Type + Convert.ToHexString(b.Data)),
				written.Blocks.Where(b => b.Type != 1 && b.Type != 4 && b.Type != 6).Select(b => b.Type + Convert.ToHexString(b.Data)));
			var file = FacadeTests.Load(filename);
			// The picture count equals the PICTURE blocks put in, so none for an empty list.
			Assert.Equal(("Kept", types.Count(t => t == 6)), (file.VorbisTag.Title, file.VorbisTag.Pictures.Count));
		}

		// Writing picture.flac into its own padding, behind an ID3v2 tag or with its picture removed: the tag lands and
		// the audio stays whole behind the last block.
		[Theory]
		[InlineData(true, false)]
		[InlineData(false, true)]
		public void FlacWrittenInItsPaddingKeepsItsAudio(bool behindId3V2, bool removePictures)
		{
			string filename = FacadeTests.Copy("picture.flac");
			byte[] audio = Parse(File.ReadAllBytes(filename)).Audio;
			byte[] id3V2 = behindId3V2 ? Convert.FromHexString("4944330400000000000E5449543200000004000003496433") : new byte[0];
			File.WriteAllBytes(filename, id3V2.Concat(File.ReadAllBytes(filename)).ToArray());
			var file = FacadeTests.Load(filename);
			var cache = new Id3V2Tag(file.TagSettings, file.CustomFieldMapper) { TagModes = ImGeneralHelper.DefaultTagModes };
			// The cache is filled from the file's main tag before the title changes, so untouched
			// fields are written back too.
			CommonHelpers.SetTagFieldsFromGetter(Program.MainTag(file), cache);
			cache.SetTitle("Kept");
			if (removePictures)
			{
				cache.SetPictures(new List<IMPictureFrame>());
			}
			Program.WriteCache(file, filename, cache);

			// Skipping the ID3v2 bytes puts "fLaC" at offset 0, where Parse expects it.
			Assert.Equal(Convert.ToHexString(audio), Convert.ToHexString(Parse(File.ReadAllBytes(filename).Skip(id3V2.Length).ToArray()).Audio));
			file = FacadeTests.Load(filename);
			Assert.Equal(("Kept", removePictures ? 0 : 1), (file.VorbisTag.Title, file.VorbisTag.Pictures.Count));
		}

		// Removing the pictures turns them into padding and keeps the last-block flag where it was.
		[Fact]
		public void FlacPicturesRemovedWhenThePictureIsTheLastBlock()
		{
			string filename = Build(4, 6);
			var audio = Parse(File.ReadAllBytes(filename)).Audio;
			FacadeTests.Load(filename).FlacAudioFile.RemovePictures(filename);

			var written = Parse(File.ReadAllBytes(filename));
			// The picture block becomes padding, which, now last, carries the last-block flag.
			Assert.Equal(("4,1", Convert.ToHexString(audio)), (string.Join(",", written.Blocks.Select(b => b.Type)), Convert.ToHexString(written.Audio)));
			Assert.Empty(FacadeTests.Load(filename).VorbisTag.Pictures);
		}

		// HasApplicationData answers for APPLICATION blocks, not for the Vorbis comment.
		[Theory]
		[InlineData(new[] { 4, 6, 1 }, false)]
		[InlineData(new[] { 4, 2, 6, 1 }, true)]
		public void FlacTellsWhetherItHasApplicationData(int[] types, bool expected)
		{
			Assert.Equal(expected, FacadeTests.Load(Build(types)).FlacAudioFile.HasApplicationData);
		}
	}
}
