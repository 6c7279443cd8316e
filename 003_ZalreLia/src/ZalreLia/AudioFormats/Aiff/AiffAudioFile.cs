/*
 * Parses an AIFF or AIFC file's FORM chunk list to record its audio format, its sound data size
 * and where its first ID3 chunk is. It also rewrites the file with a new ID3 chunk taken from a
 * cache file. Reading and saving share ReadFormHeader, which fills _formType and _validHeader.
 * SaveTags copies every other chunk to a temp file, patches the FORM size, swaps the temp file in
 * and then reloads itself through LoadFromStream. Chunk sizes and integers are big-endian, and
 * odd-sized chunks carry one pad byte.
 */
using System;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.AudioFormats.Aiff
{
    public class AiffAudioFile : IAudioFile
    {
        /// <summary>
        /// Stream offset just past the first ID3 chunk's 8-byte header, and that chunk's declared
        /// size; both are 0 when no ID3 chunk was seen.
        /// </summary>
        public long Id3ChunkDataOffset { get; private set; }
        public long Id3ChunkSize { get; private set; }

        private const string FormId = "FORM";
        private const string AiffId = "AIFF";
        private const string AifcId = "AIFC";
        private const string CommId = "COMM";
        private const string SsndId = "SSND";
        /// <summary>
        /// Chunk ids are four ASCII characters, so the ID3 ids end in a space; either case is
        /// accepted when reading.
        /// </summary>
        private const string Id3Id = "ID3 ";
        private const string Id3LowerId = "id3 ";

        private readonly IIMTagSettings _settings;
        /// <summary>
        /// _formSize counts the bytes after the 8-byte FORM header, including the 4-byte form type.
        /// </summary>
        private long _formStart;
        private long _formSize;
        private string _formType;
        private bool _validHeader;
        private string _filename;
        private long _fileTime;
        private long _fileSize;
        private bool _exists;
        private int _channels;
        private long _sampleFrames;
        private int _sampleSize;
        private double _sampleRate;
        private string _compressionType;
        private string _compressionName;
        private long _soundDataSize;

        public AiffAudioFile(IIMTagSettings settings)
        {
            _settings = settings;
        }

        private static bool IsId3Chunk(string id)
        {
            return id == Id3Id || id == Id3LowerId;
        }

        private long FormEnd(Stream stream)
        {
            // Example: a FORM at 0 with size 1000 ends at 1008; in a 900-byte stream the end is
            // clamped to 900.
            return Math.Min(_formStart + 8 + _formSize, stream.Length);
        }

        private void ReadFormHeader(BinaryReader reader)
        {
            // Also sets _formType, which WriteFormHeader reuses, so this must run before writing.
            _formStart = reader.BaseStream.Position;
            var hdr = new AiffChunkHeader();
            hdr.LoadFromStream(reader);
            _formSize = hdr.Size;

            var type = reader.ReadBytes(4);
            _formType = Encoding.ASCII.GetString(type);
            // A truncated header leaves Size at -1 and fails the size test; a size of 4 or less
            // leaves no room for chunks after the type.
            _validHeader = hdr.Header == FormId && type.Length == 4 && (_formType == AiffId || _formType == AifcId) && hdr.Size > 4;
        }

        private void WriteFormHeader(BinaryWriter writer)
        {
            // Size 0 is a placeholder; SaveTags overwrites the four bytes at offset 4 once the
            // total length is known.
            var formHeader = new AiffChunkHeader { Header = FormId, Size = 0 };
            formHeader.SaveToStream(writer);
            byte[] data = Encoding.ASCII.GetBytes(_formType);
            writer.Write(data, 0, data.Length);
        }

        private void ProcessCommChunk(BinaryReader reader, long size)
        {
            var position = reader.BaseStream.Position;
            // COMM needs 18 bytes: channels (2), sample frames (4), sample size (2) and an 80-bit
            // sample rate (10). A chunk running past the stream end is skipped.
            if (size >= 18 && position + size <= reader.BaseStream.Length)
            {
                _channels = ReadInt16BigEndian(reader);
                _sampleFrames = ReadUInt32BigEndian(reader);
                _sampleSize = ReadInt16BigEndian(reader);
                _sampleRate = ReadExtended(reader.ReadBytes(10));

                // AIFC adds a 4-byte compression type, reaching 22 bytes, and then a
                // length-prefixed name capped at the size-23 bytes left. Example: size 30 with a
                // length byte of 20 reads 7 bytes.
                if (_formType == AifcId && size >= 22)
                {
                    _compressionType = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    if (size > 22)
                    {
                        var length = reader.ReadByte();
                        _compressionName = Encoding.ASCII.GetString(reader.ReadBytes((int)Math.Min(length, size - 23)));
                    }
                }
            }
            // Returns to the data start, so the caller's skip by chunk size does not depend on how
            // much was read.
            reader.BaseStream.Position = position;
        }

        public void LoadFromStream(Stream stream, string filename, int offset = 0)
        {
            // A missing file marks the object as not existing and reads nothing from the stream.
            if (!File.Exists(filename))
            {
                _exists = false;
                return;
            }

            _exists = true;
            _filename = filename;
            _fileTime = File.GetLastWriteTime(filename).ToFileTime();
            _fileSize = stream.Length;
            // These are reset on each load so that values from an earlier file do not carry over.
            Id3ChunkDataOffset = 0;
            Id3ChunkSize = 0;
            _soundDataSize = 0;
            _compressionType = null;
            _compressionName = null;
            stream.Position = offset;

            // leaveOpen keeps the caller's stream open after the reader is disposed.
            using (var reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                ReadFormHeader(reader);

                if (_validHeader)
                {
                    var formEnd = FormEnd(stream);
                    // Each pass needs a full 8-byte header before the FORM end; bytes after the
                    // FORM are never examined.
                    while (stream.Position + 8 <= formEnd)
                    {
                        var header = new AiffChunkHeader();
                        header.LoadFromStream(reader);

                        // A header cut off by end of stream stops parsing and keeps whatever was
                        // found so far.
                        if (header.Size == -1)
                            return;

                        var dataStart = stream.Position;
                        if (header.Header == CommId)
                        {
                            ProcessCommChunk(reader, header.Size);
                        }
                        else if (header.Header == SsndId)
                        {
                            // Clamped to the bytes left in the FORM, so an overrunning size cannot
                            // inflate the Bitrate result.
                            _soundDataSize = Math.Min(header.Size, formEnd - dataStart);
                        }
                        else if (IsId3Chunk(header.Header) && Id3ChunkDataOffset == 0)
                        {
                            // Only the first ID3 chunk is recorded; the zero test works because
                            // chunk data always starts past the 12-byte FORM header.
                            Id3ChunkDataOffset = dataStart;
                            Id3ChunkSize = header.Size;
                        }

                        // Odd-sized chunks are followed by a pad byte: a 7-byte chunk's successor
                        // starts 8 bytes after its data.
                        stream.Position = dataStart + header.Size + (header.Size & 1);
                    }
                }
            }
        }

        public void RecalculateBitrate(int id3V2Size, int apeSize, int id3V1Size)
        {
            // AIFF files don't have bitrate calculation
        }

        public void SaveTags(string filename, string cacheName)
        {
            bool wasRemoved = false;
            // A read-only file is only written if the setting allows clearing the attribute and
            // clearing succeeds; wasRemoved records that the attribute must be put back.
            if (CommonHelpers.FileIsReadOnly(filename))
            {
                if (_settings != null && _settings.OverrideReadOnlyAttributeOnSave)
                {
                    wasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                }
                if (!wasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }

            bool updateFileTime = true;
            // Without settings, updateFileTime stays true and the original creation time is not
            // copied.
            if (_settings != null)
            {
                updateFileTime = _settings.UpdateFileTimeOnSave;
            }

            // With no cache file tagData is null, so every ID3 chunk is dropped and none is
            // written.
            var tagData = File.Exists(cacheName) ? File.ReadAllBytes(cacheName) : null;
            var tempFile = Path.GetTempFileName();

            try
            {
                using (var fs = new FileStream(tempFile, FileMode.Create))
                using (var aiff = new FileStream(filename, FileMode.Open, FileAccess.Read))
                using (var writer = new BinaryWriter(fs, Encoding.ASCII, true))
                using (var reader = new BinaryReader(aiff, Encoding.ASCII, true))
                {
                    // Reads from the start of the file on disk and refreshes _formType and
                    // _validHeader for WriteFormHeader.
                    ReadFormHeader(reader);

                    if (!_validHeader)
                        throw new InvalidDataException("Not an AIFF file: " + filename);

                    WriteFormHeader(writer);

                    var hasId3Chunk = false;
                    var formEnd = FormEnd(aiff);
                    while (aiff.Position + 8 <= formEnd)
                    {
                        var header = new AiffChunkHeader();
                        header.LoadFromStream(reader);

                        if (header.Size == -1)
                            break;

                        var dataStart = aiff.Position;
                        // A chunk that claims more than the FORM holds is cut to what remains: one
                        // declaring 5000 bytes with 3000 left is copied and rewritten as 3000.
                        var available = Math.Min(header.Size, formEnd - dataStart);

                        if (IsId3Chunk(header.Header))
                        {
                            // Replace the first ID3 chunk, drop any further one
                            if (!hasId3Chunk && tagData != null)
                            {
                                WriteId3Chunk(writer, tagData);
                            }
                            // Set even when nothing is written, so later ID3 chunks are dropped
                            // and none is appended afterwards.
                            hasId3Chunk = true;
                        }
                        else
                        {
                            // Write other chunks
                            header.Size = available;
                            header.SaveToStream(writer);
                            CommonHelpers.CopyStream(aiff, fs, available);
                            if ((available & 1) == 1)
                                fs.WriteByte(0);
                        }

                        // The next header is read after the data and its pad byte, and never
                        // beyond the FORM end.
                        aiff.Position = Math.Min(dataStart + available + (available & 1), formEnd);
                    }

                    // A file without an ID3 chunk gets the new one appended after the last copied
                    // chunk.
                    if (!hasId3Chunk && tagData != null)
                    {
                        WriteId3Chunk(writer, tagData);
                    }

                    // Seek to size pos and re-write
                    var formSize = fs.Position - 8;
                    // Example: a 12-byte FORM header plus 1000 bytes of chunks gives a 1012-byte
                    // file and a stored size of 1004.
                    fs.Position = 4;
                    WriteUInt32BigEndian(writer, formSize);
                }

                // Keep the original creation time if needed
                if (!updateFileTime)
                {
                    // Only the creation time is carried over to the temp file; a failure to set it
                    // is ignored.
                    DateTime created = File.GetCreationTime(filename);
                    try
                    {
                        File.SetCreationTime(tempFile, created);
                    }
                    catch { }
                }

                // Delete existing file and rename temp file
                File.Delete(filename);
                // The original is deleted before the move, so between these two calls only the
                // temp file holds the data.
                File.Move(tempFile, filename);
            }
            catch (Exception)
            {
                // The temp file is deleted only while the original still exists; once the original
                // is gone, the temp file is the only remaining copy.
                if (File.Exists(tempFile) && File.Exists(filename))
                    File.Delete(tempFile);

                if (wasRemoved && File.Exists(filename))
                    CommonHelpers.AddReadOnlyAttribute(filename);

                throw;
            }

            // Reparses the new file so the ID3 offset, the sizes and the file time describe the
            // rewritten content.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                LoadFromStream(stream, filename);
            }

            // The read-only attribute is restored only after the reload.
            if (wasRemoved)
                CommonHelpers.AddReadOnlyAttribute(filename);
        }

        private static void WriteId3Chunk(BinaryWriter writer, byte[] tagData)
        {
            // Always written with the upper-case id, whichever case the replaced chunk used.
            var header = new AiffChunkHeader { Header = Id3Id, Size = tagData.Length };
            header.SaveToStream(writer);
            writer.Write(tagData, 0, tagData.Length);
            if ((tagData.Length & 1) == 1)
                writer.Write((byte)0);
        }

        private static int ReadInt16BigEndian(BinaryReader reader)
        {
            var b = reader.ReadBytes(2);
            // Signed 16-bit: the bytes 00 02 give 2.
            return (short)(b[0] << 8 | b[1]);
        }

        private static long ReadUInt32BigEndian(BinaryReader reader)
        {
            var b = reader.ReadBytes(4);
            // A short read throws EndOfStreamException, which AiffChunkHeader.LoadFromStream turns
            // into Size -1.
            if (b.Length < 4)
                throw new EndOfStreamException();
            // The uint cast keeps the full unsigned range: FF FF FF FE gives 4294967294 rather
            // than a negative value.
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static void WriteUInt32BigEndian(BinaryWriter writer, long value)
        {
            // Writes only the low 32 bits, most significant byte first.
            writer.Write((byte)(value >> 24));
            writer.Write((byte)(value >> 16));
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }

        // 80-bit IEEE 754 extended precision, big-endian
        private static double ReadExtended(byte[] b)
        {
            if (b.Length < 10)
                return 0;

            // A 15-bit exponent with bias 16383 and a 64-bit mantissa whose top bit is the integer
            // part.
            int exponent = (b[0] & 0x7F) << 8 | b[1];
            ulong mantissa = 0;
            for (int i = 2; i < 10; i++)
                mantissa = mantissa << 8 | b[i];

            if (exponent == 0 && mantissa == 0)
                return 0;

            // Example 44100 Hz: the bytes 40 0E AC 44 and six zeros give exponent 16398 and
            // mantissa 44100·2^48, and the scale 2^(16398-16383-63) = 2^-48 leaves 44100.
            var value = mantissa * Math.Pow(2, exponent - 16383 - 63);
            return (b[0] & 0x80) != 0 ? -value : value;
        }

        public string Version => _formType == AifcId ? "AIFC format" : "AIFF format";
        public bool IsVbr => false;
        public byte Channels => (byte)_channels;
        public bool Exists { get => _exists; set => _exists = value; }
        public int BitsPerSample => _sampleSize;
        public long FileSize => _fileSize;
        public int Bitrate
        {
            get
            {
                // sound data (less the SSND offset and block size) over the duration, else from COMM
                if (_soundDataSize > 8 && _sampleFrames > 0 && _sampleRate > 0)
                {
                    // Example: an SSND of 10,584,008 bytes holding 2,646,000 frames at 44100 Hz
                    // gives 10,584,000·8·44100/2,646,000/1000 = 1411 kbit/s.
                    return (int)((_soundDataSize - 8) * 8d * _sampleRate / _sampleFrames / 1000d);
                }
                // Example: 44100 Hz, 2 channels and 16 bits give 1411 kbit/s.
                return (int)(_sampleRate * _channels * _sampleSize / 1000d);
            }
        }
        public long Duration
        {
            get
            {
                if (_sampleRate > 0)
                {
                    // Whole seconds, truncated: 2,646,000 frames at 44100 Hz give 60.
                    return (long)(_sampleFrames / _sampleRate);
                }
                return 0;
            }
        }
        public int SampleRate => (int)Math.Round(_sampleRate);
        public string ProfileName
        {
            get
            {
                // Plain AIFF, or AIFC without a parsed compression type, reports PCM; otherwise
                // the compression name is preferred over the four-letter type.
                if (_formType != AifcId || _compressionType == null)
                    return "PCM/uncompressed";
                return string.IsNullOrEmpty(_compressionName) ? _compressionType : _compressionName;
            }
        }
        public long Filetime => _fileTime;
        public string Filetype => "AIF";
        public string Filename => _filename;
        public bool IsValid => _validHeader;

        /// <summary>
        /// An 8-byte chunk header: a four-character id and a big-endian 32-bit size that excludes
        /// the header and the pad byte.
        /// </summary>
        private struct AiffChunkHeader
        {
            public string Header;
            public long Size;

            public void LoadFromStream(BinaryReader reader)
            {
                try
                {
                    var id = reader.ReadBytes(4);
                    if (id.Length < 4)
                        throw new EndOfStreamException();
                    Header = Encoding.ASCII.GetString(id);
                    Size = ReadUInt32BigEndian(reader);
                }
                catch (EndOfStreamException)
                {
                    // -1 marks a header cut off by end of stream; every chunk loop stops on it.
                    Size = -1;
                }
            }

            public void SaveToStream(BinaryWriter writer)
            {
                // Expects a four-character id, and the size follows it big-endian.
                byte[] header = Encoding.ASCII.GetBytes(Header);
                writer.Write(header, 0, header.Length);
                WriteUInt32BigEndian(writer, Size);
            }
        }
    }
}
