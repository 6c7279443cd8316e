/*
 * Loads an audio file's tags and the bounds of its audio data, choosing a reader path from the
 * file type derived from the filename. Each load rebuilds all tag and container objects. For FLAC,
 * WAV, AIFF and MP4, the container structure is read first, because it reports where the tags sit.
 * The load sets AudioStartPosition and AudioEndPosition so that AudioDataSize leaves out leading
 * and trailing tags. Results are read afterwards from the tag properties, which hold one file's
 * state at a time.
 */
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;
using ZalreLia.AudioFormats.Aiff;
using ZalreLia.AudioFormats.Flac;
using ZalreLia.AudioFormats.M4A;
using ZalreLia.AudioFormats.Wave;
using ZalreLia.AudioFormats.WavPack;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.APEv2;
using ZalreLia.TagFormats.ID3v2;
using ZalreLia.TagFormats.Lyrics3;
using ZalreLia.TagFormats.M4A;
using ZalreLia.TagFormats.Vorbis;
using ZalreLia.TagFormats.Wave;
using ZalreLia.TagFormats.Wma;

namespace ZalreLia
{
	public class IMAudioFile : IIMAudioFile
	{
		/// <summary>
		/// Kept so that each Id3V2Tag built by CreateObjects gets the same modes and decoding
		/// choice.
		/// </summary>
		private readonly Id3V2TagModes _tagModes;
		private readonly bool _fastDecoding;

		public IMAudioFile(Id3V2TagModes tagModes, IIMTagSettings tagSettings, ICustomFieldMapper customFieldMapper, bool fastDecoding = false, ITagLogger logger = null)
		{
			_tagModes = tagModes;
			_fastDecoding = fastDecoding;
			TagSettings = tagSettings;
			CustomFieldMapper = customFieldMapper;
			// A null logger is replaced with one that discards messages, so Log is never null.
			Log = logger ?? new SilentLogger();
			// The objects exist right after construction, so the tag properties can be read before
			// any LoadFile.
			CreateObjects();
		}

		public IIMTagSettings TagSettings { get; }
		public ICustomFieldMapper CustomFieldMapper { get; }
		public ITagLogger Log { get; }

		public AudioFileTypes ActiveFileType { get; private set; }
		public long AudioStartPosition { get; private set; }
		public long AudioEndPosition { get; private set; }
		public long AudioDataSize => AudioEndPosition - AudioStartPosition;

		public Id3V2Tag Id3V2Tag { get; private set; }
		public Id3V1Tag Id3V1Tag { get; private set; }
		public APEv2Tag APEv2Tag { get; private set; }
		public Lyrics3Tag Lyrics3Tag { get; private set; }
		public VorbisTag VorbisTag { get; private set; }
		public OggTag OggTag { get; private set; }
		public WmaTagNet WmaTag { get; private set; }
		public M4ATag M4ATag { get; private set; }
		public WaveTag WaveTag { get; private set; }

		public FlacAudioFile FlacAudioFile { get; private set; }
		public WaveAudioFile WaveAudioFile { get; private set; }
		public WavPackAudioFile WavPackAudioFile { get; private set; }
		public AiffAudioFile AiffAudioFile { get; private set; }

		private void CreateObjects()
		{
			Id3V2Tag = new Id3V2Tag(TagSettings, CustomFieldMapper) { TagModes = _tagModes, FastDecoding = _fastDecoding };
			Id3V1Tag = new Id3V1Tag();
			APEv2Tag = new APEv2Tag();
			APEv2Tag.BindInterfaces(TagSettings, CustomFieldMapper);
			Lyrics3Tag = new Lyrics3Tag();
			VorbisTag = new VorbisTag(TagSettings, CustomFieldMapper);
			OggTag = new OggTag(TagSettings, CustomFieldMapper);
			WmaTag = new WmaTagNet(TagSettings, CustomFieldMapper);
			M4ATag = new M4ATag(TagSettings, CustomFieldMapper);
			WaveTag = new WaveTag(TagSettings, CustomFieldMapper);
			FlacAudioFile = new FlacAudioFile(TagSettings, CustomFieldMapper);
			WaveAudioFile = new WaveAudioFile();
			WavPackAudioFile = new WavPackAudioFile();
			AiffAudioFile = new AiffAudioFile(TagSettings);
		}

		public void LoadFile(string filename, bool forceReload)
		{
			// Fresh objects drop everything from a previous load. The type comes from the filename
			// only, not from the content.
			CreateObjects();
			ActiveFileType = CommonHelpers.ActiveFileTypeFromFilename(filename);

			using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// By default the whole file counts as audio. The cases below narrow this, and a
				// type with no case keeps the full range and loads no tags.
				AudioStartPosition = 0;
				AudioEndPosition = fs.Length;

				switch (ActiveFileType)
				{
					case AudioFileTypes.MP3:
					case AudioFileTypes.APE:
					case AudioFileTypes.MPC:
						LoadId3AndApeTags(fs, filename);
						break;
					case AudioFileTypes.ID32:
						Id3V2Tag.LoadFromStream(fs, filename);
						AudioStartPosition = Id3V2Tag.Exists ? Id3V2Tag.Size : 0;
						break;
					case AudioFileTypes.L3:
						// A Lyrics3-only file is read right at the end, since there is no ID3v1
						// tag to step over.
						Lyrics3Tag.LoadFromStream(fs, filename, SeekOrigin.End, 0);
						break;
					case AudioFileTypes.FLAC:
						Id3V2Tag.LoadFromStream(fs, filename);
						// The FLAC structure is parsed from just after any leading ID3v2 tag,
						// whose size is passed as the start offset.
						FlacAudioFile.LoadFromStream(fs, filename, Id3V2Tag.Exists ? (int)Id3V2Tag.Size : 0);
						VorbisTag.IsFlac = true;
						// An offset of 0 means no Vorbis comment block was found.
						if (FlacAudioFile.VorbisCommentsOffset > 0)
						{
							VorbisTag.LoadFromStream(fs, filename, SeekOrigin.Begin, (int)FlacAudioFile.VorbisCommentsOffset);
						}
						VorbisTag.LoadVorbisPictures(fs, FlacAudioFile.PictureOffsets);
						Id3V1Tag.LoadFromStream(fs, filename);
						AudioStartPosition = FlacAudioFile.RawDataStart;
						// Subtracting the ID3v1 size keeps a trailing ID3v1 tag out of the audio
						// range.
						AudioEndPosition = fs.Length - Id3V1Tag.Size;
						break;
					case AudioFileTypes.OGG:
						OggTag.LoadFromStream(fs, filename);
						VorbisTag.IsFlac = false;
						if (OggTag.CommentPacket != null)
						{
							// The packet is parsed from memory, skipping its identifier bytes. OGG
							// keeps the default whole-file audio range.
							VorbisTag.LoadFromStream(new MemoryStream(OggTag.CommentPacket), filename, SeekOrigin.Begin, VorbisConstants.VORBIS_TAG_ID.Length);
						}
						break;
					case AudioFileTypes.MP4:
						LoadM4ATag(fs, filename);
						break;
					case AudioFileTypes.AAC:
						// AAC may be raw or inside an MP4 container. The ftyp check picks the M4A
						// path, and otherwise the file is read like MP3.
						if (IsMp4Container(fs))
						{
							LoadM4ATag(fs, filename);
						}
						else
						{
							LoadId3AndApeTags(fs, filename);
						}
						break;
					case AudioFileTypes.WMA:
						WmaTag.LoadFromStream(fs, filename);
						break;
					case AudioFileTypes.WAV:
						WaveAudioFile.LoadFromStream(fs, filename);
						// The tag is given a size four bytes less than the LIST chunk size.
						WaveTag.LISTSize = WaveAudioFile.ListSize - 4;
						if (WaveAudioFile.ListPosition > 0)
						{
							WaveTag.LoadFromStream(fs, filename, SeekOrigin.Begin, (int)WaveAudioFile.ListPosition);
						}
						break;
					case AudioFileTypes.WV:
						WavPackAudioFile.LoadFromStream(fs, filename);
						LoadId3AndApeTags(fs, filename);
						// This call needs the tag sizes, so it must come after LoadId3AndApeTags.
						WavPackAudioFile.RecalculateBitrate((int)Id3V2Tag.Size, (int)APEv2Tag.Size, (int)Id3V1Tag.Size);
						break;
					case AudioFileTypes.AIF:
						AiffAudioFile.LoadFromStream(fs, filename);
						// An offset of 0 means the AIFF file has no ID3 chunk.
						if (AiffAudioFile.Id3ChunkDataOffset > 0)
						{
							Id3V2Tag.LoadFromStream(fs, filename, SeekOrigin.Begin, (int)AiffAudioFile.Id3ChunkDataOffset);
						}
						break;
				}
			}
		}

		// A leading ID3v2, then ID3v1, Lyrics3 and APEv2 from the end
		private void LoadId3AndApeTags(Stream fs, string filename)
		{
			// The order matters. The ID3v1 size locates Lyrics3, and both sizes together locate
			// APEv2. For example, a 128-byte ID3v1 tag with no Lyrics3 means the APEv2 tag is read
			// ending 128 bytes before the end.
			Id3V2Tag.LoadFromStream(fs, filename);
			Id3V1Tag.LoadFromStream(fs, filename);
			Lyrics3Tag.LoadFromStream(fs, filename, SeekOrigin.End, -(int)Id3V1Tag.Size);
			APEv2Tag.LoadFromStream(fs, filename, SeekOrigin.End, -(int)(Id3V1Tag.Size + Lyrics3Tag.Size));

			AudioStartPosition = Id3V2Tag.Exists ? Id3V2Tag.Size : 0;
			// APEv2 sits before Lyrics3, which sits before ID3v1, so the first tag that exists
			// marks the end of the audio. If none exists, the end stays at the file length.
			if (APEv2Tag.Exists)
			{
				AudioEndPosition = APEv2Tag.OffsetInStream;
			}
			else if (Lyrics3Tag.Exists)
			{
				AudioEndPosition = Lyrics3Tag.OffsetInStream;
			}
			else if (Id3V1Tag.Exists)
			{
				AudioEndPosition = Id3V1Tag.OffsetInStream;
			}
		}

		private void LoadM4ATag(Stream fs, string filename)
		{
			var m4AAudioFile = new M4AAudioFile();
			m4AAudioFile.LoadFromStream(fs, filename);
			if (m4AAudioFile.MetaAtom != null)
			{
				// The +8 skips the meta atom's 4-byte size and 4-byte name, the same header layout
				// WriteAtomHeader produces.
				M4ATag.LoadFromStream(fs, filename, SeekOrigin.Begin, (int)m4AAudioFile.MetaAtom.Offset + 8);
			}
		}

		private static bool IsMp4Container(Stream fs)
		{
			// Reads a 4-byte size then a 4-byte type, and an MP4 container starts with type
			// "ftyp". The position is reset so later readers start at 0. A file shorter than 8
			// bytes is not treated as a container.
			var buffer = new byte[8];
			fs.Position = 0;
			int read = fs.Read(buffer, 0, buffer.Length);
			fs.Position = 0;
			return read == 8 && Encoding.ASCII.GetString(buffer, 4, 4) == "ftyp";
		}

		public PresentTags GetTags()
		{
			// Only APEv2, wave and Vorbis presence are reported.
			return new PresentTags(APEv2Tag.Exists, WaveTag.Exists, VorbisTag.Exists);
		}

		public void SaveId3V2Cache(Stream stream)
		{
			Id3V2Tag.SaveToStream(stream);
		}

		public void SaveId3V1Cache(Stream stream)
		{
			Id3V1Tag.SaveToStream(stream);
		}

		public void ClearWaveTag()
		{
			// Also empties the ID3v2 tag held by this object.
			WaveTag.Clear();
			Id3V2Tag.Clear();
		}

		public void ClearWaveIntegerTags()
		{
			WaveTag.ClearWaveIntegerTags();
		}

		/// <summary>
		/// Default logger whose methods do nothing.
		/// </summary>
		private class SilentLogger : ITagLogger
		{
			public void SetClassName(string className)
			{
			}

			public void Debug(string message)
			{
			}
		}
	}
}
