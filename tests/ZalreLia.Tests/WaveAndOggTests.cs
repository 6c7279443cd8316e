using System;
using System.IO;
using System.Linq;
using System.Text;
using ZalreLia.AudioFormats.Wave;
using ZalreLia.Example;
using ZalreLia.Factories;
using ZalreLia.Mocks;
using Xunit;

namespace ZalreLia.Tests
{
	public class WaveAndOggTests
	{
		private static IMAudioFile WriteAndReload(ExampleSettings settings, string filename, params string[] fields)
		{
			// Load and reload share one factory, so both use the same settings.
			var factory = new IMAudioFileFactory(settings, new CustomFieldMapper(), null);
			Program.Write((IMAudioFile)factory.Load(filename), filename, fields);
			return (IMAudioFile)factory.Load(filename);
		}

		// Wave writer: a file that is no RIFF/WAVE file is refused and left as it was, by the save and by the delete.
		[Fact]
		public void WaveWriterRefusesAFileWithoutAWaveHeader()
		{
			string filename = FacadeTests.Copy("info.wav");
			byte[] original = File.ReadAllBytes(filename);
			// Offset 8 holds the form type, after "RIFF" and the 4-byte size.
			original[8] = (byte)'X'; // "WAVE" becomes "XAVE"
			File.WriteAllBytes(filename, original);

			Assert.Throws<InvalidDataException>(() => Program.Write(FacadeTests.Load(filename), filename, new[] { "Title=New wave" }));
			Assert.Equal(original, File.ReadAllBytes(filename));
			Assert.Throws<InvalidDataException>(() => new WaveAudioFile().DeleteWaveTag(filename));
			Assert.Equal(original, File.ReadAllBytes(filename));
		}

		// Wave writer: chunks after an empty or odd-sized (padded) chunk are kept, and fields with non-ASCII text
		// are counted in bytes, so that the file reads back whole and can be written once more.
		[Theory]
		[InlineData("JUNK\0\0\0\0", "Title=New wave")]
		[InlineData("JUNK\u0001\0\0\0x\0", "Title=New wave")]
		[InlineData("", "Title=Neue Rückseite", "Comment=Ünïcödé")]
		public void WaveWriterKeepsEveryChunkAndField(string chunk, params string[] fields)
		{
			string filename = FacadeTests.Copy("info.wav");
			byte[] bytes = File.ReadAllBytes(filename);
			// The last 4000 bytes are audio, so finding them after the writes proves the data
			// survived.
			byte[] data = bytes[^4000..];
			// With a 16-byte fmt body, 12 + 8 + 16 = 36.
			bytes = bytes[..36].Concat(Encoding.ASCII.GetBytes(chunk)).Concat(bytes[36..]).ToArray(); // after the fmt chunk
			// The RIFF size is the file length less the 8 bytes of "RIFF" and the size itself,
			// little-endian.
			BitConverter.GetBytes(bytes.Length - 8).CopyTo(bytes, 4);
			File.WriteAllBytes(filename, bytes);

			WriteAndReload(new ExampleSettings(), filename, fields);
			// A second write checks that the first one's output reads back and writes again.
			var file = WriteAndReload(new ExampleSettings(), filename, "Artist=Once more");

			string written = Convert.ToHexString(File.ReadAllBytes(filename));
			// The inserted chunk, with its pad byte when odd-sized, must still sit right before
			// LIST.
			Assert.Contains(Convert.ToHexString(Encoding.ASCII.GetBytes(chunk + "LIST")), written);
			Assert.Contains(Convert.ToHexString(data), written);
			// Substring(6) drops "Title=".
			Assert.Equal((fields[0].Substring(6), "Once more", fields.Length > 1 ? "Ünïcödé" : "Wave comment"), (file.WaveTag.Title, file.WaveTag.Artist, file.WaveTag.Comment));
			// The writer must keep the RIFF size in step with the new length.
			Assert.Equal(new FileInfo(filename).Length - 8, BitConverter.ToInt32(File.ReadAllBytes(filename), 4));
		}

		// Vorbis comment: the tagging time is written only when the settings say so.
		[Theory]
		[InlineData(true, 2020)]
		[InlineData(false, 0)]
		public void OggKeepsTheTaggingTimeOnlyWhenTheSettingsSaySo(bool saveTaggingTime, int year)
		{
			var file = WriteAndReload(new ExampleSettings { SaveTaggingTime = saveTaggingTime }, FacadeTests.Copy("tagged.ogg"), "TaggingTime=2020-05-06");
			// The title proves the rest of the comment was still written when the time was not.
			Assert.Equal((year, "Ogg Title"), (file.VorbisTag.TaggingTime.Year, file.VorbisTag.Title));
		}
	}
}
