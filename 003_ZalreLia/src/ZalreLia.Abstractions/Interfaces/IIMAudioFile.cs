/*
 * Describes a loaded audio file: one property per tag format and per container parser (FLAC, WAVE,
 * AIFF), the detected file type, the position and size of the audio data, and a logger, tag
 * settings and custom field mapper. LoadFile reads a file, the two Save methods write ID3 caches
 * to a caller's stream, and the Clear methods act on the WAVE tag.
 */
using System.IO;
using ZalreLia.Abstractions.Types;
using ZalreLia.AudioFormats.Aiff;
using ZalreLia.AudioFormats.Flac;
using ZalreLia.AudioFormats.Wave;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.APEv2;
using ZalreLia.TagFormats.ID3v2;
using ZalreLia.TagFormats.Lyrics3;
using ZalreLia.TagFormats.M4A;
using ZalreLia.TagFormats.Vorbis;
using ZalreLia.TagFormats.Wave;
using ZalreLia.TagFormats.Wma;

namespace ZalreLia.Abstractions.Interfaces
{
	public interface IIMAudioFile
	{
		Id3V2Tag Id3V2Tag { get; }
		Id3V1Tag Id3V1Tag { get; }
		APEv2Tag APEv2Tag { get; }
		Lyrics3Tag Lyrics3Tag { get; }
		VorbisTag VorbisTag { get; }
		OggTag OggTag { get; }
		WmaTagNet WmaTag { get; }
		M4ATag M4ATag { get; }
		WaveTag WaveTag { get; }
		FlacAudioFile FlacAudioFile { get; }
		WaveAudioFile WaveAudioFile { get; }
		/// <summary>
		/// AiffAudioFile records where the first ID3 chunk's data starts and how long it is.
		/// </summary>
		AiffAudioFile AiffAudioFile { get; }
		AudioFileTypes ActiveFileType { get; }
		long AudioStartPosition { get; }
		long AudioEndPosition { get; }
		long AudioDataSize { get; }
		ITagLogger Log { get; }
		IIMTagSettings TagSettings { get; }
		ICustomFieldMapper CustomFieldMapper { get; }

		PresentTags GetTags();
		void LoadFile(string filename, bool forceReload);
		void SaveId3V2Cache(Stream stream);
		void SaveId3V1Cache(Stream stream);
		void ClearWaveTag();
		void ClearWaveIntegerTags();
	}
}
