/*
 * Reads and rewrites the Vorbis comment header of an Ogg file at the page level. ReadHeaders walks
 * pages from the start and reassembles the first packets of the first logical stream:
 * identification, comment and setup. Loading keeps only the comment packet, which IMAudioFile
 * parses with VorbisTag. SaveTag builds a new comment packet from the old tag plus the caller's
 * values. WriteHeaders then rebuilds the file in a temporary file, with the earlier bytes
 * unchanged, new pages for the comment and setup packets, and the later stream pages renumbered,
 * and copies it back over the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.TagFormats.Vorbis
{
    public class OggTag
    {
        /// <summary>
        /// Size of the fixed page header. Byte 26 holds the number of lacing values that follow it.
        /// </summary>
        private const int PageHeaderSize = 27;
        /// <summary>
        /// The segment count must fit in header byte 26.
        /// </summary>
        private const int MaxSegmentsPerPage = 255;
        /// <summary>
        /// Bits of header byte 5: continued packet, first page of a stream, and last page of a
        /// stream.
        /// </summary>
        private const byte FlagContinued = 0x01;
        private const byte FlagFirstPage = 0x02;
        private const byte FlagLastPage = 0x04;

        private static readonly uint[] CrcTable = CreateCrcTable();

        private readonly IIMTagSettings _settings;
        private readonly ICustomFieldMapper _customFieldMapper;

        public OggTag(IIMTagSettings settings, ICustomFieldMapper customFieldMapper)
        {
            _settings = settings;
            _customFieldMapper = customFieldMapper;
        }

        /// <summary>
        /// Null until a load finds a comment packet. After a save it holds the packet just written,
        /// including the framing byte.
        /// </summary>
        public byte[] CommentPacket { get; private set; }

        public void LoadFromStream(Stream stream, string filename)
        {
            // Cleared first so that a file without a comment header leaves it null.
            CommentPacket = null;
            var headers = ReadHeaders(stream, 2);
            if (headers != null && IsCommentPacket(headers.Packets[1]))
            {
                CommentPacket = headers.Packets[1];
            }
        }

        public void SaveTag(string filename, ITagPropertyGetter getter)
        {
            var readOnlyWasRemoved = false;
            // A read-only file is made writable only if the settings allow it, and the attribute
            // is restored in the finally block. Otherwise an IOException is thrown before the file
            // is opened.
            if (CommonHelpers.FileIsReadOnly(filename))
            {
                if (_settings != null && _settings.OverrideReadOnlyAttributeOnSave)
                {
                    readOnlyWasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                }

                if (!readOnlyWasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }

            try
            {
                // When settings are missing or ask for updated times, the file keeps the times set
                // by the write. Otherwise the times captured here are put back afterwards.
                var reuseTime = _settings == null || _settings.UpdateFileTimeOnSave;
                var fileMadeTime = File.GetCreationTime(filename);
                var fileChangedTime = File.GetLastWriteTime(filename);

                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 65536))
                {
                    // Three packets are needed because the setup packet is repacked together with
                    // the new comment packet.
                    var headers = ReadHeaders(fs, 3);
                    if (headers == null || !IsCommentPacket(headers.Packets[1]))
                    {
                        throw new InvalidDataException("No Vorbis comment header found in " + filename);
                    }

                    if (!headers.CommentStartsPage)
                    {
                        // the identification header must be alone on the first page (Vorbis I specification, appendix A.2)
                        throw new InvalidDataException("The Vorbis comment header does not start a page in " + filename);
                    }

                    // The old tag is parsed from the comment packet, skipping its identifier
                    // bytes, so that CopyNeededFields can carry fields into the new tag before the
                    // getter's values are applied.
                    var oldTag = new VorbisTag(_settings, _customFieldMapper) { IsFlac = false };
                    oldTag.LoadFromStream(new MemoryStream(headers.Packets[1]), filename, SeekOrigin.Begin,
                        VorbisConstants.VORBIS_TAG_ID.Length);

                    var newTag = new VorbisTag(_settings, _customFieldMapper) { IsFlac = false };
                    newTag.CopyNeededFields(oldTag);
                    CommonHelpers.SetTagFieldsFromGetter(getter, newTag);

                    byte[] commentPacket;
                    using (var ms = new MemoryStream())
                    {
                        newTag.SaveToStream(ms);
                        ms.WriteByte(1); // framing bit
                        commentPacket = ms.ToArray();
                    }

                    WriteHeaders(fs, headers, commentPacket);
                    // Updated only after WriteHeaders returns, so a failed write keeps the
                    // previous packet.
                    CommentPacket = commentPacket;
                }

                if (!reuseTime)
                {
                    File.SetCreationTime(filename, fileMadeTime);
                    File.SetLastWriteTime(filename, fileChangedTime);
                }
            }
            finally
            {
                if (readOnlyWasRemoved)
                {
                    CommonHelpers.AddReadOnlyAttribute(filename);
                }
            }
        }

        private void WriteHeaders(FileStream fs, OggHeaders headers, byte[] commentPacket)
        {
            // Pages from FirstCommentPage through LastPage are replaced. The new pages continue
            // numbering from the first replaced page's sequence number.
            var pages = headers.Pages;
            var first = headers.FirstCommentPage;
            var last = headers.LastPage;
            var lastPage = pages[last];
            var sequence = pages[first].Sequence;

            // Uses the configured TempPath if that folder exists, and otherwise the system temp
            // folder. The GUID gives each call its own file.
            var tempFolder = _settings != null && !string.IsNullOrEmpty(_settings.TempPath) && Directory.Exists(_settings.TempPath)
                ? _settings.TempPath
                : Path.GetTempPath();
            var tempFile = Path.Combine(tempFolder, "ogg_" + Guid.NewGuid().ToString("N") + ".tmp");

            try
            {
                using (var temp = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 65536))
                {
                    // Everything before the comment header stays as it is
                    CopyBytes(fs, 0, pages[first].Offset, temp);

                    // Pages of other streams between the headers keep their place ahead of the new pages
                    var oldPageCount = 0;
                    // Counts the replaced pages of this stream so the sequence shift can be found
                    // later.
                    for (var i = first; i <= last; i++)
                    {
                        if (pages[i].Serial == headers.Serial)
                        {
                            oldPageCount++;
                        }
                        else
                        {
                            pages[i].WriteTo(temp);
                        }
                    }

                    // Comment and setup packets, repacked
                    var segments = new List<byte>();
                    var body = new MemoryStream();
                    foreach (var packet in new[] { commentPacket, headers.Packets[2] })
                    {
                        // Lacing: a 600-byte packet gives 255, 255, 90. A length that is a
                        // multiple of 255, such as 510, gets 255, 255, 0, so the trailing value
                        // below 255 still marks the packet's end.
                        for (var n = packet.Length; n >= 255; n -= 255)
                        {
                            segments.Add(255);
                        }
                        segments.Add((byte)(packet.Length % 255));
                        body.Write(packet, 0, packet.Length);
                    }

                    // Lacing values on the old last page that come after the setup packet, meaning
                    // audio packets that shared that page.
                    var tailSegments = lastPage.Segments.Length - headers.TailSegment;
                    // Only the last-of-stream bit is carried over from the old page.
                    var lastFlag = (byte)(lastPage.Flags & FlagLastPage);
                    var data = body.ToArray();
                    var dataOffset = 0;
                    var continued = false;
                    var newPageCount = 0;
                    // Pages take at most 255 lacing values, so 300 values become pages of 255 and
                    // 45.
                    for (var s = 0; s < segments.Count; s += MaxSegmentsPerPage)
                    {
                        var count = Math.Min(MaxSegmentsPerPage, segments.Count - s);
                        var pageSegments = segments.GetRange(s, count).ToArray();
                        var pageDataLength = 0;
                        var packetEnds = false;
                        foreach (var segment in pageSegments)
                        {
                            pageDataLength += segment;
                            packetEnds |= segment < 255;
                        }

                        var flags = continued ? FlagContinued : (byte)0;
                        // The last-of-stream bit goes only on the final new page, and only when no
                        // tail page follows.
                        if (s + count == segments.Count && tailSegments == 0)
                        {
                            flags |= lastFlag;
                        }

                        // The granule is 0 when a packet ends on the page and -1 when none does.
                        // Cast to ulong, -1 is written as eight 0xFF bytes.
                        WritePage(temp, flags, packetEnds ? 0 : -1, headers.Serial, sequence++, pageSegments,
                            data, dataOffset, pageDataLength);
                        dataOffset += pageDataLength;
                        // A page ending on a 255 value leaves its packet open, so the next page
                        // gets the continued flag.
                        continued = pageSegments[count - 1] == 255;
                        newPageCount++;
                    }

                    // Audio packets that shared the page of the setup header move to a page of their own
                    if (tailSegments > 0)
                    {
                        // The tail page keeps the old page's granule. It needs no continued flag
                        // because the setup packet always ends on a value below 255.
                        var tail = new byte[tailSegments];
                        Array.Copy(lastPage.Segments, headers.TailSegment, tail, 0, tailSegments);
                        WritePage(temp, lastFlag, lastPage.Granule, headers.Serial, sequence++, tail,
                            lastPage.Body, headers.TailOffset, lastPage.Body.Length - headers.TailOffset);
                        newPageCount++;
                    }

                    // The following pages of the stream are renumbered
                    var shift = newPageCount - oldPageCount;
                    fs.Position = headers.End;
                    if (shift == 0)
                    {
                        // With no shift, the rest of the file is copied byte for byte.
                        CopyBytes(fs, headers.End, fs.Length, temp);
                    }
                    else
                    {
                        var renumber = true;
                        while (true)
                        {
                            var position = fs.Position;
                            var page = ReadPage(fs);
                            // At the first bytes that do not parse as a page, the remainder is
                            // copied raw.
                            if (page == null)
                            {
                                CopyBytes(fs, position, fs.Length, temp);
                                break;
                            }

                            if (page.Serial == headers.Serial && renumber)
                            {
                                if ((page.Flags & FlagFirstPage) != 0)
                                {
                                    // a chained stream that reuses the serial number starts its own count
                                    renumber = false;
                                }
                                else
                                {
                                    // Renumber also recomputes the page checksum.
                                    page.Renumber((uint)(page.Sequence + shift));
                                }
                            }

                            // Pages of other streams, and pages after a chained restart, are
                            // written unchanged.
                            page.WriteTo(temp);
                        }
                    }

                    temp.Position = 0;
                    fs.Position = 0;
                    temp.CopyTo(fs);
                    // SetLength trims the file when the new content is shorter than the old.
                    fs.SetLength(temp.Length);
                    fs.Flush();
                }
            }
            finally
            {
                // The temporary file is removed whether or not the rewrite succeeded.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        private static bool IsCommentPacket(byte[] packet)
        {
            // A match requires the identifier prefix plus at least eight more bytes.
            var id = Encoding.ASCII.GetBytes(VorbisConstants.VORBIS_TAG_ID);
            if (packet == null || packet.Length < id.Length + 8)
            {
                return false;
            }

            for (var i = 0; i < id.Length; i++)
            {
                if (packet[i] != id[i])
                {
                    return false;
                }
            }

            return true;
        }

        // Reads the pages from the start of the file until the first packetCount packets
        // of the first logical stream are complete
        private static OggHeaders ReadHeaders(Stream stream, int packetCount)
        {
            // Always starts at offset 0. A first page without the first-page flag makes the result
            // null.
            stream.Seek(0, SeekOrigin.Begin);
            var firstPage = ReadPage(stream);
            if (firstPage == null || (firstPage.Flags & FlagFirstPage) == 0)
            {
                return null;
            }

            var headers = new OggHeaders { Serial = firstPage.Serial, FirstCommentPage = -1 };
            var current = new MemoryStream();
            var page = firstPage;
            while (true)
            {
                // Every page is kept, including pages of other streams, so WriteHeaders can write
                // them back.
                headers.Pages.Add(page);
                if (page.Serial == headers.Serial)
                {
                    var offset = 0;
                    for (var i = 0; i < page.Segments.Length; i++)
                    {
                        // The comment packet begins at the first lacing value after the first
                        // packet ends. This is recorded once, and CommentStartsPage is true only
                        // when that value is the page's first.
                        if (headers.Packets.Count == 1 && current.Length == 0 && headers.FirstCommentPage < 0)
                        {
                            headers.FirstCommentPage = headers.Pages.Count - 1;
                            headers.CommentStartsPage = i == 0;
                        }

                        int size = page.Segments[i];
                        current.Write(page.Body, offset, size);
                        offset += size;
                        // A value below 255 ends a packet. Packets spanning several pages
                        // accumulate in current until then.
                        if (size < 255)
                        {
                            headers.Packets.Add(current.ToArray());
                            current = new MemoryStream();
                            if (headers.Packets.Count == packetCount)
                            {
                                // TailSegment is the index after the last header lacing value,
                                // TailOffset is its byte offset in the page body, and End is the
                                // stream position just after that page.
                                headers.LastPage = headers.Pages.Count - 1;
                                headers.TailSegment = i + 1;
                                headers.TailOffset = offset;
                                headers.End = stream.Position;
                                return headers;
                            }
                        }
                    }
                }

                page = ReadPage(stream);
                if (page == null)
                {
                    // If the stream ends before packetCount packets are complete, there is no
                    // usable header.
                    return null;
                }
            }
        }

        private static OggPage ReadPage(Stream stream)
        {
            var offset = stream.Position;
            var header = new byte[PageHeaderSize];
            // Requires the capture pattern "OggS" and version byte 0. A short read also gives
            // null.
            if (!ReadFully(stream, header, header.Length)
                || header[0] != 'O' || header[1] != 'g' || header[2] != 'g' || header[3] != 'S' || header[4] != 0)
            {
                return null;
            }

            // The body length is the sum of the lacing values, at most 255 × 255 bytes.
            var segments = new byte[header[26]];
            if (!ReadFully(stream, segments, segments.Length))
            {
                return null;
            }

            var bodyLength = 0;
            foreach (var segment in segments)
            {
                bodyLength += segment;
            }

            var body = new byte[bodyLength];
            if (!ReadFully(stream, body, body.Length))
            {
                return null;
            }

            return new OggPage { Offset = offset, Header = header, Segments = segments, Body = body };
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                // Read may return fewer bytes than asked, so the loop repeats until count bytes
                // arrive or the stream ends.
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }

            return true;
        }

        private static void CopyBytes(Stream source, long from, long to, Stream target)
        {
            source.Position = from;
            CommonHelpers.CopyStream(source, target, to - from);
        }

        private static void WritePage(Stream stream, byte flags, long granule, uint serial, uint sequence, byte[] segments,
            byte[] data, int dataOffset, int dataLength)
        {
            // Layout: capture pattern at 0–3, version at 4, flags at 5, granule at 6–13, serial at
            // 14–17, sequence at 18–21, checksum at 22–25, segment count at 26.
            var page = new byte[PageHeaderSize + segments.Length + dataLength];
            page[0] = (byte)'O';
            page[1] = (byte)'g';
            page[2] = (byte)'g';
            page[3] = (byte)'S';
            page[4] = 0;
            page[5] = flags;
            PutLittleEndian(page, 6, (ulong)granule, 8);
            PutLittleEndian(page, 14, serial, 4);
            PutLittleEndian(page, 18, sequence, 4);
            page[26] = (byte)segments.Length;
            Array.Copy(segments, 0, page, PageHeaderSize, segments.Length);
            Array.Copy(data, dataOffset, page, PageHeaderSize + segments.Length, dataLength);
            // The checksum is computed while bytes 22–25 of the new array are still zero, then
            // stored there.
            PutLittleEndian(page, 22, Crc(page), 4);
            stream.Write(page, 0, page.Length);
        }

        private static void PutLittleEndian(byte[] buffer, int offset, ulong value, int length)
        {
            for (var i = 0; i < length; i++)
            {
                buffer[offset + i] = (byte)(value >> (8 * i));
            }
        }

        private static ulong GetLittleEndian(byte[] buffer, int offset, int length)
        {
            ulong value = 0;
            // Reads from the highest byte down, so bytes 01 02 at offset give 0x0201.
            for (var i = length - 1; i >= 0; i--)
            {
                value = (value << 8) | buffer[offset + i];
            }

            return value;
        }

        private static uint[] CreateCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                // Table for an MSB-first CRC-32 using the polynomial 0x04C11DB7.
                var r = i << 24;
                for (var j = 0; j < 8; j++)
                {
                    r = (r & 0x80000000) != 0 ? (r << 1) ^ 0x04C11DB7 : r << 1;
                }
                table[i] = r;
            }

            return table;
        }

        // Ogg page checksum, computed with the checksum field set to zero
        private static uint Crc(byte[] page)
        {
            // Starts from 0 and has no final XOR.
            uint crc = 0;
            foreach (var b in page)
            {
                crc = (crc << 8) ^ CrcTable[((crc >> 24) ^ b) & 0xFF];
            }

            return crc;
        }

        private class OggPage
        {
            public long Offset;
            public byte[] Header;
            public byte[] Segments;
            public byte[] Body;

            /// <summary>
            /// These values are decoded from Header on each access, so Renumber's changes show up
            /// immediately.
            /// </summary>
            public byte Flags => Header[5];
            public long Granule => (long)GetLittleEndian(Header, 6, 8);
            public uint Serial => (uint)GetLittleEndian(Header, 14, 4);
            public uint Sequence => (uint)GetLittleEndian(Header, 18, 4);

            public void Renumber(uint sequence)
            {
                PutLittleEndian(Header, 18, sequence, 4);
                // The checksum field is zeroed before the CRC is taken over header, segments and
                // body. The result is stored back in Header.
                PutLittleEndian(Header, 22, 0, 4);
                var page = new byte[Header.Length + Segments.Length + Body.Length];
                Array.Copy(Header, 0, page, 0, Header.Length);
                Array.Copy(Segments, 0, page, Header.Length, Segments.Length);
                Array.Copy(Body, 0, page, Header.Length + Segments.Length, Body.Length);
                PutLittleEndian(Header, 22, Crc(page), 4);
            }

            public void WriteTo(Stream stream)
            {
                stream.Write(Header, 0, Header.Length);
                stream.Write(Segments, 0, Segments.Length);
                stream.Write(Body, 0, Body.Length);
            }
        }

        private class OggHeaders
        {
            /// <summary>
            /// Pages holds every page read up to LastPage. Packets holds the complete header
            /// packets in order.
            /// </summary>
            public readonly List<OggPage> Pages = new List<OggPage>();
            public readonly List<byte[]> Packets = new List<byte[]>();
            public uint Serial;
            public int FirstCommentPage;
            public bool CommentStartsPage;
            public int LastPage;
            public int TailSegment;
            public int TailOffset;
            public long End;
        }
    }
}
