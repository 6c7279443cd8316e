/*
 * Reads a FLAC stream's STREAMINFO and metadata block chain into audio properties and block
 * positions, then rewrites the metadata around a new Vorbis comment. LoadFromStream must run
 * first, because it fills the block lists, offsets and size totals that SaveTag, RemovePictures
 * and FindRawDataStartPosition read. Any later save or removal must therefore target the same file
 * bytes that were loaded. SaveTag overwrites the metadata in place when the new blocks fit in the
 * old tag blocks plus one padding block. Otherwise it builds a temporary file of header, Vorbis
 * comment, pictures, padding, copied blocks and audio, and swaps it in for the original. Every
 * block header is four bytes: a type in the low seven bits, a last-block flag in the top bit, and
 * a 24-bit big-endian length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.ID3v2;

namespace ZalreLia.AudioFormats.Flac
{
	public class FlacAudioFile : Abstractions.Interfaces.IAudioFile
	{
		/// <summary>
		/// Records one metadata block seen by LoadFromStream: FrameType is the block type without
		/// the last-block flag, Offset is the stream position of the payload just after its 4-byte
		/// header, and Size is the 24-bit payload length.
		/// </summary>
		public class FrameHelper
		{
			public int FrameType { get; set; }
			public int Offset { get; set; }
			public int Size { get; set; }
		}

		/// <summary>
		/// Holds a copy of an APPLICATION or SEEKTABLE payload read at load time, with Offset as
		/// the payload's stream position; the in-place save writes Data back under a freshly built
		/// header.
		/// </summary>
		public class AppDataFrame
		{
			public byte[] Data { get; set; }
			public int Offset { get; set; }
		}

		#region Properties

		/// <summary>
		/// Counts blocks that reach the default branch of the load switch, which covers type 0 and
		/// any type above 6.
		/// </summary>
		private int _numberOfUnknownBlocks;
		private bool _hasUnknownBlocks;
		/// <summary>
		/// Stream position just after the last metadata block, where audio frames begin; it stays 0
		/// when no fLaC marker is found.
		/// </summary>
		private long _rawDataStart;

		private int ApplicationDataOffset { get; set; }
		/// <summary>
		/// Counts only types above 6, so unlike NumberOfUnknownBlocks it leaves out a type 0 block
		/// found in the chain.
		/// </summary>
		public int NumberOfUnknownFrames
		{
			get
			{
				return _frameTypeList.Count(x => x.FrameType > 6);
			}
		}

		/// <summary>
		/// Returns the record of the first VORBIS_COMMENT block (type 4), or null when the last
		/// load saw none.
		/// </summary>
		public FrameHelper HeaderFrame
		{
			get { return (_frameTypeList.FirstOrDefault(x => x.FrameType == 4)); }
		}

		public bool HasPadding
		{
			get { return (_paddingOffsets.Count > 0); }
		}

		public bool HasPictures
		{
			get { return (_pictureOffsets.Count > 0); }
		}

		/// <summary>
		/// Returns the offset for the start of the raw data in the file
		/// </summary>
		public long RawDataStart
		{
			get { return _rawDataStart; }
		}

		/// <summary>
		/// Returns true if the flac file has unknown metadata blocks
		/// </summary>
		public bool HasUnknownBlocks
		{
			get { return _hasUnknownBlocks; }
		}

		/// <summary>
		/// Returns the number of unknown metadata blocks
		/// </summary>
		public int NumberOfUnknownBlocks
		{
			get { return _numberOfUnknownBlocks; }
		}

		private readonly List<long> _pictureOffsets = new List<long>();
		private readonly List<long> _paddingOffsets = new List<long>();
		private readonly List<FrameHelper> _frameTypeList = new List<FrameHelper>();
		private readonly List<AppDataFrame> _appdataFrames = new List<AppDataFrame>();
		private readonly List<AppDataFrame> _seektableFrames = new List<AppDataFrame>();

		public List<long> PictureOffsets
		{
			get { return this._pictureOffsets; }
		}

		public string Version
		{
			get
			{
				return "FLAC";
			}
		}

		public bool IsVbr
		{
			get { return true; }
		}

		public byte Channels
		{
			get { return this._channels; }
		}

		/// <summary>
		/// The setter lets callers override the flag that LoadFromStream computes; IsValid reads
		/// the same field.
		/// </summary>
		public bool Exists
		{
			get { return this._exists; }
			set
			{
				_exists = value;
			}
		}

		public int BitsPerSample
		{
			get { return this._bitsPerSample; }
		}

		public long FileSize
		{
			get { return this._fileSize; }
		}

		public int Bitrate
		{
			get { return this._bitrate; }
		}

		public long Duration
		{
			get { return this._duration; }
		}

		public int SampleRate
		{
			get { return this._sampleRate; }
		}

		public string ProfileName
		{
			get { return "FLAC"; }
		}

		public long Filetime
		{
			get { return this._fileTime; }
		}

		public string Filetype
		{
			get { return "FLAC"; }
		}

		public string Filename
		{
			get { return this._filename; }
		}

		public bool IsValid
		{
			get { return this._exists; }
		}

		/// <summary>
		/// Payload position of the first VORBIS_COMMENT block, or -1 when the last load found none.
		/// </summary>
		public long VorbisCommentsOffset
		{
			get { return this._vorbisCommentsOffset; }
		}

		private bool _exists;
		private byte _channels;
		private int _sampleRate;
		private int _bitsPerSample;
		private long _samples;
		private long _duration;
		private int _bitrate;
		private long _fileSize;
		private string _filename;
		private long _fileTime;
		private Abstractions.Interfaces.IIMTagSettings _iimTagSettings;
		private string _internalVendor { get; set; }
		/// <summary>
		/// _paddingSize sums PADDING payload lengths without headers, while _originalTagSize sums
		/// payload plus 4-byte header for picture, Vorbis, seektable, application and cue sheet
		/// blocks; SaveTag compares a new tag size against their sum.
		/// </summary>
		private long _paddingSize;
		private long _originalTagSize;
		private long _vorbisCommentsOffset;
		/// <summary>
		/// Both totals include each block's 4-byte header, so they can be added straight into a new
		/// tag size.
		/// </summary>
		private int _seekTableSize;
		private int _appDataSize;

		/// <summary>
		/// _cueSheetSize is the payload length only; any nonzero value sends SaveTag down the full
		/// rewrite path.
		/// </summary>
		private int _cueSheetOffset;
		private int _cueSheetSize;

		/// <summary>
		/// Payload size of the padding block written on the full rewrite path; with its header the
		/// block takes 4100 bytes.
		/// </summary>
		private const int PaddingSize = 4096;
		#endregion

		/// <summary>
		/// Combines up to four bytes into a uint; a count above 4 is capped at 4, and a count of 0
		/// gives 0. With mostSignificantByteFirst, the bytes 0x0A, 0xC4, 0x42, 0xF0 yield
		/// 0x0AC442F0; otherwise the first byte is the lowest.
		/// </summary>
		private uint ToUInt(byte[] data, bool mostSignificantByteFirst, int count = 4)
		{
			uint result = 0;
			var endOfCount = count > 4 ? 3 : count - 1;
			for (int index = 0; index <= endOfCount; index++)
			{
				int shft = mostSignificantByteFirst ? (endOfCount - index) : index;
				result |= (((uint) data[index]) << (shft*8));
			}
			return result;
		}

		/// <summary>
		/// Only the tag settings are kept; they are passed to the Id3V2Tag that the save methods
		/// use to find where the FLAC stream starts.
		/// </summary>
		public FlacAudioFile(Abstractions.Interfaces.IIMTagSettings iimTagSettings, Abstractions.Interfaces.ICustomFieldMapper customFieldMapper)
		{
			this._iimTagSettings = iimTagSettings;
		}

		/// <summary>
		/// Adds up the Offset values (payload positions, not sizes) of the leading blocks of types
		/// 1 to 6 in load order, and returns the sum as soon as a block of any other type appears.
		/// </summary>
		public int LastKnownFrameOffset()
		{
			int size = 0;
			foreach (var actualFrame in _frameTypeList)
			{
				switch (actualFrame.FrameType)
				{
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
						size = size + actualFrame.Offset;
						break;
					default:
						return size;
				}
			}
			return size;
		}
		public bool HasApplicationData
		{
			get
			{
				return this._frameTypeList.Any(x => x.FrameType == 2);
			}
		}

		/// <summary>
		/// offset is where the FLAC stream starts, for example after a leading ID3v2 tag; filename
		/// supplies only the stored name and the last-write time, while all parsing reads the
		/// stream.
		/// </summary>
		public void LoadFromStream(Stream stream, string filename, int offset = 0)
		{
			// All per-file state is reset so that a second load on the same instance does not mix
			// blocks from two files.
			this._frameTypeList.Clear();
			this._pictureOffsets.Clear();
			this._appdataFrames.Clear();
			this._seektableFrames.Clear();
			this._filename = filename;
			this._fileTime = File.GetLastWriteTime(filename).ToFileTime();
			this._fileSize = stream.Length;

			FlacHeader flacHeader = new FlacHeader();

			byte[] blockType = new byte[4];
			int blockLength;

			_appDataSize = 0;
			_seekTableSize = 0;
			_numberOfUnknownBlocks = 0;
			_hasUnknownBlocks = false;
			_rawDataStart = 0;

			_vorbisCommentsOffset = -1;
			_paddingOffsets.Clear();

			this._exists = false;

			_paddingSize = 0;
			_originalTagSize = 0;

			// Peeks at offset+16: if a PICTURE payload began at offset+8, its 4-byte picture type
			// and 4-byte MIME length would put the MIME string here, and an image MIME type starts
			// with "image/".
			stream.Seek(offset + 16, SeekOrigin.Begin);
			string tmp = stream.GetFixedSizeString(6);

			// Reads the 42 bytes of marker, first block header and STREAMINFO payload; headerFound
			// is taken from this read, before any picture handling.
			stream.Seek(offset, SeekOrigin.Begin);
			flacHeader.LoadFromStream(stream);

			_pictureOffsets.Clear();

			bool headerFound = flacHeader.HeaderFound;
			ApplicationDataOffset = 0;

			// In the picture-first layout the picture offset is recorded and VorbisPicture parses
			// the block; the header is then reloaded from 4 bytes before where that parse stopped,
			// and the block loop continues from the end of this second read.
			if (tmp.ToUpper() == "IMAGE/")
			{
				_pictureOffsets.Add(offset + 8);
				VorbisPicture vorbisPicture = new VorbisPicture();
				vorbisPicture.LoadFromStream(stream, offset + 8);
				// go back 4 byte after getting picture data
				stream.Seek(-4, SeekOrigin.Current);
				flacHeader.LoadFromStream(stream);
			}

			if (headerFound)
			{
				// We found the FLAC header, so read the rest of the info
				byte[] v = new byte[] { flacHeader.Info[10], flacHeader.Info[11], flacHeader.Info[12], flacHeader.Info[13] };
				uint dataUint = ToUInt(v, true);
				this._bitsPerSample = (int)(((dataUint >> 4) & 0x1f) + 1);
				this._sampleRate = (int)(dataUint >> 12);
				this._channels = (byte)(((dataUint >> 9) & 0x07) + 1);
				this._samples = (flacHeader.Info[14] << 24) | (flacHeader.Info[15] << 16) | (flacHeader.Info[16] << 8) | flacHeader.Info[17];
				// Duration is whole seconds from integer division, e.g. 10,584,000 samples at
				// 44100 Hz gives 240; a stream shorter than one second gets 0, which marks the
				// file invalid at the end of the load.
				if (this._sampleRate > 0)
				{
					this._duration = this._samples / this._sampleRate;	// In seconds
				}
				else
				{
					this._duration = 0;
				}

				if (this._duration != 0)
				{
					// This first bitrate uses the whole stream length; it is replaced below once
					// the audio start is known.
					this._bitrate = (int)((this._fileSize * 8) / this._duration / 1000);	// Approximate only
				}

				// Next comes the metadata blocks
				blockType[0] = flacHeader.MetaDataBlockHeader[0];

				while (((blockType[0] & 0x80) == 0) && (stream.Position < stream.Length))
				{
					stream.Read(blockType, 0, blockType.Length);
					// Example: header bytes 04 00 01 2C describe a VORBIS_COMMENT block with a
					// 300-byte payload.
					blockLength = (blockType[1] << 16) |
					              (blockType[2] << 8) |
					              (blockType[3]);
					byte blockId = (byte) (blockType[0] & 0x7F);

					FrameHelper frame = new FrameHelper();

					frame.FrameType = blockId;
					// Offset is taken after the header read, so it points at the payload;
					// RemovePictures and SetVendor subtract 4 to reach the header.
					frame.Offset = (int)stream.Position;
					frame.Size = blockLength;

					_frameTypeList.Add(frame);

					switch (blockId)
					{
						case 6: // Picture
							_pictureOffsets.Add(stream.Position);
							stream.Seek(blockLength, SeekOrigin.Current);
							_originalTagSize += blockLength + 4;
							break;
						case 4: // VORBIS_COMMENT
						    // Only the first VORBIS_COMMENT position is kept, although later ones
						    // still add to _originalTagSize.
						    if (_vorbisCommentsOffset == -1)
						        _vorbisCommentsOffset = stream.Position;

							stream.Seek(blockLength, SeekOrigin.Current);
							_originalTagSize += blockLength + 4;
							break;
						case 1: // PADDING
							_paddingOffsets.Add(stream.Position);
							stream.Seek(blockLength, SeekOrigin.Current);
							// Padding is counted without its header, unlike the other known
							// blocks; the save size checks add 4 for the single padding header.
							_paddingSize += blockLength;
							break;
						// Seektable and application payloads are read into memory so that the
						// in-place save can write them back.
						case 3: // SEEKPOINT
							AppDataFrame seektableframe = new AppDataFrame();
							seektableframe.Offset = (int) stream.Position;
							seektableframe.Data = new byte[blockLength];
							stream.Read(seektableframe.Data, 0, blockLength);
							_seektableFrames.Add(seektableframe);
							_seekTableSize += blockLength + 4;
							_originalTagSize += blockLength + 4;
							break;
						case 2: // APPLICATION
							AppDataFrame dataFrame = new AppDataFrame();
							dataFrame.Offset = (int)stream.Position;
							dataFrame.Data = new byte[blockLength];
							stream.Read(dataFrame.Data, 0, blockLength);
							_appdataFrames.Add(dataFrame);
							_appDataSize += blockLength + 4;
							_originalTagSize += blockLength + 4;
							
							break;
                        case 5: // CUE_SHEET
							_cueSheetOffset = (int)stream.Position;
							_cueSheetSize = blockLength;

							stream.Seek(blockLength, SeekOrigin.Current);
							_originalTagSize += blockLength + 4;
							break;
                        // Unknown blocks are skipped and not added to _originalTagSize, so the
                        // in-place save never reuses their space.
                        default: // OTHER (including STREAMINFO)
							
							this._hasUnknownBlocks = true;
							this._numberOfUnknownBlocks++;
							stream.Seek(blockLength, SeekOrigin.Current);
							break;
					}
				}

                // Reaching this point needs only the fLaC marker; the duration check below can
                // still clear _exists.
                this._exists = true;
				this._rawDataStart = stream.Position;
			}

			// With no marker _rawDataStart is 0, so the whole file counts as audio. Example:
			// 20,000,000 audio bytes over 240 s gives 160,000,000 / 240 / 1000 = 666 kbps.
			long dataSize = this._fileSize - this._rawDataStart;
			



			// Get the bitrate
			if (this._duration != 0)
			{
				this._bitrate = (int)((dataSize * 8) / this._duration / 1000);	// Approximate only
			}
			else
			{
				this._bitrate = 0;
			}

			if (this._duration == 0)
				this._exists = false;
		}

        public void RecalculateBitrate(int id3V2Size, int apeSize, int id3V1Size)
        {
		}

	    /// <summary>
	    /// A full rewrite save with a fixed 2040-byte padding block and inline header encoding, in
	    /// the same block order as the rewrite path of SaveTag. It needs a prior LoadFromStream of
	    /// this file, because _frameTypeList feeds the count of copied blocks.
	    /// </summary>
	    public void OldSaveTag(string filename,
			VorbisTag vorbisTag,
			bool hasId3V1,
			bool originalHasPadding,
			bool originalHasPictures,
			bool originalHasUnknownBlocks,
			long originalRawDataStart,
			int numberOfUnknownBlocks,
			bool updateFileTime,
			bool changedReadOnlyAttribute)
		{
			byte[] blockType = new byte[4];
			FlacHeader flacHeader = new FlacHeader();

			byte[] paddingData = new byte[2040];

			vorbisTag.IsFlac = true;

			int blockLength = 0;
			int unknownBlockCount = 0;
			bool noStreamMarker = true;
			bool notFlac = false;

			// Output goes to a temporary file, which replaces the original only after all metadata
			// and audio are written.
			string tmpFile = Path.GetTempFileName();

			long streamLength = 0;

			FileStream newFs = new FileStream(tmpFile, FileMode.Create);
			FileStream fs = new FileStream(filename, FileMode.Open);
			BinaryWriter bw = new BinaryWriter(newFs);
	        long offsetPos = 0;
			long offsetFirstFrame = 0;

			using (BinaryReader br = new BinaryReader(fs))
			{
				// The ID3v2 tag size marks where the FLAC stream starts; the new file begins at
				// the fLaC marker, so any bytes before it are not carried over.
				Id3V2Tag existingId3V2Tag = new Id3V2Tag(_iimTagSettings, new Mocks.CustomFieldMapper());
				existingId3V2Tag.LoadFromStream(fs, filename, SeekOrigin.Current);

				streamLength = fs.Length;

				// An ID3v1 tag is a fixed 128 bytes at the end; leaving it out of streamLength
				// keeps it out of the block scans and the audio copy.
				if (hasId3V1)
				{
					streamLength -= 128;
				}

				// Same picture-first test as LoadFromStream; in that layout the marker is set
				// directly instead of being read.
				fs.Position = existingId3V2Tag.Size + 16;
				string tmp = fs.GetFixedSizeString(6);

				if (tmp.ToUpper() == "IMAGE/")
				{
					VorbisPicture vorbisPicture = new VorbisPicture();
					vorbisPicture.LoadFromStream(fs, existingId3V2Tag.Size + 8);
					flacHeader.StreamMarker = "fLaC";
				}
				else
				{
					fs.Position = existingId3V2Tag.Size;
					flacHeader.LoadFromStream(fs);
				}

				// The Vorbis comment follows STREAMINFO, so STREAMINFO is written without the last-block flag
				byte streamInfoHeader = flacHeader.MetaDataBlockHeader[0];
				flacHeader.MetaDataBlockHeader[0] &= 0x7F;
				flacHeader.SaveToStream(bw.BaseStream);
				// The flag is restored so that the scans below, which start from this byte, still
				// see whether STREAMINFO was the last block.
				flacHeader.MetaDataBlockHeader[0] = streamInfoHeader;

				// Position just after the 42-byte header, where the pass that copies blocks
				// restarts its scan.
				offsetFirstFrame = fs.Position;

                var vorbisTagHasPicture = vorbisTag.HasPictures;
			    // Application, seektable and cue sheet blocks are copied as they are, along with the unknown blocks
			    var copiedBlocks = numberOfUnknownBlocks + _frameTypeList.Count(x => x.FrameType == 2 || x.FrameType == 3 || x.FrameType == 5);
			    // Knowing the number of copied blocks in advance lets the final copied block,
			    // rather than an earlier one, carry the 0x80 flag.
			    var originalHasUnknown = copiedBlocks > 0;
			    var originalHasPaddingOrVorbisTagPicture = originalHasPadding || vorbisTagHasPicture;

				if (flacHeader.StreamMarker == "fLaC")
				{
					if (vorbisTag != null)
					{
						// Found the vorbis block - write out the data
						noStreamMarker = false;
						offsetPos = fs.Position;

						blockType[0] = flacHeader.MetaDataBlockHeader[0];

						// Scans the original chain only to pick up the existing vendor string,
						// then returns to offsetPos once a VORBIS_COMMENT is found.
						while (((blockType[0] & 0x80) == 0) && (fs.Position < streamLength))
						{
							fs.Read(blockType, 0, blockType.Length);
							blockLength = (blockType[1] << 16) |
							              (blockType[2] << 8) |
							              (blockType[3]);

							if ((blockType[0] & 0x7F) == 4) // VORBIS_COMMENT
							{
								// Use the user entered vendor name, or use the one already set
								int vendorLength = br.ReadInt32();
								string vendorName = fs.GetFixedSizeString(vendorLength);

								// Take a copy of the vendor name
								if (!string.IsNullOrEmpty(vendorName))
								{
									vorbisTag.VendorName = vendorName;
								}

								fs.Position = offsetPos; // Go back before reading vendor name
								break;
							}
							else
							{
								fs.Position += blockLength;
							}
						}
						// Splits the tag size into a 24-bit big-endian length: 70000 gives 1, 17
						// and 112, since 1*65536 + 17*256 + 112 = 70000.
						var dataLength = vorbisTag.Size % 16777216;
						int byte1 = (int)dataLength / 65536;
						var x = dataLength % 65536;
						int byte2 = (int)x / 256;
						byte byte3 = (byte)(x % 256);

						// The Vorbis block is flagged last only when no pictures, padding or
						// copied blocks will follow it.
						var isLast = !vorbisTagHasPicture && !originalHasPaddingOrVorbisTagPicture && !originalHasUnknown;
					    if (isLast)
					    {
					        blockType[0] = 4 + 128;
					    }
					    else
					    {
					        blockType[0] = 4;
					    }

						blockType[1] = (byte)byte1;
						blockType[2] = (byte)byte2;
						blockType[3] = byte3;

						bw.Write(blockType, 0, blockType.Length);
						vorbisTag.SaveToStream(bw.BaseStream);
					}

					if (vorbisTagHasPicture)
					{
						vorbisTag.SavePicturesToStream(bw.BaseStream);
						fs.Position += blockLength;
					}

					// add padding if original had
					if (originalHasPaddingOrVorbisTagPicture)
					{
						// 2040 is 0x0007F8, giving length bytes 0, 7 and 248; this padding is also
						// written when the new tag has pictures, and it is flagged last unless
						// copied blocks follow.
						int dataLength = (2040) % 16777216;
						int byte1 = dataLength / 65536;
						var x = dataLength % 65536;
						int byte2 = x / 256;
						byte byte3 = (byte)(x % 256);

						if (!originalHasUnknown)
						{
							blockType[0] = 1 + 128;
						}
						else
						{
							blockType[0] = 1;
						}

						blockType[1] = (byte)byte1;
						blockType[2] = (byte)byte2;
						blockType[3] = byte3;

						bw.Write(blockType, 0, blockType.Length);
						bw.Write(paddingData, 0, paddingData.Length);
					}

					if (originalHasUnknown)
					{
						//// Append the copied blocks
						fs.Position = offsetFirstFrame;
						blockType[0] = flacHeader.MetaDataBlockHeader[0];

						while (((blockType[0] & 0x80) == 0) && (fs.Position < streamLength))
						{
							fs.Read(blockType, 0, blockType.Length);

							blockLength = (blockType[1] << 16) |
										  (blockType[2] << 8) |
										  (blockType[3]);

							int blockId = (blockType[0] & 0x7F);
							if (blockId == 6) //Picture
							{
								fs.Position += blockLength;
							}
							else if (blockId == 4) //VORBIS_COMMENT
							{
								fs.Position += blockLength;
							}
							else if (blockId == 1) //Padding
							{
								fs.Position += blockLength;
							}
							else //OTHER
							{
								unknownBlockCount++;
								// Only the block whose running count reaches copiedBlocks gets the
								// last-block flag, and the original flag bit is discarded.
								if (unknownBlockCount == copiedBlocks)
								{
									blockType[0] = (byte)(blockId + 128);
								}
								else
								{
									blockType[0] = (byte)blockId;
								}
								bw.Write(blockType, 0, blockType.Length);

								byte[] unknownData = new byte[blockLength];
								fs.Read(unknownData, 0, unknownData.Length);
								bw.Write(unknownData, 0, unknownData.Length);
							}
						}
					}

					// Write out the original data position
					fs.Position = originalRawDataStart;
					byte[] data = new byte[streamLength - fs.Position];
					fs.Read(data, 0, data.Length);
					bw.Write(data, 0, data.Length);
				}
				else
				{
					notFlac = true;
				}
			}

			// Both streams must be closed before the original can be deleted and the temp file
			// moved into its place.
			newFs.Close();
			fs.Close();

			if (notFlac)
			{
				throw new Exception(String.Format("File {0} does not contain a valid FLAC signature", filename));
			}

			if (noStreamMarker)
			{
				throw new Exception(String.Format("File {0} does not contain a valid FLAC meta-block", filename));
			}

			// Copies the original creation time onto the replacement, which otherwise keeps the
			// time it was created as a temp file.
			if (!updateFileTime)
			{
				// Save the overall file time
				DateTime dt = File.GetCreationTime(filename);
				File.SetCreationTime(tmpFile, dt);
			}

			try
			{
				File.Delete(filename);
				File.Move(tmpFile, filename);
				if (changedReadOnlyAttribute)
				{
					CommonHelpers.AddReadOnlyAttribute(filename);
				}
			}
			catch
			{
				// Once the original is deleted, the temp file holds the only copy
				if (File.Exists(filename))
				{
					File.Delete(tmpFile);
				}
				throw;
			}
		}

		/// <summary>
		/// Reads the vendor string of the existing VORBIS_COMMENT, copies it into vorbisTag if it
		/// is not empty, and restores the stream position. With a known Vorbis offset the scan
		/// starts at that block's header, 4 bytes before the payload; metaDataBlockHeader is
		/// overwritten as scratch.
		/// </summary>
		private void SetVendor(Stream stream, byte[] metaDataBlockHeader, FlacHeader header, VorbisTag vorbisTag)
		{
			byte[] data = new byte[4];

			var endOfWholePosition = stream.Length;
			var originalStreamPosition = stream.Position;
			
			if (_vorbisCommentsOffset > 0)
				stream.Position = _vorbisCommentsOffset - 4;
			else
				stream.Position = 0;

			metaDataBlockHeader[0] = header.MetaDataBlockHeader[0];

			while (((metaDataBlockHeader[0] & 0x80) == 0) && (stream.Position < endOfWholePosition))
			{
				stream.Read(metaDataBlockHeader, 0, metaDataBlockHeader.Length);
				if ((metaDataBlockHeader[0] & 0x7F) == 4) // VORBIS_COMMENT
				{
					stream.Read(data, 0, data.Length);
					// BitConverter uses the machine's byte order, and the Vorbis vendor length is
					// stored little-endian.
					int vendorLength = BitConverter.ToInt32(data, 0);
					string vendorName = stream.GetFixedSizeString(vendorLength);

					// Take a copy of the vendor name
					if (!string.IsNullOrEmpty(vendorName))
					{
						vorbisTag.VendorName = vendorName;
					}

					stream.Position = originalStreamPosition; // Go back before reading vendor name
					break;
				}
			}
		}

		/// <summary>
		/// Writes a VORBIS_COMMENT header and then the tag body at the stream's current position.
		/// The size is reduced modulo 2^24, so only its low 24 bits reach the header; the passed
		/// array is overwritten and needs at least four bytes.
		/// </summary>
		public static void WriteVorbisTag(Stream stream, VorbisTag vorbisTag, bool isLastBlock, byte[] metaDataBlockHeader)
		{
			var dataLength = vorbisTag.Size % (256 * 256 * 256);
			int byte1 = (int) dataLength / (256 * 256);
			var x = dataLength % (256 * 256);
			int byte2 = (int) x / 256;
			byte byte3 = (byte) (x % 256);

			if (isLastBlock)
			{
				metaDataBlockHeader[0] = 4 + 128;
			}
			else
			{
				metaDataBlockHeader[0] = 4;
			}

			metaDataBlockHeader[1] = (byte) byte1;
			metaDataBlockHeader[2] = (byte) byte2;
			metaDataBlockHeader[3] = byte3;

			stream.Write(metaDataBlockHeader, 0, metaDataBlockHeader.Length);
			vorbisTag.SaveToStream(stream);
		}

		/// <summary>
		/// Writes a PADDING header followed by paddingSize zero bytes; with 4096 the length bytes
		/// are 0, 16 and 0, for 4100 bytes in all.
		/// </summary>
		public static void WritePadding(Stream stream, long paddingSize, bool isLastBlock)
		{
			byte[] entireBlockLength = new byte[4];
			var dataLength = paddingSize % (256 * 256 * 256);
			int byte1 = (int) dataLength / (256 * 256);
			var x = dataLength % (256 * 256);
			int byte2 = (int) x / 256;
			byte byte3 = (byte) (x % 256);

			if (isLastBlock)
			{
				entireBlockLength[0] = 1 + 128;
			}
			else
			{
				entireBlockLength[0] = 1;
			}

			entireBlockLength[1] = (byte) byte1;
			entireBlockLength[2] = (byte) byte2;
			entireBlockLength[3] = byte3;

			stream.Write(entireBlockLength, 0, entireBlockLength.Length);
			
			byte[] paddingData = new byte[paddingSize];
			stream.Write(paddingData, 0, paddingData.Length);
		}

        /// <summary>
        /// Writes each stored APPLICATION payload under a new type 2 header without the last-block
        /// flag, so a later block in the chain has to carry that flag.
        /// </summary>
        private void WriteAppDataBlocks(Stream stream)
		{
			byte[] type = new byte[4];
			foreach (AppDataFrame appDataFrame in _appdataFrames)
			{
				var dataLength = appDataFrame.Data.Length % (256 * 256 * 256);
				int byte1 = dataLength / (256 * 256);
				var x = dataLength % (256 * 256);
				int byte2 = x / 256;
				byte byte3 = (byte)(x % 256);
				// 2 = APP
				type[0] = 2;
				type[1] = (byte)byte1;
				type[2] = (byte)byte2;
				type[3] = byte3;
				stream.Write(type, 0, type.Length);
				stream.Write(appDataFrame.Data, 0, appDataFrame.Data.Length);
			}
		}
        
		/// <summary>
		/// Does the same for the stored SEEKTABLE payloads, using type 3.
		/// </summary>
		private void WriteSeektableBlocks(Stream stream)
		{
			byte[] type = new byte[4];
			foreach (AppDataFrame appDataFrame in _seektableFrames)
			{
				var dataLength = appDataFrame.Data.Length % (256 * 256 * 256); 
				int byte1 = dataLength / (256 * 256);
				var x = dataLength % (256 * 256);
				int byte2 = x / 256;
				byte byte3 = (byte)(x % 256);
				// 3 = seektable
				type[0] = 3;
				type[1] = (byte)byte1;
				type[2] = (byte)byte2;
				type[3] = byte3;
				stream.Write(type, 0, type.Length);
				stream.Write(appDataFrame.Data, 0, appDataFrame.Data.Length);
			}
		}

		/// <summary>
		/// Overwrites the metadata in place right after STREAMINFO, in this order: application,
		/// seektable, Vorbis comment, pictures, padding. File length and audio position stay
		/// unchanged; SaveTag calls it only when the new blocks fit.
		/// </summary>
		private void SaveTagUseExistingPadding(string filename,
			VorbisTag vorbisTag,
			bool originalHasUnknownBlocks)
		{
			byte[] blockType = new byte[4];
			FlacHeader flacHeader = new FlacHeader();
			
			// The 4 is the Vorbis header, since the seektable and application totals already
			// include theirs; _cueSheetSize is 0 here because SaveTag takes this path only when
			// there is no cue sheet.
			var newTagSize = vorbisTag.Size + 4 + vorbisTag.PictureSize + _seekTableSize + _cueSheetSize + _appDataSize;
			// Example: 10,000 bytes of old tag blocks plus 4096 of padding gives 14,100 with the
			// padding header; a 9,004-byte new tag leaves 14,100 - 9,004 - 4 = 5,092 padding
			// bytes, which ends the metadata where the audio already starts.
			var newPaddingSize = _originalTagSize + _paddingSize + 4 - newTagSize - 4; // - 4 for the padding marker?

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite))
			{
				// The FLAC stream starts behind an ID3v2 tag, if the file has one
				Id3V2Tag id3V2Tag = new Id3V2Tag(_iimTagSettings, new Mocks.CustomFieldMapper());
				id3V2Tag.LoadFromStream(fs, filename, SeekOrigin.Current);
				// Reading the 42-byte header leaves the stream just after STREAMINFO, which is
				// where the writes below begin.
				fs.Position = id3V2Tag.Size;
				flacHeader.LoadFromStream(fs);

                var hasVorbisTagPictures = vorbisTag.HasPictures;
			    var originalHasUnknown = originalHasUnknownBlocks;
			    var hasPadding = newPaddingSize > 0;
			    var hasAppDataFrames = _appdataFrames.Count > 0;
			    var hasSeekTableFrames = _seektableFrames.Count > 0;

				if (flacHeader.StreamMarker == "fLaC")
				{
					if (hasAppDataFrames)
					{
						WriteAppDataBlocks(fs);
					}

					if (hasSeekTableFrames)
					{
						WriteSeektableBlocks(fs);
					}

					// If we have vorbis info to add - take our chance NOW!
					if (vorbisTag != null)
					{
						// When padding is written it takes the last-block flag, so the Vorbis
						// block is flagged last only when nothing follows it.
						var isLast = !hasVorbisTagPictures && !hasPadding && !originalHasUnknown;
						WriteVorbisTag(fs, vorbisTag, isLast, blockType);
					}

                    if (hasVorbisTagPictures)
					{
						// New data so we don't wan to include existing picture data
						vorbisTag.SavePicturesToStream(fs);
					}

					// Putting the padding here after all the user blocks we have.
					if (hasPadding)
					{
						WritePadding(fs, newPaddingSize, true);
					}
				}
			}
		}

        /// <summary>
        /// Chooses between an in-place write and a full rewrite. The in-place path needs the new
        /// blocks to fit in the old tag blocks plus padding, exactly one padding block, no cue
        /// sheet and no unknown blocks; otherwise the file is rebuilt through a temporary file.
        /// </summary>
        public void SaveTag(string filename,
			VorbisTag vorbisTag,
			bool hasId3V1,
			bool originalHasPadding,
			bool originalHasPictures,
			bool originalHasUnknownBlocks,
			long originalRawDataStart,
			int numberOfUnknownBlocks,
			bool updateFileTime,
			bool changedReadOnlyAttribute,
			Abstractions.Interfaces.ITagLogger _logger = null)
		{
			byte[] blockType = new byte[4];
			FlacHeader flacHeader = new FlacHeader();

			vorbisTag.IsFlac = true;

			int blockLength = 0;
			int unknownBlockCount = 0;
			bool noStreamMarker = true;
			bool notFlac = false;
			long streamLength = 0;

			long offsetPos = 0;
			long offsetFirstFrame = 0;

		    // newTagSize counts headers (4 for the Vorbis block; the stored seektable and
		    // application totals include theirs), and existingTagSized adds 4 for the single
		    // padding header.
		    var newTagSize = vorbisTag.Size + 4 + vorbisTag.PictureSize + _seekTableSize + _cueSheetSize + _appDataSize;
		    var existingTagSized = _originalTagSize + _paddingSize + 4;

            // if this new tag would fit in the current frame allocation
		    if (newTagSize <= existingTagSized && _paddingOffsets.Count == 1 && _cueSheetSize == 0 && !originalHasUnknownBlocks)
		    {
                if (_logger != null)
                {
                    _logger.Debug("***** WRITE WITHOUT REWRITE");
                }

                SaveTagUseExistingPadding(filename, vorbisTag, originalHasUnknownBlocks);
		        return;
		    }

			// From here the steps match OldSaveTag, except that blocks go through WriteVorbisTag
			// and WritePadding and the padding holds PaddingSize bytes.
			string tmpFile = Path.GetTempFileName();

            if (_logger != null)
            {
                _logger.Debug("***** REWRITE FULL");
            }

			FileStream newFs = new FileStream(tmpFile, FileMode.Create);
			FileStream fs = new FileStream(filename, FileMode.Open);

			// Disposing the writer and the reader closes both file streams, so the later Close
			// calls find them already closed.
			using (BinaryWriter bw = new BinaryWriter(newFs))
			{			
				using (BinaryReader br = new BinaryReader(fs))
				{
					Id3V2Tag id3V2Tag = new Id3V2Tag(_iimTagSettings, new Mocks.CustomFieldMapper());
					id3V2Tag.LoadFromStream(fs, filename, SeekOrigin.Current);

					streamLength = fs.Length;

					if (hasId3V1)
						streamLength -= 128;

					fs.Position = id3V2Tag.Size + 16;
					string tmp = fs.GetFixedSizeString(6);

					if (tmp.ToUpper() == "IMAGE/")
					{
						VorbisPicture vorbisPicture = new VorbisPicture();
						vorbisPicture.LoadFromStream(fs, id3V2Tag.Size + 8);
						flacHeader.StreamMarker = "fLaC";
					}
					else
					{
						fs.Position = id3V2Tag.Size;
						flacHeader.LoadFromStream(fs);
					}

					// The Vorbis comment follows STREAMINFO, so STREAMINFO is written without the last-block flag
					byte streamInfoHeader = flacHeader.MetaDataBlockHeader[0];
					flacHeader.MetaDataBlockHeader[0] &= 0x7F;
					flacHeader.SaveToStream(bw.BaseStream);
					flacHeader.MetaDataBlockHeader[0] = streamInfoHeader;
					offsetFirstFrame = fs.Position;
                    
				    bool hasVorbisTagPicture = vorbisTag.HasPictures;
				    // Application, seektable and cue sheet blocks are copied as they are, along with the unknown blocks
				    int copiedBlocks = numberOfUnknownBlocks + _frameTypeList.Count(x => x.FrameType == 2 || x.FrameType == 3 || x.FrameType == 5);
				    bool originalHasUnknown = copiedBlocks > 0;
                    bool originalHasPaddingOrVorbisTagPicture = originalHasPadding || hasVorbisTagPicture;
					
					if (flacHeader.StreamMarker == "fLaC")
					{
						if (vorbisTag != null)
						{
							// Found the vorbis block - write out the data
							noStreamMarker = false;
							offsetPos = fs.Position;

							blockType[0] = flacHeader.MetaDataBlockHeader[0];

							while (((blockType[0] & 0x80) == 0) && (fs.Position < streamLength))
							{
								fs.Read(blockType, 0, blockType.Length);
								blockLength = (blockType[1] << 16) |
											  (blockType[2] << 8) |
											  (blockType[3]);

								if ((blockType[0] & 0x7F) == 4) // VORBIS_COMMENT
								{
									// Use the user entered vendor name, or use the one already set
									int vendorLength = br.ReadInt32();
									string vendorName = fs.GetFixedSizeString(vendorLength);

									// Take a copy of the vendor name
									if (!string.IsNullOrEmpty(vendorName))
									{
										vorbisTag.VendorName = vendorName;
									}

									fs.Position = offsetPos; // Go back before reading vendor name
									break;
								}
								else
								{
									fs.Position += blockLength;
								}
							}

							var isLast = !hasVorbisTagPicture && !originalHasPaddingOrVorbisTagPicture && !originalHasUnknown;
							WriteVorbisTag(bw.BaseStream, vorbisTag, isLast, blockType);
						}

                        if (hasVorbisTagPicture)
						{
							vorbisTag.SavePicturesToStream(bw.BaseStream);
                            fs.Position += blockLength;
						}

						// add padding if original had
                        if (originalHasPaddingOrVorbisTagPicture)
						{
							// Padding is flagged last unless copied blocks follow it.
							var isLast = !originalHasUnknown;
							WritePadding(bw.BaseStream, PaddingSize, isLast);
						}

						if (originalHasUnknown)
						{
							//// Append the copied blocks
							fs.Position = offsetFirstFrame;
							blockType[0] = flacHeader.MetaDataBlockHeader[0];
							while (((blockType[0] & 0x80) == 0) && (fs.Position < streamLength))
							{
								fs.Read(blockType, 0, blockType.Length);

								blockLength = (blockType[1] << 16) |
											  (blockType[2] << 8) |
											  (blockType[3]);

								int blockId = (blockType[0] & 0x7F);
								if (blockId == 6) //Picture
								{
									fs.Position += blockLength;
								}
								else if (blockId == 4) //VORBIS_COMMENT
								{
									fs.Position += blockLength;
								}
								else if (blockId == 1) //Padding
								{
									fs.Position += blockLength;
								}
								else //OTHER
								{
									unknownBlockCount++;
									if (unknownBlockCount == copiedBlocks)
									{
										blockType[0] = (byte)(blockId + 128);
									}
									else
									{
										blockType[0] = (byte)blockId;
									}
									bw.Write(blockType, 0, blockType.Length);

									byte[] unknownData = new byte[blockLength];
									fs.Read(unknownData, 0, unknownData.Length);
									bw.Write(unknownData, 0, unknownData.Length);
								}
							}
						}

						// Write out the original data position
						fs.Position = originalRawDataStart;
						byte[] data = new byte[streamLength - fs.Position];
						fs.Read(data, 0, data.Length);
						bw.Write(data, 0, data.Length);
					}
					else
					{
						notFlac = true;
					}
				}
			}

			newFs.Close();
			fs.Close();

			if (notFlac)
			{
				throw new Exception("File " + filename + " does not contain a valid FLAC signature");
			}

			if (noStreamMarker)
			{
				throw new Exception("File " + filename + " does not contain a valid FLAC meta-block");
			}

			if (!updateFileTime)
			{
				// Save the overall file time
				DateTime dt = File.GetCreationTime(filename);
				File.SetCreationTime(tmpFile, dt);
			}

			try
			{
				File.Delete(filename);
				File.Move(tmpFile, filename);
				if (changedReadOnlyAttribute)
				{
					CommonHelpers.AddReadOnlyAttribute(filename);
				}
			}
			catch
			{
				// Once the original is deleted, the temp file holds the only copy
				if (File.Exists(filename))
				{
					File.Delete(tmpFile);
				}
				throw;
			}
		}

		/// <summary>
		/// Turns each recorded picture block into padding of the same length in place, so the file
		/// size and audio position do not change; the offsets must come from a LoadFromStream of
		/// this same file.
		/// </summary>
		public void RemovePictures(string filename)
		{
			if (this._pictureOffsets.Count == 0)
			{
				return;
			}
			using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				byte[] data = new byte[4];
				foreach (long offset in _pictureOffsets)
				{
					// Reading the header leaves the position at the payload start, so the zero
					// write covers the payload and nothing else.
					fs.Position = offset - 4;
					fs.Read(data, 0, data.Length);
					int blockLength = (data[1] << 16) | (data[2] << 8) | (data[3]);

					// Overwrite as much data as we can
					byte[] array = new byte[blockLength];
					fs.Write(array, 0, array.Length);

					// Set the actual block header to be a padding tag, keeping its last-block flag
					fs.Position = offset - 4;
					// The type becomes 1 and the 0x80 bit is copied from the old header, so a
					// picture block that ended the chain still ends it.
					fs.WriteByte((byte)(0x1 | (data[0] & 0x80)));
				}
			}
		}

        /// <summary>
        /// Slides forward from initialPos looking for four bytes that could be a header of a type 1
        /// to 6 block with a nonzero low length byte. Returns that position, or 0 once the scan
        /// passes half the file.
        /// </summary>
        private int FindNextPos(string filename, int initialPos)
	    {
	        bool hasBeenFound = false;

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
	        {
                fs.Position = initialPos;
                
                while (!hasBeenFound)
                {
                    byte[] buff = new byte[4];
                    fs.Read(buff, 0, 4);

                    if (buff[0] > 0 && buff[0] <= 6 && buff[3] != 0)
                    {
                        hasBeenFound = true;
                    }
                    else
                    {
                        // Reading 4 bytes and then stepping back 3 moves the window forward by one
                        // byte.
                        fs.Position -= 3;
                    }

                    if (!hasBeenFound && fs.Position > fs.Length/2)
                        break;
                }

                if (hasBeenFound)
                {
                    return (int) fs.Position - 4;
                }
	        }

            return 0;
        }

        /// <summary>
        /// Starts the header search at the payload of the first VORBIS_COMMENT block, so it needs a
        /// prior load that found one.
        /// </summary>
        public void FindRawDataStartPosition(string filename)
        {
            var header = HeaderFrame;
            FindNextPos(filename, header.Offset);

        }
	}
}
