/*
 * Contract for an audio file's stream properties, such as channels, bitrate, duration, sample rate
 * and size. It also reports validity, loads from a stream at an offset, and recalculates bitrate
 * from given ID3v2, APE and ID3v1 tag sizes.
 */
using System.IO;

namespace ZalreLia.Abstractions.Interfaces
{
	public interface IAudioFile
	{
		string Version { get; }
		bool IsVbr { get; }
		byte Channels { get; }
		bool Exists { get; set; }
		int BitsPerSample { get; }
		long FileSize { get; }
		int Bitrate { get; }
		long Duration { get; }
		int SampleRate { get; }
		string ProfileName { get; }
		long Filetime { get; }
		string Filetype { get; }
		string Filename { get; }
		bool IsValid { get; }

		void LoadFromStream(Stream stream, string filename, int offset = 0);
		void RecalculateBitrate(int id3V2Size, int apeSize, int id3V1Size);
	}
}
