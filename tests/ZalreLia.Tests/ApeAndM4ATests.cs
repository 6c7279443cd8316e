using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZalreLia.Abstractions.Types;
using ZalreLia.Example;
using ZalreLia.Factories;
using ZalreLia.Mocks;
using ZalreLia.TagFormats.APEv2;
using Xunit;

namespace ZalreLia.Tests
{
	public class ApeAndM4ATests
	{
		// Replaces bytes in a file, each given as one Latin-1 character.
		private static void Replace(string filename, string from, string to)
		{
			// Latin-1 maps every byte to one character and back, so the bytes outside the match
			// come through unchanged.
			string bytes = Encoding.Latin1.GetString(File.ReadAllBytes(filename));
			// A pattern absent from the data fails here rather than leaving the file silently
			// unchanged.
			Assert.Contains(from, bytes);
			File.WriteAllBytes(filename, Encoding.Latin1.GetBytes(bytes.Replace(from, to)));
		}

		// APEv2: a tag with a footer and no header is read.
		[Fact]
		public void ApeTagWithoutHeaderIsRead()
		{
			string filename = FacadeTests.Copy("tagged.wv");
			var bytes = File.ReadAllBytes(filename).ToList();
			// An APEv2 header is 32 bytes; cutting it at the tag's offset leaves the items and the
			// footer.
			bytes.RemoveRange((int)FacadeTests.Load(filename).APEv2Tag.OffsetInStream, 32);
			// With the footer the last 32 bytes, Count - 9 is its byte 23, the top byte of the
			// little-endian flags.
			bytes[bytes.Count - 9] = 0; // the footer's "has a header" flag
			File.WriteAllBytes(filename, bytes.ToArray());
			var tag = FacadeTests.Load(filename).APEv2Tag;
			Assert.Equal(("Pack Title", 2), (tag.Title, tag.CurrentTrack));
		}

		// APEv2: setting a field whose key the file spells in other letters changes that item.
		[Fact]
		public void ApeFieldIsSetWhateverTheCaseOfItsKey()
		{
			string filename = FacadeTests.Copy("tagged.wv");
			Replace(filename, "Title\0", "TITLE\0");
			var tag = FacadeTests.Load(filename).APEv2Tag;
			tag.SetTitle("New title");
			Assert.Equal("New title", tag.Title);
			// Single proves the set replaced the upper-case item instead of adding a second title.
			Assert.Single(tag.Frames, f => f.Key.Equals("Title", StringComparison.OrdinalIgnoreCase));
		}

		// APEv2: the items after one larger than a megabyte are still read.
		[Fact]
		public void ApeItemsAfterAHugeCoverAreRead()
		{
			string filename = FacadeTests.Copy("tagged.wv");
			long end = FacadeTests.Load(filename).AudioEndPosition;
			var tag = new APEv2Tag();
			// 1100000 bytes is more than a megabyte (1048576), so the title item lies past that
			// mark.
			tag.SetPictures(new List<IMPictureFrame> { new IMPictureFrame { Data = new byte[1100000], PictureType = IMPictureTypes.FrontCover } });
			tag.SetTitle("After the cover");
			using (var stream = new FileStream(filename, FileMode.Open))
			{
				// Cutting the file at the audio end drops the old tag, so the new one is the only
				// APE tag read.
				stream.SetLength(end);
				stream.Position = end;
				tag.SaveToStream(stream);
			}
			Assert.Equal("After the cover", FacadeTests.Load(filename).APEv2Tag.Title);
		}

		// MP3 writer: an APE tag holding a picture is cleared but for its gain fields.
		[Fact]
		public void Mp3WithApePictureIsWritten()
		{
			string cover = FacadeTests.Copy("cover.wv");
			byte[] ape = File.ReadAllBytes(cover).Skip((int)FacadeTests.Load(cover).APEv2Tag.OffsetInStream).ToArray();
			string filename = FacadeTests.Copy("id3v24.mp3");
			// Append puts the APE tag with its picture after everything the MP3 already holds.
			using (var stream = new FileStream(filename, FileMode.Append))
			{
				stream.Write(ape, 0, ape.Length);
			}
			Assert.Single(FacadeTests.Load(filename).APEv2Tag.Pictures);
			Program.Write(FacadeTests.Load(filename), filename, new[] { "Title=New title" });
			var file = FacadeTests.Load(filename);
			Assert.Equal("New title", file.Id3V2Tag.Title);
			Assert.Empty(file.APEv2Tag.Pictures);
		}

		// M4A: a text atom found twice is read once and the one after it as before.
		[Fact]
		public void M4AWithATextAtomTwiceIsRead()
		{
			string filename = FacadeTests.Copy("moov-faststart.m4a");
			// Renaming the artist atom to the title's name leaves two title atoms and no artist.
			Replace(filename, "\u00A9ART", "\u00A9nam");
			var tag = FacadeTests.Load(filename).M4ATag;
			Assert.Equal(("M4A Title", "M4A Album"), (tag.Title, tag.Album));
			// No frame may be keyed after the data child atom inside a text atom.
			Assert.DoesNotContain(tag.Frames, f => f.Key == "data");
		}

		// M4A: the audio file URL is read back where it is written.
		[Fact]
		public void M4AAudioFileUrlIsWrittenAndRead()
		{
			var file = FacadeTests.WriteAndReload("moov-faststart.m4a", "AudioFileUrl=http://example.com/song.m4a");
			Assert.Equal("http://example.com/song.m4a", file.M4ATag.AudioFileUrl);
		}

		// M4A: with a custom field mapped, the value set reads back though the file holds the default atom.
		[Fact]
		public void M4AMappedCustomFieldReadsBackWhatWasSet()
		{
			string filename = FacadeTests.Copy("moov-faststart.m4a");
			// Written with the default mapping first, so the file holds the value in the default
			// atom before "cus1" is mapped.
			Program.Write(FacadeTests.Load(filename), filename, new[] { "CustomTagField1=Old" });
			var mapper = new CustomFieldMapper { CustomFieldMap1 = "cus1" };
			var tag = ((IMAudioFile)new IMAudioFileFactory(FacadeTests.Settings, mapper, null).Load(filename)).M4ATag;
			tag.SetCustomTagField1("New");
			Assert.Equal("New", tag.CustomTagField1);
		}

		// M4A: a freeform atom with a name in UTF-8 is saved again unchanged, sized in bytes.
		[Fact]
		public void M4AFreeformAtomWithUtf8NameIsSavedAgain()
		{
			string filename = FacadeTests.Copy("moov-faststart.m4a");
			Program.Write(FacadeTests.Load(filename), filename, new[] { "MusicBrainzArtistId=some-id" });
			// "MusicBrainz Artist Id" is 21 bytes, "Musikbrainz Künstler" 20 characters but 21
			// UTF-8 bytes, so the atom sizes stay right; a size counted in characters would be one
			// short.
			Replace(filename, "MusicBrainz Artist Id", Encoding.Latin1.GetString(Encoding.UTF8.GetBytes("Musikbrainz Künstler")));
			Program.Write(FacadeTests.Load(filename), filename, new[] { "Title=New title" });
			var tag = FacadeTests.Load(filename).M4ATag;
			Assert.Equal(("New title", "M4A Artist"), (tag.Title, tag.Artist));
			Assert.Contains(tag.Frames, f => f.Key == "----" && f.Value == "some-id");
			Assert.Contains("Musikbrainz Künstler", Encoding.UTF8.GetString(File.ReadAllBytes(filename)));
		}
	}
}
