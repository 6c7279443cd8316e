/*
 * Numbers the known audio formats from UNKNOWN (0) to M4b (17); names after M4b are aliases, so
 * M4A and Mp4Aac both equal MP4 (9).
 */
namespace ZalreLia.Abstractions.Types
{
	public enum AudioFileTypes
	{
		UNKNOWN = 0,
		MP3 = 1,
		MPC = 2,
		WMA = 3,
		APE = 4,
		FLAC = 5,
		OGG = 6,
		ID32 = 7,
		L3 = 8,
		MP4 = 9,
		AAC = 10,
		WAV = 11,
		WV = 12,
		AIF = 13,

		MpPlus = 14,
		MonkeysAudio = 15,
		M4P = 16,
		M4b = 17,

		Mp3 = MP3,
		MpcMusepack = MPC,
		Wma = WMA,
		WMav = WMA,
		Ape = APE,
		Flac = FLAC,
		Ogg = OGG,
		M4A = MP4,
		Mp4Aac = MP4,
		Wav = WAV,
		WavPack = WV
	}
}
