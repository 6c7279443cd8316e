using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;
using ZalreLia.Example;
using ZalreLia.Helpers;
using ZalreLia.Mocks;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class Id3V2Tests
	{
		// An ID3v2.3 tag holding the frames (id, data) and some padding, followed by a few bytes of audio.
		static byte[] Tag(params (string Id, byte[] Data)[] frames)
		{
			var body = new MemoryStream();
			foreach (var (id, data) in frames)
			{
				body.Write(Encoding.ASCII.GetBytes(id));
				// The size's top three bytes are zero, so each frame's data must stay under 256
				// bytes; both flag bytes are zero.
				body.Write(new byte[] { 0, 0, 0, (byte)data.Length, 0, 0 });
				body.Write(data);
			}
			body.Write(new byte[16]);
			// The tag size is syncsafe and only its last byte is set, so frames plus the 16
			// padding bytes must stay under 128.
			var header = new byte[] { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, 0, (byte)body.Length };
			// 0xFF 0xFB starts an MPEG audio frame, so the reader finds audio after the tag.
			return header.Concat(body.ToArray()).Concat(new byte[] { 0xFF, 0xFB, 0x90, 0x00 }).ToArray();
		}

		static byte[] Bytes(params object[] parts)
		{
			// Strings become Latin-1 bytes, arrays go in as they are, other values one byte each
			// (over 255 throws).
			return parts.SelectMany(p => p is string s ? Encoding.Latin1.GetBytes(s) : p is byte[] b ? b : new[] { Convert.ToByte(p) }).ToArray();
		}

		static Id3V2Tag Load(byte[] bytes, Id3V2TagModes modes, IIMTagSettings settings = null)
		{
			var tag = new Id3V2Tag(settings ?? FacadeTests.Settings, new CustomFieldMapper()) { TagModes = modes };
			tag.LoadFromStream(new MemoryStream(bytes), "song.mp3");
			return tag;
		}

		static byte[] Save(Id3V2Tag tag)
		{
			var stream = new MemoryStream();
			tag.SaveToStream(stream);
			return stream.ToArray().Concat(new byte[] { 0xFF, 0xFB, 0x90, 0x00 }).ToArray();
		}

		static readonly Id3V2TagModes Default = ImGeneralHelper.DefaultTagModes;

		// Reading: a UTF-16 text frame written without a byte order mark.
		[Fact]
		public void Utf16TextWithoutAByteOrderMarkIsRead()
		{
			// Encoding 1 expects a byte order mark; Encoding.Unicode.GetBytes writes little-endian
			// without one.
			var tag = Load(Tag(("TIT2", Bytes(1, Encoding.Unicode.GetBytes("Title")))), Default);
			Assert.Equal("Title", tag.Title);
		}

		// Reading comment frames: a UTF-8 description with non-ASCII characters, a language left empty.
		[Theory]
		[InlineData(3, "ENG", "Über\0Hello", "Hello")]
		[InlineData(0, "\0", "Hi\0", "Hi")]
		public void CommentFramesSurviveALoadAndASave(int encoding, string language, string text, string content)
		{
			var comm = Bytes(encoding, language, encoding == 3 ? Encoding.UTF8.GetBytes(text) : Encoding.Latin1.GetBytes(text));
			var tag = Load(Tag(("COMM", comm), ("TIT2", Bytes(0, "Title"))), Default);
			Assert.Equal((content, "Title"), (tag.CommFrames.Single().Content, tag.Title));

			var back = Load(Save(tag), Default);
			Assert.Equal((content, "Title"), (back.CommFrames.Single().Content, back.Title));
		}

		// Saving a BPM the PCDJ or iTunes way, twice: the tag keeps the BPM that was set.
		[Theory]
		[InlineData(true, false, "120.00")]
		[InlineData(false, true, "120")]
		public void SavingTwiceKeepsTheBpm(bool pcdj, bool iTunes, string reloaded)
		{
			var settings = new ExampleSettings { StoreITunesTags = iTunes };
			var modes = Default;
			modes.SavePCDJBPM = pcdj;
			var tag = Load(Tag(("TIT2", Bytes(0, "Title"))), modes, settings);
			tag.SetBpm("120");
			// The first save must not change what the second writes.
			Save(tag);
			var saved = Save(tag);
			// The PCDJ way reloads as "120.00", the iTunes way as "120", while the tag in memory
			// keeps "120".
			Assert.Equal(("120", reloaded), (tag.Bpm, Load(saved, modes, settings).Bpm));
		}

		// Saving text, comment and user text frames as ID3v2.3 without Unicode: only the encodings 0 and 1 exist in that version.
		[Fact]
		public void Id3V23TextAndCommentFramesUseAnEncodingOfThatVersion()
		{
			var modes = new Id3V2TagModes { CompatibleMode = true };
			var tag = Load(Tag(("TIT2", Bytes(0, "Title"))), modes);
			tag.SetTitle("Новое название");
			tag.SetCatalogNumber("CAT-1");
			tag.SetPartOfSeries("Часть 1");
			var saved = Save(tag);
			var text = Encoding.Latin1.GetString(saved);
			// Byte 3 is the major version; a frame header is 10 bytes, so +10 is the frame's
			// encoding byte, and Cyrillic needs 1 (UTF-16).
			Assert.Equal((3, 1, 1, 1), (saved[3], saved[text.IndexOf("TIT2") + 10], saved[text.IndexOf("COMM") + 10], saved[text.IndexOf("TXXX") + 10]));
			var back = Load(saved, modes);
			Assert.Equal(("Новое название", "CAT-1", "Часть 1"), (back.Title, back.CatalogNumber, back.PartOfSeries));
		}

		// Saving a picture without Unicode whose description needs it: the frame size counts what is written.
		[Fact]
		public void PictureWithANonLatinDescriptionIsSavedWithoutUnicodeMode()
		{
			byte[] png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "red.png"));
			var modes = Default;
			modes.SaveInUnicode = false;
			var tag = Load(Tag(("TIT2", Bytes(0, "Title"))), modes);
			// The description needs UTF-16 though Unicode saving is off, so the frame size must
			// count those bytes.
			tag.SetPictures(new List<IMPictureFrame> { new IMPictureFrame { Data = png, MIMEType = "image/png", PictureType = IMPictureTypes.FrontCover, Description = "Обложка" } });
			// The artist frame follows the picture, so a miscounted picture size would spoil it on
			// reload.
			tag.SetArtist("Artist");

			var back = Load(Save(tag), modes);
			var picture = back.Pictures.Single();
			Assert.Equal(("Обложка", "Title", "Artist"), (picture.Description, back.Title, back.Artist));
			Assert.Equal(png, picture.Data);
		}

		// Saving with the MusicMatch rating option: the POPM rating is written as the MusicMatch preference.
		[Fact]
		public void MmjbRatingOptionSavesTheRatingAsPreference()
		{
			var modes = Default;
			modes.SaveMMJBRating = true;
			var tag = Load(Tag(("TIT2", Bytes(0, "Title"))), modes);
			tag.SetRating(204);
			Assert.Equal("VERY GOOD", Load(Save(tag), modes).Preference);
		}

		// Rating for a forced user when the host has no user manager and the file has POPM frames.
		[Fact]
		public void ForcedRatingUserWithoutAUserManagerRatesTheFile()
		{
			var settings = new ExampleSettings { UserManager = null, ForceRatingUserId = 1 };
			var tag = Load(Tag(("POPM", Bytes("bob@example.com", 0, 204)), ("POPM", Bytes("Default", 0, 102))), Default, settings);
			tag.SetRating(51);
			// The other user's 204 stays; the new rating goes to the "Default" entry.
			Assert.Equal("bob@example.com=204;Default=51", string.Join(";", Load(Save(tag), Default, settings).Ratings.OrderBy(r => r.EMail).Select(r => $"{r.EMail}={r.Rating}")));
		}
	}
}
