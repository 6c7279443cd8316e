/*
 * Gives the other test classes their shared way into the library: one settings object, a loader
 * that goes through the audio file factory, a copier that puts each data file under a fresh
 * temporary name so tests never change the originals or each other's files, and WriteAndReload.
 * WriteAndReload runs the example's Program.Write on a copy and returns a fresh load. Before
 * writing, it takes a sample from the middle of the audio, and afterwards it checks that those
 * bytes are still somewhere in the file. The static constructor resets the global Vorbis field
 * mapping before any test here loads a file.
 */
using System;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Types;
using ZalreLia.Example;
using ZalreLia.Factories;
using ZalreLia.Helpers;
using ZalreLia.Mocks;
using ZalreLia.TagFormats.ID3v2;
using Xunit;

namespace ZalreLia.Tests
{
	public class FacadeTests
	{
		/// <summary>
		/// Shared by every load that passes no settings of its own; tests that need other options
		/// build their own ExampleSettings instead of changing this one.
		/// </summary>
		public static readonly ExampleSettings Settings = new ExampleSettings();

		static FacadeTests()
		{
			// The path names no existing file, which the mapping tests show leaves the default
			// Vorbis field mapping in place.
			new VorbisFrameManager().Init("no such mapping file");
		}

		public static IMAudioFile Load(string filename)
		{
			// A new factory and a new CustomFieldMapper on each call, so no custom field mapping
			// carries over from one load to the next.
			return (IMAudioFile)new IMAudioFileFactory(Settings, new CustomFieldMapper(), null).Load(filename);
		}

		public static string Copy(string dataFile)
		{
			// The GUID keeps every copy distinct while the data file's extension is kept, which
			// ActiveFileTypeFromFilename maps to a file type; copies are not deleted afterwards.
			string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(dataFile));
			File.Copy(Path.Combine(AppContext.BaseDirectory, "data", dataFile), copy);
			return copy;
		}

		// Writes the fields as the example does, then checks that the middle of the audio is still there.
		public static IMAudioFile WriteAndReload(string dataFile, params string[] fields)
		{
			string filename = Copy(dataFile);
			var file = Load(filename);
			// Taken before writing, because the write may move the audio: with AudioStartPosition
			// 1000 and AudioDataSize 5000 this keeps the bytes at 3500 to 3531.
			byte[] audio = File.ReadAllBytes(filename).Skip((int)(file.AudioStartPosition + file.AudioDataSize / 2)).Take(32).ToArray();
			Program.Write(file, filename, fields);
			// Searched anywhere in the file, as hex text, because growing or shrinking tags shift
			// the audio to another offset.
			Assert.Contains(Convert.ToHexString(audio), Convert.ToHexString(File.ReadAllBytes(filename)));
			// Loaded again so the caller's assertions see what is on disk, not what the written
			// object holds in memory.
			return Load(filename);
		}

		[Fact]
		public void Mp3WithId3V23AndCoverIsRead()
		{
			var file = Load(Copy("id3v23-cover.mp3"));
			Assert.Equal(AudioFileTypes.MP3, file.ActiveFileType);
			Assert.Equal(("Song Title", "The Artist", 3, 12), (file.Id3V2Tag.Title, file.Id3V2Tag.Artist, file.Id3V2Tag.CurrentTrack, file.Id3V2Tag.TotalTracks));
			var picture = file.Id3V2Tag.Pictures.Single();
			Assert.Equal((IMPictureTypes.FrontCover, "image/jpeg", 225), (picture.PictureType, picture.MIMEType, picture.Data.Length));
		}

		[Fact]
		public void Mp3WithEveryTagIsReadAndItsId3V2Rewritten()
		{
			var file = WriteAndReload("alltags.mp3", "Title=New title");
			// Only ID3v2 is rewritten: the other three tags must still exist and keep their own
			// values, as the next lines check.
			Assert.True(file.Id3V1Tag.Exists && file.Lyrics3Tag.Exists && file.APEv2Tag.Exists);
			Assert.Equal(("New title", "All Artist"), (file.Id3V2Tag.Title, file.Id3V2Tag.Artist));
			Assert.Equal("All Title", file.Id3V1Tag.Title);
			Assert.Equal("Hello world", file.Lyrics3Tag.Lyrics);
			Assert.Equal("-3.20 dB", file.APEv2Tag.Frames.Single(f => f.Key == "REPLAYGAIN_TRACK_GAIN").Value);
		}

		[Fact]
		public void Mp3WriterTakesTheCacheFromStreams()
		{
			string filename = Copy("id3v24.mp3");
			var file = Load(filename);
			// The cache starts as a copy of every field of the file's ID3v2 tag, so only the title
			// differs; the two empty streams go in the other stream parameters.
			var cache = new Id3V2Tag(Settings, new CustomFieldMapper()) { TagModes = ImGeneralHelper.DefaultTagModes };
			CommonHelpers.SetTagFieldsFromGetter(file.Id3V2Tag, cache);
			cache.SetTitle("From a stream");
			var stream = new MemoryStream();
			cache.SaveToStream(stream);

			file.WriteId3TagsForMpegFileFromId3v2Cache(filename, stream, new MemoryStream(), new MemoryStream());

			var back = Load(filename);
			// Artist and year come through the copied fields, showing the cache replaces the whole
			// tag rather than adding one frame.
			Assert.Equal(("From a stream", "Four Artist", 2011), (back.Id3V2Tag.Title, back.Id3V2Tag.Artist, back.Id3V2Tag.RecordingDate.Year));
		}

		[Fact]
		public void WavPackGetsItsApeTagFromTheCache()
		{
			var file = WriteAndReload("tagged.wv", "Title=Neue Rückseite");
			Assert.Equal(("Neue Rückseite", "Pack Artist", 2, 5), (file.APEv2Tag.Title, file.APEv2Tag.Artist, file.APEv2Tag.CurrentTrack, file.APEv2Tag.TotalTracks));
		}

		[Fact]
		public void FlacGetsItsVorbisCommentFromTheCacheAndKeepsItsPicture()
		{
			// "5/9" is split into the current track 5 and the total of 9.
			var file = WriteAndReload("picture.flac", "Artist=New artist", "Track=5/9");
			Assert.Equal(("Flac Title", "New artist", 5, 9), (file.VorbisTag.Title, file.VorbisTag.Artist, file.VorbisTag.CurrentTrack, file.VorbisTag.TotalTracks));
			Assert.Equal(225, file.VorbisTag.Pictures.Single().Data.Length);
		}

		[Fact]
		public void WaveGetsItsInfoListFromTheCache()
		{
			var file = WriteAndReload("info.wav", "Title=New wave");
			Assert.Equal(("New wave", "Wave Artist", "Wave comment"), (file.WaveTag.Title, file.WaveTag.Artist, file.WaveTag.Comment));
		}

		[Fact]
		public void WmaGetsItsTagFromTheCache()
		{
			var file = WriteAndReload("tagged.wma", "Title=New wma");
			Assert.Equal(("New wma", "Wma Artist", "Wma Album"), (file.WmaTag.Title, file.WmaTag.Artist, file.WmaTag.Album));
		}

		[Theory]
		[InlineData("moov-faststart.m4a")]
		[InlineData("moov-last.m4a")]
		public void M4AGetsItsAtomsFromTheCacheWhereverItsMoovAtomIs(string dataFile)
		{
			var original = Load(Copy(dataFile)).M4ATag;
			Assert.Equal(("M4A Title", 3, 7, 2001), (original.Title, original.CurrentTrack, original.TotalTracks, original.RecordingDate.Year));
			// The longer title makes the atoms grow, which must work whether the moov atom sits
			// before or after the audio.
			var file = WriteAndReload(dataFile, "Title=A much longer title than the one before", "Track=4/8");
			Assert.Equal(("A much longer title than the one before", "M4A Artist", 4, 8), (file.M4ATag.Title, file.M4ATag.Artist, file.M4ATag.CurrentTrack, file.M4ATag.TotalTracks));
			Assert.Equal(225, file.M4ATag.Pictures.Single().Data.Length);
		}

		[Fact]
		public void OggGetsItsCommentFromTheCache()
		{
			Assert.Equal("Ogg Title", Load(Copy("tagged.ogg")).VorbisTag.Title);
			// 70000 characters exceed the 65025 bytes one Ogg page can carry, so the comment has
			// to span pages.
			var file = WriteAndReload("tagged.ogg", "Title=" + new string('x', 70000));
			Assert.Equal((70000, "Ogg Artist", "Ogg Album", 3), (file.VorbisTag.Title.Length, file.VorbisTag.Artist, file.VorbisTag.Album, file.VorbisTag.CurrentTrack));
		}

		[Theory]
		[InlineData("id3.aiff", "Aiff Artist")]
		[InlineData("plain.aiff", "")]
		public void AiffGetsItsId3ChunkFromTheCache(string dataFile, string artist)
		{
			var file = WriteAndReload(dataFile, "Title=New aiff");
			// plain.aiff has no artist, so it reads back as empty after the write.
			Assert.Equal(("New aiff", artist), (file.Id3V2Tag.Title, file.Id3V2Tag.Artist));
			// The sample rate is still read after the write, so the file's other chunks must come
			// through it intact.
			Assert.Equal(8000, file.AiffAudioFile.SampleRate);
		}
	}
}
