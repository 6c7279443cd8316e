using System.IO;
using System.Linq;
using ZalreLia.Example;
using ZalreLia.Factories;
using ZalreLia.Helpers;
using ZalreLia.Mocks;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class WriterTests
	{
		// MP3 writer: a file with an APE tag, loaded without settings, is rebuilt whole when its new ID3v2 tag is larger.
		[Fact]
		public void Mp3WithApeTagIsRebuiltWithoutSettings()
		{
			string filename = FacadeTests.Copy("alltags.mp3");
			// Null settings: the writer must manage without them.
			var file = (IMAudioFile)new IMAudioFileFactory(null, new CustomFieldMapper(), null).Load(filename);
			var cache = new Id3V2Tag(FacadeTests.Settings, new CustomFieldMapper()) { TagModes = ImGeneralHelper.DefaultTagModes };
			// A title longer than the current ID3v2 tag leaves no room in place, so the file is
			// rebuilt.
			cache.SetTitle("A title longer than the whole ID3v2 tag the file has now, so that it is rebuilt");
			var stream = new MemoryStream();
			cache.SaveToStream(stream);

			file.WriteId3TagsForMpegFileFromId3v2Cache(filename, stream, new MemoryStream(), new MemoryStream());

			var back = FacadeTests.Load(filename);
			// The audio size (720) and the ID3v1 tag must survive the rebuild.
			Assert.Equal((cache.Title, 720L, "All Title"), (back.Id3V2Tag.Title, back.AudioDataSize, back.Id3V1Tag.Title));
			Assert.Equal("-3.20 dB", back.APEv2Tag.Frames.Single(f => f.Key == "REPLAYGAIN_TRACK_GAIN").Value);
		}

		// MP3 writer: an in-place save whose trailing tags got shorter leaves no old bytes after the ID3v1 tag.
		[Fact]
		public void Mp3SavedInPlaceWithShorterLyricsEndsAtItsId3V1Tag()
		{
			string filename = FacadeTests.Copy("alltags.mp3");
			Program.Write(FacadeTests.Load(filename), filename, new[] { "Title=Once" });
			var file = FacadeTests.Load(filename);
			// Shorter lyrics shrink the trailing tags on the next save.
			file.Lyrics3Tag.SetLyrics("Hi");

			Program.Write(file, filename, new[] { "Title=Twice" });

			var back = FacadeTests.Load(filename);
			// ID3v1 is read from the last 128 bytes, so any old bytes left after it would lose its
			// title.
			Assert.Equal(("Twice", "Hi", "All Title"), (back.Id3V2Tag.Title, back.Lyrics3Tag.Lyrics, back.Id3V1Tag.Title));
			Assert.Equal("-3.20 dB", back.APEv2Tag.Frames.Single(f => f.Key == "REPLAYGAIN_TRACK_GAIN").Value);
		}

		// Example writer: a field whose setter takes a number gets the number, not an enum error.
		[Fact]
		public void NumericFieldIsWritten()
		{
			// Obscure is a numeric field, used here as the name stands.
			var file = FacadeTests.WriteAndReload("alltags.mp3", "Obscure=1");
			Assert.Equal(1, file.Id3V2Tag.Obscure);
		}
	}
}
