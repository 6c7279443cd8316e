/*
 * Checks the example program and the helpers around it: TagFieldHelper's weighted getters,
 * extension filtering, PCNT byte order, carrying ReplayGain fields from an MP3's ID3v2 cache into
 * FLAC, the present-tag bit mask and the printed frame lists. The Vorbis mapping tests change
 * VorbisFrameMapper.FrameConverter, which is global. They sit in a collection with parallel runs
 * turned off, and each test restores the defaults in a finally block so later loads read fields as
 * usual.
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
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class OtherFeatureTests
	{
		/// <summary>
		/// Reports Windows whatever the real system is, so both platform branches of
		/// SupportedFileExtensions can run on any machine.
		/// </summary>
		private class WinPlatform : IPlatformProvider { public HostPlatforms GetHostPlatform => HostPlatforms.Win; }

		private static IMAudioFile Load(string filename, IIMTagSettings settings = null)
		{
			// Same as FacadeTests.Load, but lets a test pass settings such as ForceSaveGainTags;
			// null falls back to the shared ones.
			return (IMAudioFile)new IMAudioFileFactory(settings ?? FacadeTests.Settings, new CustomFieldMapper(), null).Load(filename);
		}

		private static string Printed(IMAudioFile file)
		{
			// Print writes into this writer, so the tests can search its text line by line.
			var output = new StringWriter();
			Program.Print(file, output);
			return output.ToString();
		}

		// TagFieldHelper: each switch must take the branch of the loaded file's type, whatever alias names it.
		[Theory]
		[InlineData("alltags.mp3", false, "All Title", null, 0, 0)]
		[InlineData("alltags.mp3", true, "Ape Title", null, 0, 0)]
		[InlineData("id3v23-cover.mp3", true, "Song Title", 3, 2004, 1)]
		[InlineData("picture.flac", false, "Flac Title", 4, 1999, 1)]
		[InlineData("tagged.ogg", false, "Ogg Title", 3, 2001, 0)]
		[InlineData("info.wav", false, "Wave Title", null, 0, 0)]
		[InlineData("tagged.wv", false, "Pack Title", 2, 0, 0)]
		[InlineData("tagged.wma", false, "Wma Title", null, 0, 0)]
		[InlineData("moov-faststart.m4a", false, "M4A Title", 3, 2001, 1)]
		[InlineData("id3.aiff", false, "Aiff Title", null, 0, 0)]
		public void WeightedGettersPickTheTagTheLoadedFileTypeKeepsFirst(string dataFile, bool apePriority, string title, int? track, int year, int pictures)
		{
			var f = Load(FacadeTests.Copy(dataFile));
			var type = f.ActiveFileType;
			var helper = new TagFieldHelper();
			// Nine values in the order the helper's parameters take them, with the Vorbis tag
			// given in both of the third and fourth slots.
			var tags = new ITagPropertyGetter[] { f.Id3V2Tag, f.APEv2Tag, f.VorbisTag, f.VorbisTag, f.WmaTag, f.M4ATag, f.WaveTag, f.Lyrics3Tag, f.Id3V1Tag };
			// Projects one property of each tag, so index i always lines up with tags[i].
			T[] Of<T>(Func<ITagPropertyGetter, T> get) => tags.Select(get).ToArray();

			var s = Of(t => t.Title);
			// With alltags.mp3 the APE priority flag alone switches the result from "All Title" to
			// "Ape Title".
			Assert.Equal(title, helper.WeigthenedStringExtended(type, apePriority, s[0], s[1], s[2], s[3], s[4], s[5], s[6], s[7], s[8]));
			var n = Of(t => t.CurrentTrack);
			if (track != null) // a file without one gives whatever the fallbacks give
			{
				Assert.Equal(track, helper.WeigthenedInt(type, apePriority, n[0], n[1], n[2], n[3], n[4], n[5], n[6], n[7], n[8]));
				// The two int variants must agree on every file that has a track number.
				Assert.Equal(track, helper.WeigthenedIntEx(type, apePriority, n[0], n[1], n[2], n[3], n[4], n[5], n[6], n[7], n[8]));
			}
			var d = Of(t => t.RecordingDate);
			Assert.Equal(year, helper.WeigthenedDate(type, apePriority, d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7], d[8]).Year);
			var p = Of(t => t.Pictures);
			// Only the first seven lists are passed, so Lyrics3 and ID3v1 are left out here.
			Assert.Equal(pictures, helper.WeigthenedPics(type, apePriority, p[0], p[1], p[2], p[3], p[4], p[5], p[6])?.Count);
		}

		// SupportedFileExtensions: the example refuses a .wma file unless it runs on Windows.
		[Fact]
		public void TheExampleTakesWmaFilesOnlyOnWindows()
		{
			// Main returns 0 when it reads the file and 1 when it refuses it, and the expected
			// value follows the real operating system.
			Assert.Equal(OperatingSystem.IsWindows() ? 0 : 1, Program.Main(new[] { "read", FacadeTests.Copy("tagged.wma") }));
		}

		// The example refuses an unknown field before it writes anything.
		[Fact]
		public void TheExampleRefusesAnUnknownFieldAndLeavesTheFile()
		{
			string filename = FacadeTests.Copy("alltags.mp3");
			byte[] before = File.ReadAllBytes(filename);
			// "Title=X" is valid and comes first, yet the file stays byte for byte the same, so
			// every field is checked before anything is written.
			Assert.Equal(1, Program.Main(new[] { "write", filename, "Title=X", "Bogus=1" }));
			Assert.Equal(before, File.ReadAllBytes(filename));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TheOpenDialogOffersExactlyTheValidExtensionsAndEachLoadsAsAKnownType(bool windows)
		{
			// With false, ExamplePlatformProvider follows the real system, as the next assertion's
			// "windows || IsWindows" expects.
			var supported = new SupportedFileExtensions(windows ? new WinPlatform() : new ExamplePlatformProvider());
			// Upper-case extension and a folder in the path: matching ignores case and
			// directories.
			Assert.Equal(windows || OperatingSystem.IsWindows(), supported.IsValidAudioFile(Path.Combine("Music", "a.WMA")));
			Assert.False(supported.IsValidAudioFile("cache.id32"));
			// The part after the first '|' holds the patterns, so "Audio|*.mp3;*.flac" gives
			// ".mp3" and ".flac"; both sides are sorted so order doesn't matter.
			var offered = supported.AudioFileFilterOpenDialog.Split('|')[1].Trim().Split(';').Select(pattern => pattern.TrimStart('*'));
			Assert.Equal(supported.AllAudioFilesFilterList.OrderBy(e => e), offered.OrderBy(e => e));
			Assert.All(offered, e => Assert.True(supported.IsValidAudioFile("a" + e.ToUpperInvariant())));
			Assert.All(offered, e => Assert.NotEqual(AudioFileTypes.UNKNOWN, CommonHelpers.ActiveFileTypeFromFilename("a" + e)));
		}

		// PCNT: a counter written by another tagger (big-endian, as ID3v2 says) reads and writes back the same.
		[Fact]
		public void PlayCounterIsReadAndWrittenBigEndian()
		{
			string filename = FacadeTests.Copy("gain-counter.mp3");
			var file = Load(filename);
			Assert.Equal(300u, file.Id3V2Tag.PlayCounter);

			file.Id3V2Tag.SetPlayCounter(301);
			var stream = new MemoryStream();
			file.Id3V2Tag.SaveToStream(stream);
			file.WriteId3TagsForMpegFileFromId3v2Cache(filename, stream, new MemoryStream(), new MemoryStream());
			// Checks the raw bytes, because a round trip alone would still pass if reading and
			// writing used the same wrong byte order.
			Assert.Contains("50434E540000000400000000012D", Convert.ToHexString(File.ReadAllBytes(filename)));
			Assert.Equal(301u, Load(filename).Id3V2Tag.PlayCounter);
		}

		// ReplayGain: converting an MP3 to FLAC with ForceSaveGainTags carries its TXXX gain into the Vorbis comment,
		// and a later write through the example keeps it.
		[Fact]
		public void ForcedGainTagsGoFromTheCachesTxxxFramesIntoTheFlacAndStay()
		{
			var settings = new ExampleSettings { ForceSaveGainTags = true };
			var mp3 = Load(FacadeTests.Copy("gain-counter.mp3"), settings);
			// The description and key are looked up in other letters than they were stored in and
			// are still found.
			Assert.Equal("-6.50 dB", ImGeneralHelper.GetTxxxContent("replaygain_track_gain", mp3));
			Assert.Equal("-3.20 dB", Load(FacadeTests.Copy("alltags.mp3")).APEv2Tag.GetNamedTag("ReplayGain_Track_Gain"));

			// The FLAC writer takes the cache as a file name, so the cache is saved to a temporary
			// .id32 file and deleted once used.
			string cacheName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".id32");
			using (var stream = new FileStream(cacheName, FileMode.Create))
			{
				mp3.SaveId3V2Cache(stream);
			}
			string flac = FacadeTests.Copy("picture.flac");
			var file = Load(flac, settings);
			file.WriteVorbisTagForFlacFileFromId3V2Cache(flac, cacheName, file.VorbisTag.VendorName);
			File.Delete(cacheName);

			var converted = Load(flac).VorbisTag;
			// Title and the track gain and peak come from the MP3, while the album gain, which the
			// MP3 lacks, reads as empty.
			Assert.Equal(("Counted", "-6.50 dB", "0.988000", ""), (converted.Title, converted.GetNamedTag("replaygain_track_gain"), converted.GetNamedTag("REPLAYGAIN_TRACK_PEAK"), converted.GetNamedTag("REPLAYGAIN_ALBUM_GAIN")));

			// This load uses the shared settings without ForceSaveGainTags, yet the gain must
			// survive the example's write.
			Program.Write(Load(flac), flac, new[] { "Title=Again" });
			var rewritten = Load(flac).VorbisTag;
			Assert.Equal(("Again", "-6.50 dB"), (rewritten.Title, rewritten.GetNamedTag("REPLAYGAIN_TRACK_GAIN")));
		}

		// PresentTagsAsByte: bit 1 ID3v1 (or the file type's own tag), 2 ID3v2, 4 Lyrics3, 8 APEv2.
		[Theory]
		[InlineData("alltags.mp3", 15)]
		[InlineData("picture.flac", 1)]
		[InlineData("tagged.wma", 1)]
		[InlineData("moov-faststart.m4a", 1)]
		public void PresentTagsAreCountedByTheLoadedFileType(string dataFile, byte present)
		{
			// 15 is 1+2+4+8, every bit set for alltags.mp3; the other files set only bit 1, their
			// own tag.
			Assert.Equal(present, Load(FacadeTests.Copy(dataFile)).PresentTagsAsByte());
		}

		// ITagDictionary.Frames of each tag, as the example prints them.
		[Theory]
		[InlineData("alltags.mp3", "  TIT2 = All Title", "  Title = All Title", "  Artist = Ape Artist", "  LYR = Hello world")]
		[InlineData("gain-counter.mp3", "  PCNT = Counter: 300", "  TXXX = Description: REPLAYGAIN_TRACK_GAIN, Content: -6.50 dB")]
		[InlineData("picture.flac", "  TITLE = Flac Title")]
		[InlineData("tagged.wma", "  WM/AlbumTitle = Wma Album")]
		[InlineData("info.wav", "  INAM = Wave Title")]
		public void TheExamplePrintsTheFramesOfEveryTag(string dataFile, params string[] lines)
		{
			// Each expected line must match a whole printed line, including the two-space indent.
			var printed = Printed(Load(FacadeTests.Copy(dataFile))).Split(Environment.NewLine);
			Assert.All(lines, line => Assert.Contains(line, printed));
		}

		[Fact]
		public void M4AFramesShowTheValuesOfNumberAtoms()
		{
			// Bpm is written first so a tmpo atom exists; trkn shows as current/total.
			var printed = Printed(FacadeTests.WriteAndReload("moov-faststart.m4a", "Bpm=120")).Split(Environment.NewLine);
			Assert.Contains("  trkn = 3/7", printed);
			Assert.Contains("  tmpo = 120", printed);
		}
	}

	/// <summary>
	/// Tests in this collection never run in parallel with any other test, so no load elsewhere
	/// sees the changed mapping.
	/// </summary>
	[CollectionDefinition(Name, DisableParallelization = true)]
	public class VorbisFieldMappingCollection
	{
		public const string Name = "Vorbis field mapping";
	}

	// VorbisFrameMapper.FrameConverter is global: these tests run alone and leave the defaults behind.
	[Collection(VorbisFieldMappingCollection.Name)]
	public class VorbisFieldMappingTests
	{
		private readonly VorbisFrameManager _manager = new VorbisFrameManager();
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own temporary mapping
		/// path.
		/// </summary>
		private readonly string _mapping = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

		[Fact]
		public void ASavedMappingChangesWhichFieldsTheVorbisGettersRead()
		{
			// Loaded before any mapping change; the same tag object answers differently
			// afterwards, so its getters consult the mapper on each call.
			var tag = FacadeTests.Load(FacadeTests.Copy("tagged.ogg")).VorbisTag;
			try
			{
				_manager.Init("no such mapping file");
				VorbisFrameMapper.FrameConverter.TitleList = new List<string> { "ALBUM" };
				_manager.Save(_mapping);
				// Save only wrote the ALBUM mapping to disk; after this reset the title reads as
				// usual again.
				_manager.Init("no such mapping file");
				Assert.Equal("Ogg Title", tag.Title);

				_manager.Init(_mapping);
				// Only the title list points at ALBUM now; artist and track keep their default
				// fields.
				Assert.Equal(("Ogg Album", "Ogg Artist", 3), (tag.Title, tag.Artist, tag.CurrentTrack));
			}
			finally
			{
				// Runs even when an assertion fails, so later tests find the defaults.
				_manager.Init("no such mapping file");
			}
		}

		[Theory]
		[InlineData(null)]
		[InlineData("")]
		[InlineData("{ \"TitleList\": [ \"ALB")]
		public void AMissingOrBrokenMappingFileGivesTheDefaults(string content)
		{
			var tag = FacadeTests.Load(FacadeTests.Copy("tagged.ogg")).VorbisTag;
			try
			{
				// Set to a non-default first, so the test proves Init replaces it; null writes no
				// file, "" an empty one and the last case cut-off JSON.
				VorbisFrameMapper.FrameConverter.TitleList = new List<string> { "ALBUM" };
				if (content != null)
				{
					File.WriteAllText(_mapping, content);
				}
				_manager.Init(_mapping);
				Assert.Equal(("Ogg Title", "Ogg Artist"), (tag.Title, tag.Artist));
			}
			finally
			{
				_manager.Init("no such mapping file");
			}
		}
	}
}
