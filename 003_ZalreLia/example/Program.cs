/*
 * Runs a two-mode command-line tool over the tagging library. After it checks the arguments, that
 * the file exists and that its extension is supported, it loads the Vorbis frame definitions and
 * builds a file factory. In write mode the file's main tag is copied into an ID3v2 cache, and each
 * Field=Value argument is applied to that cache through a setter found by reflection. WriteCache
 * then hands the cache to the writer for the file's type through temporary files. Both modes end
 * by loading the file afresh and printing every existing tag's frames and pictures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.Factories;
using ZalreLia.Helpers;
using ZalreLia.Interfaces;
using ZalreLia.Mocks;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.ID3v2;

namespace ZalreLia.Example
{
	// The library's caller: reads a file's tags, or writes fields into it through an ID3v2 cache.
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Both modes need a command and a file; exit code 1 marks a usage, file or field
			// error, and 0 marks success.
			if (args.Length < 2 || (args[0] != "read" && args[0] != "write"))
			{
				Console.WriteLine("usage: read FILE | write FILE Field=Value ...");
				return 1;
			}

			string filename = args[1];
			var supported = new SupportedFileExtensions(new ExamplePlatformProvider());
			if (!File.Exists(filename))
			{
				Console.WriteLine($"{filename}: no such file");
				return 1;
			}
			if (!supported.IsValidAudioFile(filename))
			{
				Console.WriteLine($"{filename}: not a supported audio file");
				return 1;
			}

			// The frame definitions load from a JSON file beside the executable, before any audio
			// file is parsed.
			new VorbisFrameManager().Init(Path.Combine(AppContext.BaseDirectory, "VorbisFrames.json"));
			var settings = new ExampleSettings();
			var factory = new IMAudioFileFactory(settings, new CustomFieldMapper(), null);
			if (args[0] == "write")
			{
				try
				{
					// An unknown field throws ArgumentException from SetField before WriteCache
					// runs, so the file is left unwritten.
					Write((IMAudioFile)factory.Load(filename), filename, args.Skip(2));
				}
				catch (ArgumentException e)
				{
					Console.WriteLine(e.Message);
					return 1;
				}
			}
			// A fresh load is used here, so after a write the printout shows what is now on disk.
			Print((IMAudioFile)factory.Load(filename), Console.Out);
			return 0;
		}

		public static IEnumerable<IBaseTag> Tags(IMAudioFile file)
		{
			// This order sets the order in which tags are listed and printed.
			return new IBaseTag[] { file.Id3V2Tag, file.Id3V1Tag, file.APEv2Tag, file.Lyrics3Tag, file.VorbisTag, file.WmaTag, file.M4ATag, file.WaveTag };
		}

		public static void Print(IMAudioFile file, TextWriter output)
		{
			output.WriteLine($"type: {file.ActiveFileType}");
			output.WriteLine($"tags: {string.Join(", ", Tags(file).Where(t => t.Exists).Select(t => t.Name))}");
			foreach (var tag in Tags(file).Where(t => t.Exists))
			{
				output.WriteLine($"[{tag.Name}]");
				foreach (var frame in ((ITagDictionary)tag).Frames)
				{
					output.WriteLine($"  {frame.Key} = {frame.Value}");
				}
				// A null picture list is treated as empty.
				foreach (var picture in ((ITagPropertyGetter)tag).Pictures ?? new List<IMPictureFrame>())
				{
					// In-memory picture bytes are counted directly; otherwise the length of the
					// file at LocalFile is used.
					long size = picture.Data != null ? picture.Data.Length : new FileInfo(picture.LocalFile).Length;
					output.WriteLine($"  picture: {picture.PictureType}, {picture.MIMEType}, {size} bytes");
				}
			}
		}

		// The tag whose fields a file type keeps first.
		public static ITagPropertyGetter MainTag(IMAudioFile file)
		{
			switch (file.ActiveFileType)
			{
				case AudioFileTypes.FLAC:
				case AudioFileTypes.OGG:
					return file.VorbisTag;
				case AudioFileTypes.WAV:
					return file.WaveTag;
				case AudioFileTypes.WMA:
					return file.WmaTag;
				case AudioFileTypes.MP4:
					return file.M4ATag;
				case AudioFileTypes.WV:
				case AudioFileTypes.APE:
				case AudioFileTypes.MPC:
					return file.APEv2Tag;
				default:
					// ID3v1 is chosen only when it exists and ID3v2 does not; with neither present
					// the ID3v2 tag is returned.
					return file.Id3V2Tag.Exists || !file.Id3V1Tag.Exists ? (ITagPropertyGetter)file.Id3V2Tag : file.Id3V1Tag;
			}
		}

		public static void SetField(ITagPropertySetter setter, string field, string value)
		{
			// A field maps to a setter by name: the assignment X=1 looks up a method named SetX on
			// ITagPropertySetter.
			var method = typeof(ITagPropertySetter).GetMethod("Set" + field);
			if (method == null)
			{
				throw new ArgumentException($"unknown field {field}");
			}
			object argument = value;
			// The text is converted to the setter's first parameter type: dates and track numbers
			// through Populate, enums by name or number, and other non-string types through
			// Convert.ChangeType.
			var type = method.GetParameters()[0].ParameterType;
			if (type == typeof(IMDate))
			{
				var date = new IMDate();
				date.Populate(value);
				argument = date;
			}
			else if (type == typeof(IMTrackNumber))
			{
				var number = new IMTrackNumber();
				number.Populate(value);
				argument = number;
			}
			else if (type != typeof(string))
			{
				argument = type.IsEnum && Enum.TryParse(type, value, out var parsed) ? parsed : Convert.ChangeType(value, type);
			}
			method.Invoke(setter, new[] { argument });
		}

		public static void Write(IMAudioFile file, string filename, IEnumerable<string> assignments)
		{
			// Assignments are applied after the main tag's fields have been copied in, so an
			// assigned field takes the command-line value.
			var cache = new Id3V2Tag(file.TagSettings, file.CustomFieldMapper) { TagModes = ImGeneralHelper.DefaultTagModes };
			CommonHelpers.SetTagFieldsFromGetter(MainTag(file), cache);
			foreach (var assignment in assignments)
			{
				// IndexOf finds the first '=': "Title=A=B" sets Title to "A=B". With no '=' the
				// split is -1, so the field is empty and the value is the whole text.
				int split = assignment.IndexOf('=');
				SetField(cache, assignment.Substring(0, Math.Max(split, 0)), assignment.Substring(split + 1));
			}
			WriteCache(file, filename, cache);
		}

		// Writes the file with the writer for its type, from an ID3v2 cache.
		public static void WriteCache(IMAudioFile file, string filename, Id3V2Tag cache)
		{
			// The caches share one GUID base name in the temp folder and differ only in extension:
			// .id32, .id31, .l3 and .ape2.
			string cacheName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".id32");
			string id3V1CacheName = Path.ChangeExtension(cacheName, ".id31");
			string lyrics3CacheName = Path.ChangeExtension(cacheName, ".l3");
			using (var stream = new FileStream(cacheName, FileMode.Create))
			{
				cache.SaveToStream(stream);
			}
			// The Lyrics3 cache is only saved when the file has that tag; the MPEG writer gets its
			// path either way.
			if (file.Lyrics3Tag.Exists)
			{
				using (var stream = new FileStream(lyrics3CacheName, FileMode.Create))
				{
					file.Lyrics3Tag.SaveToStream(stream);
				}
			}

			try
			{
				switch (file.ActiveFileType)
				{
					case AudioFileTypes.FLAC:
						// FLAC keeps the existing Vorbis vendor string, or uses the library's Ogg
						// vendor constant when there is no Vorbis tag.
						file.WriteVorbisTagForFlacFileFromId3V2Cache(filename, cacheName, file.VorbisTag.Exists ? file.VorbisTag.VendorName : VorbisConstants.VORBIS_OGG_VENDOR);
						break;
					case AudioFileTypes.OGG:
						file.WriteOggTagFromId3V2Cache(filename, cacheName);
						break;
					case AudioFileTypes.WAV:
						file.WriteWaveTagFromId3V2Cache(filename, cacheName);
						break;
					case AudioFileTypes.WMA:
						file.WriteWmaTagFromId3V2Cache(filename, cacheName);
						break;
					case AudioFileTypes.MP4:
						file.WriteM4ATagToFileFromID3v2Tag(filename, cacheName);
						break;
					case AudioFileTypes.AIF:
						file.WriteId3TagsForAiffFileFromId3v2Cache(filename, cacheName);
						break;
					case AudioFileTypes.WV:
					case AudioFileTypes.APE:
					case AudioFileTypes.MPC:
						// APE-tagged types get paths for an ID3v1 cache and an .ape2 file, neither
						// of which this method creates beforehand.
						file.WriteAPETagToFileFromID3v2Tag(filename, id3V1CacheName, cacheName, Path.ChangeExtension(cacheName, ".ape2"));
						break;
					default:
						file.WriteId3TagsForMpegFileFromId3v2Cache(filename, cacheName, id3V1CacheName, lyrics3CacheName);
						break;
				}
			}
			finally
			{
				// All four paths are removed even after a failed write; File.Delete does not throw
				// for a file that does not exist.
				foreach (var name in new[] { cacheName, id3V1CacheName, lyrics3CacheName, Path.ChangeExtension(cacheName, ".ape2") })
				{
					File.Delete(name);
				}
			}
		}
	}
}
