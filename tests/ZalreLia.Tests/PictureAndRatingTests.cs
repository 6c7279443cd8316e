/*
 * Tests that pictures and ratings read from several audio formats come back intact, and that they
 * survive writes. Each test copies a data file, then loads it, writes it, or both. Most tests then
 * reload the copy before asserting. Load passes per-test settings to the factory. WriteCache
 * carries the main tag into an ID3v2 cache, applies the test's edit and writes the cache to the
 * copy. RatingSettings builds the users that rating selection and rating writes match against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;
using ZalreLia.Example;
using ZalreLia.Factories;
using ZalreLia.Helpers;
using ZalreLia.Mocks;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class PictureAndRatingTests
	{
		static IMAudioFile Load(string filename, IIMTagSettings settings)
		{
			// The caller's settings reach the loaded file, so options such as
			// AvoidLoadingPictureData and the rating users take effect.
			return (IMAudioFile)new IMAudioFileFactory(settings, new CustomFieldMapper(), null).Load(filename);
		}

		// Program.Write, with the ID3v2 cache edited by the test instead of by "Field=Value" assignments.
		static IMAudioFile WriteCache(string dataFile, Action<Id3V2Tag> edit)
		{
			string filename = FacadeTests.Copy(dataFile);
			var file = FacadeTests.Load(filename);
			// The cache starts from every field of the main tag, so the write changes only what
			// the edit sets.
			var cache = new Id3V2Tag(file.TagSettings, file.CustomFieldMapper) { TagModes = ImGeneralHelper.DefaultTagModes };
			CommonHelpers.SetTagFieldsFromGetter(Program.MainTag(file), cache);
			edit(cache);
			Program.WriteCache(file, filename, cache);
			// Reloading from disk makes the assertions see the written bytes rather than the
			// in-memory tag.
			return FacadeTests.Load(filename);
		}

		// ratings.mp3 holds the POPM frames bob@example.com = 204, then alice@example.com = 102.
		static ExampleSettings RatingSettings(int forceRatingUserId, bool isDefaultUser)
		{
			var users = new ExampleUserManager();
			// Clearing first leaves alice and bob as the only users the rating lookups can match.
			// Alice is at index 0 and bob at index 1.
			users.Users.Clear();
			users.Users.Add(new ExampleUser { UserName = "alice@example.com", Mappings = new List<string> { "old@example.com" } });
			users.Users.Add(new ExampleUser { UserName = "bob@example.com" });
			// A ForceRatingUserId of 1 selects bob, the second user: the forced case yields 204
			// instead of alice's 102.
			return new ExampleSettings { UserManager = users, ActiveUserName = "alice@example.com", ForceRatingUserId = forceRatingUserId, IsDefaultUser = isDefaultUser };
		}

		[Theory]
		[InlineData("id3v23-cover.mp3", IMPictureTypes.FrontCover, "image/jpeg", "Album cover")]
		[InlineData("utf8apic.mp3", IMPictureTypes.BackCover, "image/jpeg", "Rückseite")]
		[InlineData("picture.flac", IMPictureTypes.FrontCover, "image/jpeg", "Front")]
		[InlineData("cover.wv", IMPictureTypes.FrontCover, "image/jpg", "Pack cover")]
		[InlineData("moov-faststart.m4a", IMPictureTypes.Other, "image/jpg", "")]
		[InlineData("cover.wma", IMPictureTypes.FrontCover, "image/jpeg", "Wma cover")]
		public void PicturesAreReadWithTypeMimeTypeDescriptionAndBytes(string dataFile, IMPictureTypes type, string mimeType, string description)
		{
			string filename = FacadeTests.Copy(dataFile);
			var picture = Program.MainTag(FacadeTests.Load(filename)).Pictures.Single();
			// Each data file carries one 225-byte picture. The m4a case expects Other and an empty
			// description.
			Assert.Equal((type, mimeType, description, 225), (picture.PictureType, picture.MIMEType, picture.Description, picture.Data.Length));
			// Containment of the hex text shows that the picture bytes appear verbatim in the
			// file.
			Assert.Contains(Convert.ToHexString(picture.Data), Convert.ToHexString(File.ReadAllBytes(filename)));
		}

		[Fact]
		public void SaveToFileWithoutAFolderWritesThePictureToTheTempFolder()
		{
			var picture = FacadeTests.Load(FacadeTests.Copy("picture.flac")).VorbisTag.Pictures.Single();
			string saved = picture.SaveToFile("");
			// GetDirectoryName drops the trailing separator, so one is added back before comparing
			// with GetTempPath. The .jpg extension follows from the image/jpeg MIME type.
			Assert.Equal((Path.GetTempPath(), ".jpg"), (Path.GetDirectoryName(saved) + Path.DirectorySeparatorChar, Path.GetExtension(saved)));
			Assert.Equal(picture.Data, File.ReadAllBytes(saved));
			// A frame without Data yields an empty path instead of a file.
			Assert.Equal("", new IMPictureFrame { MIMEType = "image/png" }.SaveToFile(""));
		}

		[Fact]
		public void AvoidLoadingPictureDataPutsTheApicBytesInAFileUnderTempPath()
		{
			// A fresh subdirectory lets the folder of LocalFile be compared exactly with TempPath.
			string folder = Directory.CreateTempSubdirectory().FullName + Path.DirectorySeparatorChar;
			var picture = Load(FacadeTests.Copy("id3v23-cover.mp3"), new ExampleSettings { AvoidLoadingPictureData = true, TempPath = folder }).Id3V2Tag.Pictures.Single();
			// A null Data shows that the bytes went only to LocalFile, whose length is still 225.
			Assert.Null(picture.Data);
			Assert.Equal((folder, IMPictureTypes.FrontCover, 225), (Path.GetDirectoryName(picture.LocalFile) + Path.DirectorySeparatorChar, picture.PictureType, File.ReadAllBytes(picture.LocalFile).Length));
		}

		// The writers load the cache with the same settings, so its pictures reach the file's tag as LocalFile only.
		[Theory]
		[InlineData("id3v23-cover.mp3")]
		[InlineData("picture.flac")]
		[InlineData("cover.wv")]
		[InlineData("moov-faststart.m4a")]
		[InlineData("cover.wma")]
		public void PicturesLeftInFilesByAvoidLoadingPictureDataSurviveAWrite(string dataFile)
		{
			string filename = FacadeTests.Copy(dataFile);
			// The picture exists only as LocalFile while this write runs. The default reload below
			// must still find all 225 bytes.
			Program.Write(Load(filename, new ExampleSettings { AvoidLoadingPictureData = true }), filename, new[] { "Title=New title" });
			var tag = Program.MainTag(FacadeTests.Load(filename));
			Assert.Equal(("New title", 225), (tag.Title, tag.Pictures.Single().Data.Length));
		}

		[Theory]
		[InlineData("id3v23-cover.mp3", IMPictureTypes.BackCover, "Rückseite")]
		[InlineData("picture.flac", IMPictureTypes.BackCover, "Rückseite")]
		[InlineData("cover.wv", IMPictureTypes.BackCover, "Rückseite")]
		[InlineData("moov-faststart.m4a", IMPictureTypes.Other, "")]
		[InlineData("tagged.wma", IMPictureTypes.BackCover, "Rückseite")]
		public void PicturesSetInTheCacheReplaceThoseOfTheFile(string dataFile, IMPictureTypes type, string description)
		{
			byte[] png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "red.png"));
			var file = WriteCache(dataFile, cache => cache.SetPictures(new List<IMPictureFrame> { new IMPictureFrame { Data = png, MIMEType = "image/png", PictureType = IMPictureTypes.BackCover, Description = "Rückseite" } }));
			var picture = Program.MainTag(file).Pictures.Single();
			// For m4a the written picture reads back as Other with an empty description, not as
			// BackCover and "Rückseite".
			Assert.Equal((type, "image/png", description), (picture.PictureType, picture.MIMEType, picture.Description));
			Assert.Equal(png, picture.Data);
		}

		[Fact]
		public void Id3V2RatingIsThatOfTheActiveUser()
		{
			// Bob's 204 comes first in ratings.mp3, yet the active user alice's 102 is returned.
			Assert.Equal(102, Load(FacadeTests.Copy("ratings.mp3"), RatingSettings(-1, false)).Id3V2Tag.Rating);
		}

		// A POPM rating of 0 means "unknown"; it must not be read, and then written, as half a star.
		[Fact]
		public void UnratedPopmStaysUnratedThroughAWrite()
		{
			// Rewriting only the title must leave the rating at 0.
			Assert.Equal(0, FacadeTests.WriteAndReload("unrated.mp3", "Title=New title").Id3V2Tag.Rating);
		}

		/// <summary>
		/// Traced cases: a forced id of 1 picks bob's 204. ALICE matches alice regardless of case.
		/// old@ maps to alice. With no matching user, the Windows Media Player frame (51) wins
		/// unless isDefaultUser is set, in which case the first frame (25) is returned. With
		/// neither a match nor that frame, the first frame is returned. An empty list gives 0.
		/// </summary>
		[Theory]
		[InlineData("first@example.com=25;alice@example.com=102;bob@example.com=204", 1, false, 204)]
		[InlineData("first@example.com=25;ALICE@example.com=102;bob@example.com=204", -1, false, 102)]
		[InlineData("first@example.com=25;old@example.com=153", -1, false, 153)]
		[InlineData("first@example.com=25;Windows Media Player 9 Series=51", -1, true, 25)]
		[InlineData("first@example.com=25;Windows Media Player 9 Series=51", -1, false, 51)]
		[InlineData("first@example.com=25;other@example.com=76", -1, false, 25)]
		[InlineData("", -1, false, 0)]
		public void GetRatingFromListTakesForcedActiveMappedUnmatchedWmpThenFirst(string frames, int forceRatingUserId, bool isDefaultUser, int rating)
		{
			// RemoveEmptyEntries turns the empty string into an empty list rather than one
			// malformed frame.
			var list = frames.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split('='))
				.Select(f => new Id3V2POPMFrame("POPM") { EMail = f[0], Rating = byte.Parse(f[1]) }).ToList();
			Assert.Equal(rating, RatingSettings(forceRatingUserId, isDefaultUser).GetRatingFromList(list));
		}

		/// <summary>
		/// A default user on ratings.mp3 rewrites bob's frame, the first one in the file. Where the
		/// result holds a single frame, a default user's frame is named Default.
		/// </summary>
		[Theory]
		[InlineData("ratings.mp3", -1, false, "alice@example.com=51;bob@example.com=204")]
		[InlineData("ratings.mp3", 1, false, "alice@example.com=102;bob@example.com=51")]
		[InlineData("ratings.mp3", -1, true, "alice@example.com=102;bob@example.com=51")]
		[InlineData("id3v24.mp3", -1, false, "alice@example.com=51")]
		[InlineData("id3v24.mp3", -1, true, "Default=51")]
		[InlineData("id3v24.mp3", 1, false, "bob@example.com=51")]
		public void SetRatingWritesThePopmFrameOfTheRightUser(string dataFile, int forceRatingUserId, bool isDefaultUser, string ratings)
		{
			var settings = RatingSettings(forceRatingUserId, isDefaultUser);
			string filename = FacadeTests.Copy(dataFile);
			var file = Load(filename, settings);
			file.Id3V2Tag.SetRating(51);
			var stream = new MemoryStream();
			file.Id3V2Tag.SaveToStream(stream);
			// The cache is serialized to a stream first, because the writer takes the tag bytes.
			// The two empty streams give the writer nothing for its other parameters.
			file.WriteId3TagsForMpegFileFromId3v2Cache(filename, stream, new MemoryStream(), new MemoryStream());

			var back = Load(filename, settings).Id3V2Tag;
			// Sorting by address makes the expected text independent of frame order in the file.
			Assert.Equal(ratings, string.Join(";", back.Ratings.OrderBy(r => r.EMail).Select(r => $"{r.EMail}={r.Rating}")));
		}

		[Theory]
		[InlineData("tagged.wv")]
		[InlineData("moov-faststart.m4a")]
		[InlineData("picture.flac")]
		[InlineData("info.wav")]
		public void RatingSetInTheCacheIsReadBackFromTheFilesOwnTag(string dataFile)
		{
			// A rating set in the ID3v2 cache must land in the main tag of non-MP3 formats.
			var file = WriteCache(dataFile, cache => cache.SetRating(204));
			Assert.Equal(204, Program.MainTag(file).Rating);
		}
	}
}
