/*
 * Static, stateless helpers for binary tag handling. They decode fixed-size and null-terminated
 * strings from a Stream as single-byte, UTF-8 or UTF-16 text, and write big-endian and sync-safe
 * 32-bit sizes. They also pick a POPM rating for the session's user, rescale and snap rating
 * values, map extensions to MIME and audio file types, and decide which tag formats a file type
 * takes. Further helpers toggle the read-only attribute and copy fields from a tag getter to a
 * setter. The stream readers advance the stream they are given, and the fixed-size readers first
 * pass their length through ClampToRemaining.
 */
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.TagFormats.ID3v2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZalreLia
{
    public static class CommonHelpers
    {
        /// <summary>
        /// True when at least one character code is above 255, beyond what the one-byte-per-char
        /// readers below can produce; an empty string gives false and a null string makes Any
        /// throw.
        /// </summary>
        public static bool ContainsUnicodeCharacter(string input)
        {
            return input.Any(c => c > 255);
        }

        /// <summary>
        /// Bits are numbered from 0 for the least significant: for b = 0x05 bits 0 and 2 are set,
        /// so GetBit(2) is true and GetBit(1) false. Bit numbers 8 to 31 always give false because
        /// the mask lies above the byte.
        /// </summary>
        public static bool GetBit(this byte b, int bitNumber)
        {
            return (b & (1 << bitNumber)) != 0;
        }

        /// <summary>
        /// Returns the first frame whose EMail equals the given name, ignoring case under invariant
        /// culture, or null if none does; with duplicates the earlier frame wins.
        /// </summary>
        private static Id3V2POPMFrame findPopmFrame(string email, List<Id3V2POPMFrame> ratings)
        {
            return ratings.FirstOrDefault(k => k.EMail.Equals(email, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Picks one rating from a list of POPM frames keyed by their EMail text. With a session,
        /// lookups run in a fixed order and the first hit wins: the forced user's name or else the
        /// active user name, each mapping of the active user, the first frame when unmatched
        /// ratings apply to the default user, the Windows Media Player entry, then the first frame.
        /// Without a session only the first frame is used. An empty list gives 0.
        /// </summary>
        public static int GetRatingFromList(this IIMTagSettings session, List<Id3V2POPMFrame> ratings)
        {
            if (session != null)
            {
                Id3V2POPMFrame popmFrame;
                // -1 means no forced user. When a forced user has no frame, the active user name
                // is not tried and the search falls through to the mappings.
                if (session.ForceRatingUserId != -1)
                {
                    popmFrame = findPopmFrame(session.UserManager.GetUserById(session.ForceRatingUserId).UserName, ratings);
                    if (popmFrame != null)
                    {
                        return popmFrame.Rating;
                    }
                }
                else
                {
                    popmFrame = findPopmFrame(session.ActiveUserName, ratings);
                    if (popmFrame != null)
                    {
                        return popmFrame.Rating;
                    }
                }

                // A negative index means the active user id was not found; substituting index 0
                // lets the mapping search still run, against the first user.
                int index = session.UserManager.GetUserIndexByUserID(session.ActiveUserId);
                if (index < 0)
                {
                    // have to get at least one
                    index = 0;
                }

                // Mappings are tried in stored order, so an earlier e-mail outranks a later one
                // when both have frames.
                var mappings = session.UserManager.GetUserByIndex(index).Mappings;
                foreach (string email in mappings)
                {
                    // try to get ratings for each mapping starting with user
                    popmFrame = findPopmFrame(email, ratings);
                    if (popmFrame != null)
                    {
                        return popmFrame.Rating;
                    }
                }

                // This comes before the Windows Media Player lookup, so for the default user with
                // ApplyUnmatchedRating set, the list's first frame wins over a Windows Media
                // Player frame further down.
                if (ratings.Count > 0 && session.ApplyUnmatchedRating && session.IsDefaultUser)
                {
                    // get the first rating we can
                    popmFrame = ratings.First();
                    return popmFrame.Rating;
                }

                // if we haven't found a rating try WMP
                popmFrame = findPopmFrame("Windows Media Player 9 Series", ratings);
                if (popmFrame != null)
                {
                    return popmFrame.Rating;
                }

                // Last resort regardless of session flags, so 0 is returned here only for an empty
                // list.
                if (ratings.Count != 0)
                {
                    popmFrame = ratings.FirstOrDefault();
                    return popmFrame.Rating;
                }
                return 0;
            }
            else
            {
                // else return the first one and don't bother with mappings
                Id3V2POPMFrame popmFrame = ratings.FirstOrDefault();
                if (popmFrame != null)
                {
                    return popmFrame.Rating;
                }
            }

            return 0;
        }

        /// <summary>
        /// Accepts only the ASCII digits '0' to '9', unlike char.IsDigit, which also accepts digits
        /// of other Unicode scripts.
        /// </summary>
        public static bool IsNumericChar(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Bytes 0 to 2 are not examined. The tag counts as empty only if every byte from index 3
        /// to the one before last is zero and the last byte is 0xFF. For arrays of up to four bytes
        /// the loop checks nothing, so only the final byte decides; an empty array throws
        /// IndexOutOfRangeException at the last-byte check.
        /// </summary>
        public static bool CheckEmptyId3V1Tag(byte[] data)
        {

            for (int i = 3; i < data.Length - 1; i++)
            {
                if (data[i] != 0)
                {
                    return false;
                }
            }

            if (data[data.Length - 1] != 0xFF)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies at most length bytes from the source's current position to dest, stopping early
        /// if the source ends. For length 150000 the requests are 65536, 65536 and 18928 bytes, and
        /// a short read just leads to another pass. A length of 0 makes one zero-byte read and
        /// stops.
        /// </summary>
        public static void CopyStream(Stream source, Stream dest, long length)
        {
            long copiedBytes = 0;
            byte[] buf = new byte[65536];
            do
            {
                long bytesLeft = length - copiedBytes;
                // Capping each request at the bytes still owed keeps the copy from consuming
                // source data beyond the requested range.
                long bytesToRead = Math.Min(bytesLeft, buf.Length);
                int readBytes = source.Read(buf, 0, (int)bytesToRead);
                if (readBytes == 0)
                {
                    // end of input stream
                    break;
                }

                dest.Write(buf, 0, readBytes);
                copiedBytes += readBytes;
            }
            while (copiedBytes < length);
        }

        /// <summary>
        /// Writes size as four bytes, most significant first, 8 bits each, using divisors 16777216,
        /// 65536, 256 and 1. For 300 the output is 00 00 01 2C, since 300 = 1×256 + 44.
        /// </summary>
        public static void WriteSize(Stream stream, int size)
        {
            int remainder = size;
            byte val;
            int divisor = 16777216;
            val = (byte)(remainder / divisor);

            // msb
            stream.WriteByte(val);
            remainder %= divisor;
            divisor /= 256;
            val = (byte)(remainder / divisor);
            stream.WriteByte(val);

            remainder %= divisor;
            divisor /= 256;
            val = (byte)(remainder / divisor);
            stream.WriteByte(val);

            remainder %= divisor;
            divisor /= 256;
            val = (byte)(remainder / divisor);
            stream.WriteByte(val);
        }

        /// <summary>
        /// Writes size in sync-safe form: four bytes, most significant first, each carrying 7 bits,
        /// using divisors 2097152, 16384, 128 and 1. Every byte stays below 0x80 while size is
        /// below 268435456. For 300 the output is 00 00 02 2C, since 300 = 2×128 + 44, against 00
        /// 00 01 2C from WriteSize.
        /// </summary>
        public static void WriteSyncSafeInteger(Stream stream, int size)
        {
            int remainder = size;
            byte val;
            int divisor = 2097152;
            val = (byte)(remainder / divisor);

            // msb
            stream.WriteByte(val);
            remainder %= divisor;
            divisor /= 128;
            val = (byte)(remainder / divisor);
            stream.WriteByte(val);

            remainder %= divisor;
            divisor /= 128;
            val = (byte)(remainder / divisor);
            stream.WriteByte(val);

            remainder %= divisor;
            divisor /= 128;
            val = (byte)(remainder / divisor);
            stream.WriteByte(val);
        }

        /// <summary>
        /// The single zero byte that GetZeroStringLength counts as 1 for the terminator.
        /// </summary>
        public static void WriteNullTermination(Stream stream)
        {
            stream.WriteByte(0);
        }

        /// <summary>
        /// Formats the length of data, not its characters, as a decimal number zero-padded to len
        /// digits: ("abc", 5) gives "00003".
        /// </summary>
        public static string ZeroPadString(string data, int len)
        {
            return string.Format("{0:D" + len + "}", data.Length);
        }

        /// <summary>
        /// Pads to at least len digits without cutting: (7, 3) gives "007", and (12345, 3) gives
        /// "12345".
        /// </summary>
        public static string ZeroPadString(int value, int len)
        {
            return string.Format("{0:D" + len + "}", value);
        }

        /// <summary>
        /// Builds text of the form YYYY-MM-DDTHH:MM:SS in stages, each needing the one before.
        /// Without a positive year the result is empty. Month and day are added only if both are
        /// positive. The time is added only when Hours is positive, so a time within the first hour
        /// of the day is dropped.
        /// </summary>
        public static string GetDateTimeStringForSave(IMDate date, bool skipEmpty = false)
        {
            string dateString = string.Empty;

            if (date.Year > 0)
            {
                dateString += string.Format("{0:D4}", date.Year);
                if (date.Month > 0 && date.Day > 0)
                {
                    dateString += string.Format("-{0:D2}-{1:D2}", date.Month, date.Day);
                    if (date.Hours > 0)
                    {
                        dateString += string.Format("T{0:D2}:{1:D2}:{2:D2}", date.Hours, date.Minutes, date.Seconds);
                    }
                }
            }

            return dateString;
        }

        /// <summary>
        /// Keeps every character except U+0000, in order, so "A\0B\0" becomes "AB"; a null string
        /// throws when Length is read.
        /// </summary>
        public static string ExtendedNullReplace(this string data)
        {
            // sometimes we get a mash of windows unicode primative and standard
            // we'll just delete the offending nulls who are putative valid unicodes
            StringBuilder sb = new StringBuilder();
            int len = data.Length;
            for (int i = 0; i < len; i++)
            {
                char c = data[i];
                if (c != 0)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// On a seekable stream, shrinks length to the bytes left after the current position, never
        /// below 0: Length 100, Position 90 and length 20 give 10. A non-seekable stream gets
        /// length back unchanged, and so does a negative length.
        /// </summary>
        private static int ClampToRemaining(Stream stream, int length)
        {
            if (stream.CanSeek)
            {
                long remaining = Math.Max(0, stream.Length - stream.Position);
                if (length > remaining)
                {
                    return (int)remaining;
                }
            }

            return length;
        }

        /// <summary>
        /// Turns each byte into the char with the same code (0 to 255) without decoding, so one
        /// byte always yields one char. The count Read returns is not checked, so any positions it
        /// leaves unfilled stay zero and come back as '\0'. A negative length returns an empty
        /// string without reading.
        /// </summary>
        public static string GetFixedSizeString(this Stream stream, int length)
        {
            if (length < 0)
            {
                return string.Empty;
            }

            length = ClampToRemaining(stream, length);
            byte[] tmp = new byte[length];
            stream.Read(tmp, 0, length);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                sb.Append((char)tmp[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same clamping as GetFixedSizeString, but the buffer is decoded as UTF-8, so a multi-byte
        /// sequence yields one character and malformed bytes become U+FFFD; zero bytes stay in the
        /// result as '\0'.
        /// </summary>
        public static string GetFixedSizeStringUtf8(Stream stream, int length)
        {
            if (length < 0)
            {
                return string.Empty;
            }

            length = ClampToRemaining(stream, length);
            byte[] tmp = new byte[length];
            stream.Read(tmp, 0, length);
            return Encoding.UTF8.GetString(tmp);
        }

        /// <summary>
        /// Reads byte by byte until a zero byte is consumed or Position reaches Length, leaving the
        /// stream just after the terminator. Each byte becomes the char with the same code. The
        /// terminator and any trailing spaces are trimmed, so "ab \0" gives "ab". Position and
        /// Length are read on every step, which requires a seekable stream.
        /// </summary>
        public static string GetNullTerminatedString(Stream stream)
        {
            char[] ti = new char[] { '\0', ' ' };
            StringBuilder data = new StringBuilder();
            byte tmp = 0xFF;
            while (tmp != 0)
            {
                tmp = (byte)stream.ReadByte();
                data.Append((char)tmp);
                if (stream.Position == stream.Length)
                {
                    break;
                }
            }
            return data.ToString().TrimEnd(ti);
        }

        /// <summary>
        /// Same stopping rule as GetNullTerminatedString, but the bytes are collected first and
        /// decoded as UTF-8 in one go, so multi-byte characters stay whole; trailing NULs and
        /// spaces are trimmed afterwards.
        /// </summary>
        public static string GetNullTerminatedStringUtf8(Stream stream)
        {
            char[] ti = new char[] { '\0', ' ' };
            var data = new List<byte>();
            byte tmp = 0xFF;
            while (tmp != 0)
            {
                tmp = (byte)stream.ReadByte();
                data.Add(tmp);
                if (stream.Position == stream.Length)
                {
                    break;
                }
            }
            return Encoding.UTF8.GetString(data.ToArray()).TrimEnd(ti);
        }

        /// <summary>
        /// Byte size of data as a single-byte null-terminated string: its char count plus one for
        /// the terminator, so "abc" gives 4, while "" and "\0" both count as just the terminator,
        /// 1.
        /// </summary>
        public static int GetZeroStringLength(string data)
        {
            if (data == "\0" || data == string.Empty)
            {
                return 1;
            }

            return 1 + data.Length;
        }

        /// <summary>
        /// Counts UTF-8 bytes rather than chars, plus one terminator: "é" gives 3 here but 2 from
        /// GetZeroStringLength.
        /// </summary>
        public static int GetZeroStringLengthUtf8(string data)
        {
            if (data == "\0" || data == string.Empty)
            {
                return 1;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return 1 + bytes.Length;
        }

        /// <summary>
        /// Reads length bytes as UTF-16 little-endian text. Only when the data starts with FF FE is
        /// that mark dropped and the text cut at the first two-byte unit whose even-offset byte is
        /// zero: FF FE 41 00 42 00 00 00 gives "AB". Without the mark, the whole buffer is decoded
        /// and NUL characters stay in the result.
        /// </summary>
        public static string GetFixedSizeStringUnicode(Stream stream, int length)
        {
            if (length < 0)
            {
                return string.Empty;
            }

            length = ClampToRemaining(stream, length);
            byte[] tmp = new byte[length];
            stream.Read(tmp, 0, length);
            if (tmp.Length >= 2 && tmp[0] == 0xFF && tmp[1] == 0xFE)
            {
                // trim off byte order marker
                byte[] correctLength = new byte[tmp.Length - 2];
                for (int i = 0; i < tmp.Length - 2; i++)
                {
                    correctLength[i] = tmp[i + 2];
                }

                // find first null
                for (int i = 0; i < correctLength.Length / 2; i++)
                {
                    // i counts characters and idx is the byte offset of that character's first
                    // byte, so Substring(0, i) keeps exactly the characters before it.
                    int idx = i * 2;
                    if (correctLength[idx] == 0)
                    {
                        return Encoding.Unicode.GetString(correctLength).Substring(0, i);
                    }
                }

                return Encoding.Unicode.GetString(correctLength);
            }

            return Encoding.Unicode.GetString(tmp);
        }

        /// <summary>
        /// Same read and byte order mark removal as GetFixedSizeStringUnicode, but without the cut
        /// at the first zero unit, so NUL characters remain in the returned text.
        /// </summary>
        public static string GetFixedSizeStringUnicodeReplaceNullsWithBr(Stream stream, int length)
        {
            if (length < 0)
            {
                return string.Empty;
            }

            length = ClampToRemaining(stream, length);
            byte[] tmp = new byte[length];
            stream.Read(tmp, 0, length);
            if (tmp.Length >= 2 && tmp[0] == 0xFF && tmp[1] == 0xFE)
            {
                // trim off byte order marker
                byte[] correctLength = new byte[tmp.Length - 2];
                for (int i = 0; i < tmp.Length - 2; i++)
                {
                    correctLength[i] = tmp[i + 2];
                }

                return Encoding.Unicode.GetString(correctLength);
            }

            return Encoding.Unicode.GetString(tmp);
        }

        /// <summary>
        /// Returns data unchanged unless it contains a character with code 1 to 31, such as tab,
        /// line feed or carriage return, in which case the whole value becomes empty; code 0 is not
        /// checked, so NULs pass.
        /// </summary>
        public static string ValidateString(string data)
        {
            // check for control characters
            for (int i = 1; i < 32; i++)
            {
                if (data.IndexOf((char)i) != -1)
                {
                    return string.Empty;
                }
            }
            return data;
        }

        /// <summary>
        /// length includes the two marker bytes, which are always consumed first. FF FE selects
        /// little-endian, FE FF big-endian, and anything else returns an empty string. The rest is
        /// clamped and halved into a char count, so length 10 reads 8 bytes as 4 chars. A length
        /// below 2 gives 0 chars.
        /// </summary>
        public static string GetFixedSizeUnicodeStringWithEndianCheck(Stream stream, int length)
        {
            int usedlength = length - 2;
            int b1 = stream.ReadByte();
            int b2 = stream.ReadByte();
            bool be = b1 == 0xFE && b2 == 0xFF;
            usedlength = Math.Max(0, ClampToRemaining(stream, usedlength));
            if (b1 == 0xFF && b2 == 0xFE)
            {
                usedlength /= 2;
                // leaveOpen is true, so disposing the reader leaves the caller's stream open.
                using (BinaryReader br = new BinaryReader(stream, Encoding.Unicode, true))
                {
                    char[] tmp = br.ReadChars(usedlength);
                    StringBuilder sb = new StringBuilder();
                    foreach (char c in tmp)
                    {
                        sb.Append(c);
                    }

                    return sb.ToString();
                }
            }
            else if (be)
            {
                usedlength /= 2;
                using (BinaryReader br = new BinaryReader(stream, Encoding.BigEndianUnicode, true))
                {
                    char[] tmp = br.ReadChars(usedlength);
                    StringBuilder sb = new StringBuilder();
                    foreach (char c in tmp)
                    {
                        sb.Append(c);
                    }

                    return sb.ToString();
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Skips two bytes unchecked as a byte order mark, then reads UTF-16 little-endian
        /// characters until a NUL has been read, and removes all NULs from the result. An
        /// ArgumentException from decoding ends the string with what was read so far. Reaching the
        /// end of the stream first raises EndOfStreamException from ReadChar, which is not caught
        /// here.
        /// </summary>
        public static string GetNullTerminatedStringUnicode(Stream stream)
        {
            stream.Position += 2;
            char b = (char)0xFF;
            StringBuilder sb = new StringBuilder();
            using (BinaryReader br = new BinaryReader(stream, Encoding.Unicode, true))
            {
                while (b != 0)
                {
                    try
                    {
                        b = br.ReadChar();
                        sb.Append(b);
                    }
                    catch (ArgumentException)
                    {
                        // some weird NUL unicode
                        break;
                    }
                }
            }

            return sb.ToString().Replace("\0", string.Empty);
        }

        /// <summary>
        /// Byte size of data as UTF-16 with a byte order mark: its UTF-16 byte count, plus 2 for
        /// the mark unless data already starts with U+FEFF, plus 2 more when nullTerminated. "AB"
        /// gives 4 + 2 = 6, or 8 when null-terminated; an empty string gives 2, or 4.
        /// </summary>
        public static int GetLengthOfUnicodeBOMString(this string data, bool nullTerminated = false)
        {
            // the double null string/byte array will have a 65279 byte order mark
            byte[] utf16Bytes = Encoding.Unicode.GetBytes(data);
            int taggerStringLength = utf16Bytes.Length;
            if (utf16Bytes.Length > 1)
            {
                if (!(utf16Bytes[0] == 0xFF && utf16Bytes[1] == 0xFE))
                {
                    taggerStringLength += 2;
                }
            }
            else if (string.IsNullOrEmpty(data))
            {
                taggerStringLength = 2;
            }

            if (nullTerminated)
            {
                taggerStringLength += 2;
            }

            return taggerStringLength;
        }

        /// <summary>
        /// Undefined and any value without a case give an empty label.
        /// </summary>
        public static string RemapQuality(this TrackQuality quality)
        {
            switch (quality)
            {
                case TrackQuality.ExcellentCopy:
                    return "Excellent copy";
                case TrackQuality.VeryGoodCopy:
                    return "Very good copy";
                case TrackQuality.GoodCopy:
                    return "Good copy";
                case TrackQuality.FairCopy:
                    return "Fair copy";
                case TrackQuality.PoorCopy:
                    return "Poor copy";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The cast goes through byte, so in the default unchecked context only the low 8 bits
        /// count: "2" and "258" both give 2. A number without a named member is still returned.
        /// Unparsable text gives Undefined.
        /// </summary>
        public static TrackQuality GetTrackQuality(string quality)
        {
            int i = 0;
            if (int.TryParse(quality, out i))
            {
                return (TrackQuality)(byte)i;
            }
            return TrackQuality.Undefined;
        }

        /// <summary>
        /// Rescales a 0 to 5 rating to the byte scale in steps of 51: "3" gives "153" and "5" gives
        /// "255". Anything else, such as "6", "-1" or non-numeric text, gives "0".
        /// </summary>
        public static string UpsizeSmallRating(this string rating)
        {
            byte br;
            if(byte.TryParse(rating, out br))
            {
                switch (br)
                {
                    case 0:
                        return 0.ToString();
                    case 1:
                        return 51.ToString();
                    case 2:
                        return 102.ToString();
                    case 3:
                        return 153.ToString();
                    case 4:
                        return 204.ToString();
                    case 5:
                        return 255.ToString();
                }
            }

            return 0.ToString();
        }

        /// <summary>
        /// Case-insensitive ordinal comparison against each entry of PictureTagTypes.PictureTypes;
        /// no match gives false.
        /// </summary>
        public static bool IsPicture(string value)
        {
            bool found = false;
            foreach (var item in PictureTagTypes.PictureTypes)
            {
                if (string.Equals(item, value, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Lowercases the extension and drops one leading dot, so ".PNG" and "png" both give
        /// "image/png". "jpg" and "jpeg" get different strings. Unlisted extensions give an empty
        /// string, and a null extension throws on ToLower.
        /// </summary>
        public static string GetMIMETypeFromExtension(string ext)
        {
            string mimeType;
            string cext = ext.ToLower();
            if (cext.StartsWith("."))
            {
                cext = cext.Substring(1);
            }

            switch (cext)
            {
                case "jpeg":
                    mimeType = "image/jpeg";
                    break;
                case "jpg":
                    mimeType = "image/jpg";
                    break;
                case "bmp":
                    mimeType = "image/bmp";
                    break;
                case "png":
                    mimeType = "image/png";
                    break;
                case "gif":
                    mimeType = "image/gif";
                    break;
                case "ico":
                    mimeType = "image/ico";
                    break;
                default:
                    mimeType = string.Empty;
                    break;
            }

            return mimeType;
        }

        /// <summary>
        /// Uses the last extension in upper case, so "Song.m4b" gives MP4. A null or empty name, a
        /// name without an extension, and any unlisted extension give UNKNOWN.
        /// </summary>
        public static AudioFileTypes ActiveFileTypeFromFilename(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return AudioFileTypes.UNKNOWN;
            }

            switch (Path.GetExtension(filename).ToUpper())
            {
                case ".MP3":
                case ".MP2":
                    return AudioFileTypes.MP3;
                case ".MPC":
                case ".MP+":
                    return AudioFileTypes.MPC;
                case ".WMA":
                    return AudioFileTypes.WMA;
                case ".APE":
                    return AudioFileTypes.APE;
                case ".FLAC":
                case ".FLA":
                    return AudioFileTypes.FLAC;
                case ".OGG":
                    return AudioFileTypes.OGG;
                case ".ID32":
                    return AudioFileTypes.ID32;
                case ".L3":
                    return AudioFileTypes.L3;
                case ".M4A":
                case ".MP4":
                case ".M4B":
                case ".M4P":
                    return AudioFileTypes.MP4;
                case ".AAC":
                    return AudioFileTypes.AAC;
                case ".WAV":
                case ".WAVE":
                    return AudioFileTypes.WAV;
                case ".WV":
                case ".WVC":
                    return AudioFileTypes.WV;
                case ".AIF":
                case ".AIFF":
                case ".AIFC":
                    return AudioFileTypes.AIF;
                default:
                    return AudioFileTypes.UNKNOWN;

            }
        }

        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        private static bool IsInTheRange(int start, int end, int val)
        {
            if (val >= start && val <= end)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps a rating up to the nearest of the ten steps 25, 51, 76, 102, 127, 153, 178, 204,
        /// 229 and 255: exact steps stay, 26 gives 51 and 60 gives 76. The explicit cases catch
        /// exact steps before the inclusive ranges, which share their end points. Every value from
        /// 1 to 255 falls in some range, so 0 comes back only for 0.
        /// </summary>
        public static int CorrectRatingBounds(this byte rating)
        {
            switch (rating)
            {
                case 25:
                    return rating;
                case 51:
                    return rating;
                case 76:
                    return rating;
                case 102:
                    return rating;
                case 127:
                    return rating;
                case 153:
                    return rating;
                case 178:
                    return rating;
                case 204:
                    return rating;
                case 229:
                    return rating;
                case 255:
                    return rating;
                default:
                    if (IsInTheRange(1, 25, rating))
                    {
                        return 25;
                    }
                    if (IsInTheRange(25, 51, rating))
                    {
                        return 51;
                    }
                    if (IsInTheRange(51, 76, rating))
                    {
                        return 76;
                    }
                    if (IsInTheRange(76, 102, rating))
                    {
                        return 102;
                    }
                    if (IsInTheRange(102, 127, rating))
                    {
                        return 127;
                    }
                    if (IsInTheRange(127, 153, rating))
                    {
                        return 153;
                    }
                    if (IsInTheRange(153, 178, rating))
                    {
                        return 178;
                    }
                    if (IsInTheRange(178, 204, rating))
                    {
                        return 204;
                    }
                    if (IsInTheRange(204, 229, rating))
                    {
                        return 229;
                    }
                    if (IsInTheRange(229, 255, rating))
                    {
                        return 255;
                    }

                    return 0;
            }
        }

        /// <summary>
        /// Only MP3 and ID32 count as taking ID3v2 tags.
        /// </summary>
        public static bool SupportsId3V2(AudioFileTypes fileType)
        {
            if (fileType == AudioFileTypes.MP3 ||
                fileType == AudioFileTypes.ID32)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only MP3 and L3 count as taking Lyrics3 v2 tags.
        /// </summary>
        public static bool SupportsLyrics3V2(AudioFileTypes fileType)
        {
            if (fileType == AudioFileTypes.MP3 ||
                fileType == AudioFileTypes.L3)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only FLAC and OGG count as taking Vorbis comments.
        /// </summary>
        public static bool SupportsVorbis(AudioFileTypes fileType)
        {
            if (fileType == AudioFileTypes.FLAC ||
                fileType == AudioFileTypes.OGG)
            {
                return true;
            }

            return false;
        }

        public static bool SupportsApev2(AudioFileTypes fileType)
        {
            switch (fileType)
            {
                case AudioFileTypes.AAC:
                case AudioFileTypes.WV:
                case AudioFileTypes.APE:
                case AudioFileTypes.MP3:
                case AudioFileTypes.MPC:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same set as SupportsApev2 with FLAC added.
        /// </summary>
        public static bool SupportsId3V1(AudioFileTypes fileType)
        {
            switch (fileType)
            {
                case AudioFileTypes.AAC:
                case AudioFileTypes.APE:
                case AudioFileTypes.FLAC:
                case AudioFileTypes.MP3:
                case AudioFileTypes.MPC:
                case AudioFileTypes.WV:
                    return true;
                default:
                    return false;
            }
        }

        public static bool FileIsReadOnly(string filename)
        {
            FileInfo fInfo = new FileInfo(filename);
            return fInfo.IsReadOnly;
        }

        /// <summary>
        /// Clears only the ReadOnly flag and keeps the other attributes, then checks again, so true
        /// means the file really is writable now.
        /// </summary>
        public static bool RemoveReadOnlyAttribute(string filename)
        {
            FileAttributes attr = File.GetAttributes(filename);
            if (attr.HasFlag(FileAttributes.ReadOnly))
            {
                File.SetAttributes(filename, attr & ~FileAttributes.ReadOnly);
            }

            return !FileIsReadOnly(filename);
        }

        /// <summary>
        /// Adds ReadOnly while keeping the other attributes, and writes them even if the flag was
        /// already set.
        /// </summary>
        public static void AddReadOnlyAttribute(string filename)
        {
            FileAttributes attr = File.GetAttributes(filename);
            File.SetAttributes(filename, attr | FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Copies each listed field from getter to setter, one setter call per field, in this
        /// order. CD and track values come in as separate current and total values and go out as
        /// one IMTrackNumber each. Ratings goes to SetRating. If a call throws, the fields set
        /// before it keep their new values.
        /// </summary>
        public static void SetTagFieldsFromGetter(ITagPropertyGetter getter, ITagPropertySetter setter)
        {
            setter.SetAccurateRipId(getter.AccurateRipId);
            setter.SetAcoustId(getter.AcoustId);
            setter.SetAcoustIdFingerprint(getter.AcoustIdFingerprint);
            setter.SetAlbum(getter.Album);
            setter.SetAlbumArtist(getter.AlbumArtist);
            setter.SetAlbumArtistSortOrder(getter.AlbumArtistSortOrder);
            setter.SetAlbumSortOrder(getter.AlbumSortOrder);
            setter.SetAlbumSubtitle(getter.AlbumSubtitle);
            setter.SetAlbumversion(getter.Albumversion);
            setter.SetArtist(getter.Artist);
            setter.SetArtistSortOrder(getter.ArtistSortOrder);
            setter.SetArtistUrl(getter.ArtistUrl);
            setter.SetAudioFileUrl(getter.AudioFileUrl);
            setter.SetBandOrchestra(getter.BandOrchestra);
            setter.SetBiography(getter.Biography);
            setter.SetBpm(getter.Bpm);
            // SetCD takes one combined value, so CurrentCd and TotalCds are packed together here.
            var cd = new Abstractions.Structs.IMTrackNumber()
            {
                Current = getter.CurrentCd,
                Total = getter.TotalCds
            };
            setter.SetCD(cd);
            setter.SetCatalogNumber(getter.CatalogNumber);
            setter.SetComment(getter.Comment);
            setter.SetCommercialUrl(getter.CommercialUrl);
            setter.SetComposer(getter.Composer);
            setter.SetConductor(getter.Conductor);
            setter.SetContentGroupDescription(getter.ContentGroupDescription);
            setter.SetCopyright(getter.Copyright);
            setter.SetCustomTagField1(getter.CustomTagField1);
            setter.SetCustomTagField2(getter.CustomTagField2);
            setter.SetCustomTagField3(getter.CustomTagField3);
            setter.SetCustomTagField4(getter.CustomTagField4);
            setter.SetCustomTagField5(getter.CustomTagField5);
            setter.SetCustomTagField6(getter.CustomTagField6);
            setter.SetCustomTagField7(getter.CustomTagField7);
            setter.SetCustomTagField8(getter.CustomTagField8);
            setter.SetCustomTagField9(getter.CustomTagField9);
            setter.SetCustomTagField10(getter.CustomTagField10);
            setter.SetEncodedBy(getter.EncodedBy);
            setter.SetGenre(getter.Genre);
            setter.SetISRC(getter.ISRC);
            setter.SetInitialKey(getter.InitialKey);
            setter.SetInvolvedPeoples(getter.InvolvedPeoples);
            setter.SetLanguage(getter.Language);
            setter.SetLyricist(getter.Lyricist);
            setter.SetLyrics(getter.Lyrics);
            setter.SetMedia(getter.Media);
            setter.SetMood(getter.Mood);
            setter.SetMultipleArtists(getter.MultipleArtists);
            setter.SetMusicBrainzAlbumId(getter.MusicBrainzAlbumId);
            setter.SetMusicBrainzArtistId(getter.MusicBrainzArtistId);
            setter.SetMusicBrainzRecordingId(getter.MusicBrainzRecordingId);
            setter.SetDiscogsReleaseId(getter.DiscogsReleaseId);
            setter.SetDiscogsArtistId(getter.DiscogsArtistId);
            setter.SetMusicianCreditsList(getter.MusicianCreditsList);
            setter.SetObscure(getter.Obscure);
            setter.SetOriginalArtist(getter.OriginalArtist);
            setter.SetOriginalFilename(getter.OriginalFilename);
            setter.SetOriginalLyricist(getter.OriginalLyricist);
            setter.SetOriginalRecordingDate(getter.OriginalRecordingDate);
            setter.SetOriginalTitle(getter.OriginalTitle);
            setter.SetOwner(getter.Owner);
            setter.SetPartOfSeries(getter.PartOfSeries);
            setter.SetPictures(getter.Pictures);
            setter.SetPreference(getter.Preference);
            setter.SetProducedNotice(getter.ProducedNotice);
            setter.SetPublisher(getter.Publisher);
            setter.SetPublisherUrl(getter.PublisherUrl);
            setter.SetPuid(getter.Puid);
            setter.SetQuality(getter.Quality);
            setter.SetRadioStationUrl(getter.RadioStationUrl);
            setter.SetRating(getter.Ratings);
            setter.SetRecordingDate(getter.RecordingDate);
            setter.SetReleaseDate(getter.ReleaseDate);
            setter.SetReleaseType(getter.ReleaseType);
            setter.SetRemix(getter.Remix);
            setter.SetSituation(getter.Situation);
            setter.SetSoftwareSettings(getter.SoftwareSettings);
            setter.SetStudio(getter.Studio);
            setter.SetSubtitle(getter.Subtitle);
            setter.SetSubtracks(getter.Subtracks);
            setter.SetTaggingTime(getter.TaggingTime);
            setter.SetTempo(getter.Tempo);
            setter.SetTitle(getter.Title);
            setter.SetTitleSortOrder(getter.TitleSortOrder);
            // Same packing for the track: CurrentTrack and TotalTracks go to SetTrack as one
            // value.
            var track = new Abstractions.Structs.IMTrackNumber()
            {
                Current = getter.CurrentTrack,
                Total = getter.TotalTracks
            };
            setter.SetTrack(track);
        }
    }
}
