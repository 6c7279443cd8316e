using System.IO;
using ZalreLia.Example;
using ZalreLia.TagFormats;
using Xunit;

namespace ZalreLia.Tests
{
	public class Id3V1Tests
	{
		// MP3 writer: an ID3v1 title read as Latin-1 is written back as Latin-1 when the file is saved.
		[Fact]
		public void Id3V1TitleKeepsItsAccentsWhenTheFileIsWritten()
		{
			string filename = FacadeTests.Copy("alltags.mp3");
			byte[] data = File.ReadAllBytes(filename);
			// ID3v1 is the last 128 bytes and its title starts at byte 3, so Length - 125; 0xE9 is
			// é in Latin-1.
			new byte[] { 0x43, 0x61, 0x66, 0xE9 }.CopyTo(data, data.Length - 125);
			// The other 26 bytes of the 30-byte title are zeroed so it ends after é.
			new byte[26].CopyTo(data, data.Length - 121);
			File.WriteAllBytes(filename, data);
			Program.Write(FacadeTests.Load(filename), filename, new[] { "Title=New title" });
			Assert.Equal("Caf\u00e9", FacadeTests.Load(filename).Id3V1Tag.Title);
		}

		// ID3v1 tag: a tag saved with no genre set stores "no genre", not the first genre of the list.
		[Fact]
		public void Id3V1TagWithoutGenreIsSavedWithoutOne()
		{
			var tag = new Id3V1Tag();
			tag.SetTitle("Title");
			var stream = new MemoryStream();
			tag.SaveToStream(stream);
			var back = new Id3V1Tag();
			back.LoadFromStream(stream, "");
			// Byte 127 is the genre; 0xFF is "no genre", where 0 would be the first genre of the
			// list.
			Assert.Equal((0xFF, "Title", ""), ((int)stream.ToArray()[127], back.Title, back.Genre));
		}
	}
}
