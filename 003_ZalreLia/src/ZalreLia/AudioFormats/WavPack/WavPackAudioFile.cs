/*
 * Reads the audio properties of a WavPack file that wraps a RIFF/WAVE header. LoadFromStream jumps
 * 0x22 bytes past the given offset, checks for "RIFF" and then "WAVE", and walks the chunks with
 * WavPackChunk. A "fmt " chunk fills the sample rate and bitrate through WaveFmtHeader. The "data"
 * chunk is probed for a WavPackHeader, whose flags and sample count set validity, channels,
 * duration and bitrate. The results stay in private fields behind the properties, and
 * RecalculateBitrate reworks bitrate from those fields, so it has an effect only after a load that
 * set a positive duration.
 */
using System;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.AudioFormats.Wave;

namespace ZalreLia.AudioFormats.WavPack
{
	public class WavPackAudioFile : IAudioFile
	{
		private bool valid;
		private int sampleRate;
		/// <summary>
		/// Whole seconds: LoadFromStream sets it by integer division, either sample count over
		/// sample rate or data bytes over average bytes per second.
		/// </summary>
		private int duration;
		private int bitrate;
		private byte channels;
		private int fileSize;
		private string filename;
		private string version;
		private int bitsPerSample;
		private long fileTime;

		public string Version
		{
			get { return version; }
		}

		public bool IsVbr
		{
			get { return true; }
		}

		public byte Channels
		{
			get { return channels; }
		}

		public bool Exists
		{
			get { return valid; }
			set { valid = value; }
		}

		public int BitsPerSample => bitsPerSample;

        public long FileSize
		{
			get { return fileSize; }
		}

		public int Bitrate
		{
			get { return bitrate; }
		}

		public long Duration
		{
			get { return duration; }
		}

		public int SampleRate => sampleRate;

        public string ProfileName
		{
			get { return "WavPack"; }
		}

		public long Filetime 
		{ 
			get { return fileTime; }
		}

		public string Filetype
		{
			get { return "WavPack"; }
		}

		public string Filename
		{
			get { return filename; }
		}

		public bool IsValid
		{
			get { return valid; }
		}

		public void RecalculateBitrate(int id3V2Size, int apeSize, int id3V1Size)
		{
			var actualMusicBytes = fileSize - (id3V2Size + apeSize + id3V1Size);

			// A zero duration leaves the earlier bitrate in place and avoids dividing by zero.
			if (duration > 0)
			{
				// For example, 1,000,000 music bytes with a duration of 10 give 8,000,000 / 0.01 =
				// 800,000,000, which the division below turns into 800.
				bitrate = (int)Math.Round(actualMusicBytes * 8.0 / (duration / 1000.0));
				bitrate /= 1000000;
			}
		}

		public void LoadFromStream(Stream stream, string filename, int offset = 0)
		{
			fileTime = File.GetLastWriteTime(filename).ToFileTime();
			bitsPerSample = 16;
			this.filename = filename;
			// Stays false unless a "wvpk" signature is found in the data chunk; every return
			// before that point leaves the file invalid.
			valid = false;

			fileSize = (int)stream.Length;

			var waveFmt = new WaveFmtHeader();

			// The reader leaves the stream open, so the caller keeps ownership of it.
			using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true))
			{
				stream.Position = offset + 0x22;

				//  RIFF chunk header
				var riffChunk = new WavPackChunk();
				riffChunk.LoadFromStream(reader);

				if (riffChunk.Id == "RIFF")
				{
					byte[] wave = new byte[4];
					reader.Read(wave, 0, wave.Length);
					string waveStr = Encoding.ASCII.GetString(wave);

					if (waveStr == "WAVE")
					{
						while (stream.Position < stream.Length)
						{
							riffChunk.LoadFromStream(reader);

							// A zero-size chunk ends the load; otherwise the skip at the bottom
							// would land on the same position again.
							if (riffChunk.Size == 0)
							{
								return;
							}

							// Position just after the chunk header; non-data chunks are skipped to
							// here plus their declared size, however much the fmt parser read.
							var seek = stream.Position;

							if (riffChunk.Id == "fmt ")
							{
								waveFmt.LoadFromStream(reader);
								sampleRate = waveFmt.SampleRate;
								bitrate = (int)waveFmt.Bitrate;
							}
							else if (riffChunk.Id == "data")
							{
								var wvPackHeader = new WavPackHeader();
								wvPackHeader.LoadFromStream(reader);

								var foundSignature = (wvPackHeader.Id == "wvpk");

								if (!foundSignature)
								{
									seek = stream.Position;
									// try with seeked position
									stream.Position = offset;
									wvPackHeader.LoadFromStream(reader);

									foundSignature = (wvPackHeader.Id == "wvpk");

									stream.Position = seek;
								}

								if (foundSignature)
								{
									valid = true;

									version = $"WavePack (v.{wvPackHeader.Version})";

									// Bit 0 of Flags set gives 1 channel; clear gives 2.
									channels = (byte)(2 - (wvPackHeader.Flags & 1));

									// Padding to 33 binary digits makes index 29 always bit 3, so
									// this is true when bit 3 of Flags is clear, and a true value
									// skips the bitrate step.
									var mono = (Convert.ToString(wvPackHeader.Flags, 2).PadLeft(33, '0')[29] == '0');

									// we don't know the sample rate
									if (sampleRate <= 0)
									{
										return;
									}

									// the stream contains no header dependent data (unable to determine bitrate)
									duration = (int)wvPackHeader.TotalSamples / sampleRate;

									if (duration <= 0 || mono)
									{
										return;
									}

									// calculate bitrate
									bitrate = (int)(8.0 * (fileSize - wvPackHeader.Size) / (duration / 1000.0));

									return;
								}
								else
								{
									int dataSize;

									// Caps the size to the bytes left in the stream, so a declared
									// size running past the end still yields an estimate.
									if (riffChunk.Size > (stream.Length - stream.Position))
									{
										dataSize = (int)(stream.Length - stream.Position);
									}
									else
									{
										dataSize = (int)riffChunk.Size;
									}

									// try to calculate approximate data

									if (dataSize <= 0 || waveFmt.AverageBytesPerSecond <= 0)
									{
										break;
									}

									// Gives an approximate duration, but the file stays invalid.
									duration = dataSize / waveFmt.AverageBytesPerSecond;

									return;
								}
							}

							stream.Seek(seek + riffChunk.Size, SeekOrigin.Begin);
						}
					}
				}
			}
		}
	}
}
