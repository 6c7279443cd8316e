/*
 * Parses and rewrites RIFF/WAVE files. LoadFromStream walks the top-level chunks after the RIFF
 * header, fills the format fields from the fmt chunk and records where an INFO list sits, and the
 * read-only properties expose those values. SaveTag and DeleteWaveTag each copy the file chunk by
 * chunk into a temporary file, replacing or dropping INFO lists, then patch the RIFF size at
 * offset 4 and move the temporary file over the original. ReadRiffHeader runs first in every path
 * because it sets _riffSize and _validHeader, which bound the chunk loops and decide whether a
 * rewrite goes ahead.
 */
using System;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.TagFormats.Wave;

namespace ZalreLia.AudioFormats.Wave
{
    public class WaveAudioFile : IAudioFile
    {
        /// <summary>
        /// Stream offset just past the INFO form type of the last INFO list seen by LoadFromStream.
        /// This and ListSize are reset to 0 on each load that finds the file, so 0 means no INFO
        /// list was recorded.
        /// </summary>
        public long ListPosition { get; private set; }
        public long ListSize { get; private set; }

        private const string RiffId = "RIFF";
        private const string WaveId = "WAVE";
        private const string FmtId = "fmt ";
        private const string DataId = "data";
        private const string ListId = "LIST";
        private const string InfoId = "INFO";

        /// <summary>
        /// Size field of the RIFF header as read, or as recomputed after a rewrite. It bounds the
        /// chunk loops and also feeds FileSize and Duration.
        /// </summary>
        private int _riffSize;
        private bool _validHeader;
        private string _filename;
        private long _fileTime;
        private bool _exists;
        /// <summary>
        /// Filled only by ProcessFmtChunk. Until a fmt chunk is read its numeric fields stay 0, so
        /// Duration returns 0 and ProfileName reports Unknown.
        /// </summary>
        private readonly WaveFmtHeader _fmtChunk = new WaveFmtHeader();

        /// <summary>
        /// Reads the 8-byte chunk header and the 4-character form type that follows it. The header
        /// counts as valid only for RIFF, WAVE and a positive size, and the reader is left 12 bytes
        /// in, at the first sub-chunk.
        /// </summary>
        private void ReadRiffHeader(BinaryReader reader)
        {
            var hdr = new WaveChunkHeader();
            hdr.LoadFromStream(reader);
            _riffSize = hdr.Size;

            var wave = new string(reader.ReadChars(4));
            _validHeader = hdr.Header == RiffId && wave == WaveId && hdr.Size > 0;
        }

        private void WriteRiffHeader(BinaryWriter writer)
        {
            // Size 0 is a placeholder; both callers overwrite it at offset 4 once the output
            // length is known.
            var riffHeader = new WaveChunkHeader { Header = RiffId, Size = 0 };
            riffHeader.SaveToStream(writer);
            var header = WaveId;
            byte[] data = Encoding.ASCII.GetBytes(header);
            writer.BaseStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Seeks to the chunk start plus the declared size instead of keeping the reader's
        /// position. A fmt chunk longer than the 16 bytes WaveFmtHeader reads, such as an 18-byte
        /// one, is therefore passed over whole.
        /// </summary>
        private void ProcessFmtChunk(BinaryReader reader, long size)
        {
            var position = reader.BaseStream.Position;
            _fmtChunk.LoadFromStream(reader);
            reader.BaseStream.Position = position + size;
        }

        /// <summary>
        /// Peeks at the 4-byte list type and stores position and size only for INFO. Both branches
        /// step back over the peek so that adding size lands at the end of the list body.
        /// </summary>
        private void ProcessListChunk(BinaryReader reader, long size)
        {
            var id = new string(reader.ReadChars(4));
            if (id == InfoId)
            {
                ListPosition = reader.BaseStream.Position;
                ListSize = size;
                reader.BaseStream.Position -= 4;
                reader.BaseStream.Position += size;
            }
            else
            {
                // skip this list, it is not INFO type
                reader.BaseStream.Position -= 4;
                reader.BaseStream.Position += size;
            }
        }

        /// <summary>
        /// When the file is missing, this only clears Exists and leaves the earlier filename, time
        /// and format state in place. The reader is opened with leaveOpen, so the caller still owns
        /// and disposes the stream.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, int offset = 0)
        {
            if (!File.Exists(filename))
            {
                _exists = false;
                return;
            }

            _exists = true;
            _filename = filename;
            _fileTime = File.GetLastWriteTime(filename).ToFileTime();
            ListPosition = 0;
            ListSize = 0;
            
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                ReadRiffHeader(reader);
                
                if (_validHeader)
                {
                    // Walks top-level chunks while the absolute stream position is below the RIFF
                    // size value. Each pass consumes one 8-byte header plus that chunk's body.
                    while (stream.Position < _riffSize)
                    {
                        var header = new WaveChunkHeader();
                        header.LoadFromStream(reader);
                        
                        // Size -1 is WaveChunkHeader's end-of-stream marker, so a truncated file
                        // ends the scan without an exception.
                        if (header.Size == -1)
                            return;

                        if (header.Header == FmtId)
                        {
                            ProcessFmtChunk(reader, header.Size);
                        }
                        else if (header.Header == ListId)
                        {
                            ProcessListChunk(reader, header.Size);
                        }
                        else
                        {
                            // Odd-sized chunks carry one pad byte: a size of 5 advances 6 bytes,
                            // and a size of 6 also advances 6.
                            reader.BaseStream.Position += header.Size + (header.Size & 1);
                        }
                    }
                }
            }
        }

        public void RecalculateBitrate(int id3V2Size, int apeSize, int id3V1Size)
        {
            // WAV files don't have bitrate calculation
        }

        /// <summary>
        /// Builds the whole file anew in a temporary file. Non-LIST chunks are copied with their
        /// pad byte, non-INFO lists are copied unchanged, and each INFO list is replaced by
        /// waveTag. If there is none, a new LIST INFO is appended at the end, then the RIFF size is
        /// patched and the temporary file replaces filename.
        /// </summary>
        public void SaveTag(string filename, WaveTag waveTag, bool updateFileTime, bool changedReadOnlyAttribute)
        {
            var tempFile = Path.GetTempFileName();
            var hasInfoList = false;
            using (var fs = new FileStream(tempFile, FileMode.Create))
            using (var wave = new FileStream(filename, FileMode.Open))
            using (var writer = new BinaryWriter(fs, Encoding.UTF8, true))
            {
                using (var reader = new BinaryReader(wave, Encoding.UTF8, true))
                {
                    ReadRiffHeader(reader);
                    
                    if (_validHeader)
                    {
                            // Starts the output with RIFF, a placeholder size and WAVE, mirroring
                            // the 12 bytes ReadRiffHeader consumed.
                            WriteRiffHeader(writer);

                            while (wave.Position < _riffSize)
                            {
                                var header = new WaveChunkHeader();
                                header.LoadFromStream(reader);

                                if (header.Size == -1)
                                    break;

                                if (header.Header != ListId)
                                {
                                    header.SaveToStream(writer);
                                    // The buffer includes the pad byte, so odd-sized chunks keep
                                    // their alignment in the copy.
                                    var buffer = new byte[header.Size + (header.Size & 1)];
                                    wave.Read(buffer, 0, buffer.Length);
                                    fs.Write(buffer, 0, buffer.Length);
                                    continue;
                                }

                                // Peek at list type
                                byte[] peekBuf = new byte[4];
                                wave.Read(peekBuf, 0, peekBuf.Length);
                                string listType = Encoding.ASCII.GetString(peekBuf);

                                // Check if it's an INFO list
                                if (string.Equals(listType, InfoId))
                                {
                                    // Skip peek
                                    wave.Position -= 4;
                                    listType = ListId;

                                    // Write list header
                                    peekBuf = Encoding.ASCII.GetBytes(listType);
                                    fs.Write(peekBuf, 0, peekBuf.Length);
                                    // The LIST size written here is waveTag.Size cast to int, and
                                    // the bytes that follow come from waveTag.SaveToStream, so the
                                    // two have to agree for the chunk to be well formed.
                                    int size = (int)waveTag.Size;
                                    writer.Write(size);

                                    // Write list type
                                    listType = InfoId;
                                    peekBuf = Encoding.ASCII.GetBytes(listType);
                                    fs.Write(peekBuf, 0, peekBuf.Length);

                                    // Write tag contents
                                    waveTag.SaveToStream(fs);
                                    // Skips the old list body. The position was rewound to just
                                    // after the chunk header, so adding the declared size reaches
                                    // its end.
                                    wave.Position += header.Size;
                                    hasInfoList = true;
                                }
                                else
                                {
                                    // Write original list
                                    wave.Position -= 4;
                                    header.SaveToStream(writer);
                                    byte[] buffer = new byte[header.Size];
                                    wave.Read(buffer, 0, buffer.Length);
                                    fs.Write(buffer, 0, buffer.Length);
                                }
                            }

                            // When no INFO list was met, the tag goes into a new LIST INFO chunk
                            // placed after all the copied chunks.
                            if (!hasInfoList)
                            {
                                var type = ListId;
                                byte[] typeBytes = Encoding.ASCII.GetBytes(type);
                                fs.Write(typeBytes, 0, typeBytes.Length);
                                int size = (int)waveTag.Size;
                                writer.Write(size);
                                type = InfoId;
                                typeBytes = Encoding.ASCII.GetBytes(type);
                                fs.Write(typeBytes, 0, typeBytes.Length);
                                waveTag.SaveToStream(fs);
                            }

                            // The RIFF size counts everything after the 8-byte RIFF header: a
                            // 1000-byte output gives 992.
                            _riffSize = (int)fs.Length - 8;
                            
                            // Seek to size pos and re-write
                            fs.Position = 4;
                            // Overwrites the placeholder written by WriteRiffHeader at offset 4.
                            writer.Write(_riffSize);
                        }
                    }
                }

            // _validHeader from the ReadRiffHeader call above decides the outcome. On failure the
            // temporary file is discarded, the read-only attribute is put back when
            // changedReadOnlyAttribute is set, and filename itself has not been touched.
            if (!_validHeader)
            {
                File.Delete(tempFile);
                if (changedReadOnlyAttribute)
                    CommonHelpers.AddReadOnlyAttribute(filename);
                throw new InvalidDataException("Not a WAVE file: " + filename);
            }

            // Keep the original creation time if needed
            if (!updateFileTime)
            {
                // Copies the original creation time onto the temporary file before it is moved
                // into place. A failure to set it is ignored, so the save still completes.
                DateTime created = File.GetCreationTime(filename);
                try
                {
                    File.SetCreationTime(tempFile, created);
                }
                catch { }
            }

            // Delete existing file and rename temp file
            File.Delete(filename);
            // A second delete is attempted when the first one left the file visible.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            try
            {
                // File.Move fails if filename still exists, which the deletes above aim to
                // prevent. The read-only attribute is re-applied only after a successful move.
                File.Move(tempFile, filename);
                
                if (changedReadOnlyAttribute)
                    CommonHelpers.AddReadOnlyAttribute(filename);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string Version => "WAVE format";
        public bool IsVbr => false;
        public byte Channels => (byte)_fmtChunk.NumberOfChannels;
        public bool Exists { get => _exists; set => _exists = value; }
        public int BitsPerSample => (int)_fmtChunk.SignificantBytesPerSample;
        /// <summary>
        /// Reports the RIFF size field, which is 8 less than the file length for a well-formed
        /// file, not a length measured on disk.
        /// </summary>
        public long FileSize => _riffSize;
        public int Bitrate => (int)_fmtChunk.Bitrate;
        /// <summary>
        /// Whole seconds, by integer division of the RIFF size by the byte rate: 1,764,036 /
        /// 176,400 gives 10. Returns 0 when no byte rate is known, which avoids a division by zero.
        /// </summary>
        public long Duration 
        {
            get
            {
                if (_fmtChunk.AverageBytesPerSecond > 0)
                {
                    return _riffSize / _fmtChunk.AverageBytesPerSecond;
                }
                return 0;
            }
        }
        public int SampleRate => _fmtChunk.SampleRate;
        public string ProfileName => _fmtChunk.GetCompressionCode;
        public long Filetime => _fileTime;
        public string Filetype => "WAV";
        public string Filename => _filename;
        public bool IsValid => _validHeader;

        /// <summary>
        /// Runs the same copy loop as SaveTag, but every INFO list is dropped and nothing is
        /// appended before the RIFF size is recomputed and patched. It neither restores the
        /// creation time nor handles the read-only attribute.
        /// </summary>
        public void DeleteWaveTag(string filename)
        {
            var tempFile = Path.GetTempFileName();
            using (var fs = new FileStream(tempFile, FileMode.Create, 
                FileAccess.ReadWrite, FileShare.None))
            using (var wave = new FileStream(filename, FileMode.Open, 
                FileAccess.Read))
            using (var writer = new BinaryWriter(fs))
            using (var reader = new BinaryReader(wave, Encoding.UTF8, true))
            {
                ReadRiffHeader(reader);
                
                if (_validHeader)
                {
                    WriteRiffHeader(writer);

                    while (wave.Position < _riffSize)
                    {
                        var chunkHeader = new WaveChunkHeader();
                        chunkHeader.LoadFromStream(reader);

                        if (chunkHeader.Size == -1)
                            break;

                        if (chunkHeader.Header != ListId)
                        {
                            // Write other chunks
                            chunkHeader.SaveToStream(writer);
                            var buffer = new byte[chunkHeader.Size + (chunkHeader.Size & 1)];
                            wave.Read(buffer, 0, buffer.Length);
                            fs.Write(buffer, 0, buffer.Length);
                            continue;
                        }

                        // Check LIST type
                        byte[] peekBuf = new byte[4];
                        wave.Read(peekBuf, 0, peekBuf.Length);
                        string listType = Encoding.ASCII.GetString(peekBuf);

                        if (string.Equals(listType, InfoId))
                        {
                            // Skip INFO list to delete it
                            wave.Position -= 4;
                            wave.Position += chunkHeader.Size;
                        }
                        else
                        {
                            // Keep non-INFO lists
                            wave.Position -= 4;
                            chunkHeader.SaveToStream(writer);
                            byte[] buffer = new byte[chunkHeader.Size];
                            wave.Read(buffer, 0, buffer.Length);
                            fs.Write(buffer, 0, buffer.Length);
                        }
                    }

                    _riffSize = (int)fs.Length - 8;
                    
                    // Update size field
                    fs.Position = 4;
                    writer.Write(_riffSize);
                }
            }

            // An invalid header discards the temporary file and throws before the original is
            // touched.
            if (!_validHeader)
            {
                File.Delete(tempFile);
                throw new InvalidDataException("Not a WAVE file: " + filename);
            }

            File.Delete(filename);
            File.Move(tempFile, filename);
        }
    }

    /// <summary>
    /// An 8-byte chunk header made of four identifier characters and a little-endian 32-bit size,
    /// which the callers treat as excluding the header and any pad byte.
    /// </summary>
    public struct WaveChunkHeader
    {
        public string Header;
        public int Size;

        /// <summary>
        /// An EndOfStreamException during either read sets Size to -1, which every chunk loop in
        /// WaveAudioFile treats as the end of input.
        /// </summary>
        public void LoadFromStream(BinaryReader reader)
        {
            try
            {
                Header = new string(reader.ReadChars(4));
                Size = reader.ReadInt32();
            }
            catch (EndOfStreamException)
            {
                Size = -1;
            }
        }

        /// <summary>
        /// Writes the identifier as ASCII bytes, then the size through BinaryWriter, which is
        /// always little-endian. An ASCII header read by LoadFromStream therefore writes back as
        /// the same 8 bytes.
        /// </summary>
        public void SaveToStream(BinaryWriter writer)
        {
            byte[] header = Encoding.ASCII.GetBytes(Header);
            writer.Write(header, 0, header.Length);
            writer.Write(Size);
        }
    }

    /// <summary>
    /// Holds the first 16 bytes of a fmt chunk, read in file order: a 2-byte tag, 2-byte channel
    /// count, 4-byte sample rate, 4-byte byte rate, 2-byte block align and a 2-byte bits field. The
    /// 16-bit values are widened to uint.
    /// </summary>
    public class WaveFmtHeader
    {
        public uint CompressionCode;
        public uint NumberOfChannels;
        public int SampleRate;
        public int AverageBytesPerSecond;
        public uint BlockAlign;
        public uint SignificantBytesPerSample;

        public void LoadFromStream(BinaryReader reader)
        {
            CompressionCode = reader.ReadUInt16();
            NumberOfChannels = reader.ReadUInt16();
            SampleRate = reader.ReadInt32();
            AverageBytesPerSecond = reader.ReadInt32();
            BlockAlign = reader.ReadUInt16();
            SignificantBytesPerSample = reader.ReadUInt16();
        }

        /// <summary>
        /// Maps the format tag to a display name; any value not listed gives Unknown.
        /// </summary>
        public string GetCompressionCode
        {
            get
            {
                switch (CompressionCode)
                {
                    case 1: return "PCM/uncompressed";
                    case 2: return "Microsoft ADPCM";
                    case 6: return "ITU G.711 a-law";
                    case 7: return "ITU G.711 mu-law";
                    case 17: return "IMA ADPCM";
                    case 20: return "ITU G.723 ADPCM (Yamaha)";
                    case 49: return "GSM 6.10";
                    case 64: return "ITU G.721 ADPCM";
                    case 80: return "MPEG";
                    case 65535: return "Experimental";
                    default: return "Unknown";
                }
            }
        }

        /// <summary>
        /// Gives null rather than a name for any channel count other than 1 or 2, including 0
        /// before a fmt chunk is read.
        /// </summary>
        public string ChannelsString
        {
            get
            {
                switch (NumberOfChannels)
                {
                    case 1: return "Mono";
                    case 2: return "Stereo";
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Kilobits per second from the byte rate: 176,400 bytes/s × 8 / 1000 = 1411.2.
        /// </summary>
        public double Bitrate => AverageBytesPerSecond * 8d / 1000d;
    }
}
