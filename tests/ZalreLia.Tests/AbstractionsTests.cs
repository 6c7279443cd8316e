/*
 * xUnit tests for date, track number, genre, picture type and file type helpers, mostly by passing
 * a value through a writer and back through a parser. The first test saves an ID3v2 tag to memory
 * and reloads it. The others call the helpers directly with fixed inputs.
 */
using System.IO;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.Example;
using ZalreLia.Helpers;
using ZalreLia.Mocks;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class AbstractionsTests
	{
		[Fact]
		public void DateAndTrackWrittenByTheId3V2TagReadBackTheSame()
		{
			var settings = new ExampleSettings();
			// Saved to a MemoryStream and reloaded under a ".id32" name, so the second tag reads
			// the bytes the first one wrote.
			var tag = new Id3V2Tag(settings, new CustomFieldMapper()) { TagModes = ImGeneralHelper.DefaultTagModes };
			var date = new IMDate();
			date.Populate("2004-05-06T12:30:15");
			tag.SetRecordingDate(date);
			tag.SetTrack(new IMTrackNumber { Current = 3, Total = 12 });
			// A total of -1 is passed for the CD, and only the current CD number is checked.
			tag.SetCD(new IMTrackNumber { Current = 2, Total = -1 });
			var stream = new MemoryStream();
			tag.SaveToStream(stream);

			stream.Position = 0;
			var back = new Id3V2Tag(settings, new CustomFieldMapper()) { TagModes = ImGeneralHelper.DefaultTagModes };
			back.LoadFromStream(stream, "cache.id32");

			Assert.Equal((2004, 5, 6, 12, 30, 15), (back.RecordingDate.Year, back.RecordingDate.Month, back.RecordingDate.Day, back.RecordingDate.Hours, back.RecordingDate.Minutes, back.RecordingDate.Seconds));
			Assert.Equal((3, 12), (back.CurrentTrack, back.TotalTracks));
			Assert.Equal(2, back.CurrentCd);
		}

		[Fact]
		public void DatesAndTrackNumbersParseEveryFormTheTagsWrite()
		{
			var year = new IMDate();
			// A year-only date survives formatting and parsing, with Month left at 0.
			year.Populate(CommonHelpers.GetDateTimeStringForSave(new IMDate { Year = 1999 }));
			Assert.Equal((1999, 0), (year.Year, year.Month));

			var bad = new IMDate();
			bad.Populate("not a date");
			Assert.True(bad.IsEmpty);
			bad.Populate(null);
			Assert.True(bad.IsEmpty);

			var total = new IMTrackNumber();
			// "/7" gives current -1 and is written back unchanged. Text that does not parse yields
			// an empty string.
			total.Populate("/7");
			Assert.Equal((-1, 7), (total.Current, total.Total));
			Assert.Equal("/7", total.ContentAsString(null));
			total.Populate("x");
			Assert.Equal("", total.ContentAsString(null));
		}

		[Fact]
		public void GenreNameAndIndexMapBothWaysWithTheITunesNumber()
		{
			var genres = new Id3V1GenreObject();
			// Genre 17 is Rock, and ITunesGenre takes 18 for it, one above the ID3v1 index. 0xFF
			// is the not-found index and maps to an empty name.
			Assert.Equal("Rock", genres.Genre(17));
			Assert.Equal(17, genres.Index("rock"));
			Assert.Equal("Rock", genres.ITunesGenre(18));
			Assert.Equal(0xFF, genres.Index("no such genre"));
			Assert.Equal("", genres.Genre(0xFF));
		}

		[Fact]
		public void PictureTypeMapsToItsApeKeyAndBack()
		{
			Assert.Equal("Cover Art (Front)", TagHelpers.PictureTypeDisplayName(IMPictureTypes.FrontCover));
			// For every type from 0 to 20, the display name in upper case parses back to the same
			// type, so the lookup ignores case. Each name is also recognised as a picture key.
			for (byte type = 0; type <= 20; type++)
			{
				string key = TagHelpers.PictureTypeDisplayName((IMPictureTypes)type);
				Assert.Equal((IMPictureTypes)type, TagHelpers.GetPictureTypeFromString(key.ToUpperInvariant()));
				Assert.True(CommonHelpers.IsPicture(key));
			}
			Assert.Equal(IMPictureTypes.Other, TagHelpers.GetPictureTypeFromString("Cover Art (Unknown)"));
		}

		[Fact]
		public void FileNameGivesItsFileTypeWhateverAliasNamesIt()
		{
			// Several extensions map to each type, and extension case is ignored, as "a.M4P"
			// shows. "cache.id32" maps to the ID32 type that LoadFile reads as a bare ID3v2 tag.
			Assert.Equal(AudioFileTypes.M4A, CommonHelpers.ActiveFileTypeFromFilename("a.m4a"));
			Assert.Equal(AudioFileTypes.Mp4Aac, CommonHelpers.ActiveFileTypeFromFilename("a.M4P"));
			Assert.Equal(AudioFileTypes.Flac, CommonHelpers.ActiveFileTypeFromFilename("a.fla"));
			Assert.Equal(AudioFileTypes.WavPack, CommonHelpers.ActiveFileTypeFromFilename("a.wv"));
			Assert.Equal(AudioFileTypes.MpcMusepack, CommonHelpers.ActiveFileTypeFromFilename("a.mp+"));
			Assert.Equal(AudioFileTypes.AIF, CommonHelpers.ActiveFileTypeFromFilename("a.aifc"));
			Assert.Equal(AudioFileTypes.ID32, CommonHelpers.ActiveFileTypeFromFilename("cache.id32"));
			Assert.Equal(AudioFileTypes.UNKNOWN, CommonHelpers.ActiveFileTypeFromFilename("a.txt"));
			Assert.NotEqual(AudioFileTypes.MP4, AudioFileTypes.M4P);
		}
	}
}
