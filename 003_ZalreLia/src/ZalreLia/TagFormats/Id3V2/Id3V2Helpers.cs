/*
 * Static helpers for ID3v2 tags: they encode strings to bytes with matching length functions, read
 * four-byte sizes from a stream, undo unsynchronization, and map encoding codes, genres, quality
 * strings and rating bytes to other forms. WriteEncodedString and LengthOfASCIIString treat a
 * leading '?' the same way, so written and computed sizes agree. Each size reader consumes four
 * bytes from the stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.TagFormats
{
    public static class Id3V2Helpers
    {
        /// <summary>
        /// Writes the text with no terminator. ASCII uses ISO-8859-1 and drops a leading '?' byte,
        /// and UTF8 writes the raw bytes. Unicode writes UTF-16 little-endian behind an FF FE BOM,
        /// and the BOM is the only output for empty text. Undefined writes nothing.
        /// </summary>
        public static void WriteEncodedString(Stream stream, String data, Id3V2TextEncoding encoding)
        {
            switch (encoding)
            {
                case Id3V2TextEncoding.ASCII:
                    Byte[] bytesA = Encoding.GetEncoding("ISO-8859-1").GetBytes(data);
                    if (bytesA.Length == 0) return;
                    if (bytesA.Length != 0 && bytesA[0]=='?')
                    {
                        byte[] clone = Enumerable.Skip(bytesA, 1).Take(bytesA.Length-1).ToArray();
                        stream.Write(clone, 0, clone.Length);
                        return;
                    }
                    stream.Write(bytesA, 0, bytesA.Length);
                    return;
                case Id3V2TextEncoding.UTF8:
                    Byte[] bytesU = Encoding.UTF8.GetBytes(data);
                    if (bytesU.Length == 0) return;
                    stream.Write(bytesU, 0, bytesU.Length);
                    return;
                case Id3V2TextEncoding.Unicode:
                    Byte[] bytes = Encoding.Unicode.GetBytes(data);
                    if (bytes.Length == 0)
                    {
                        var l = Encoding.Unicode.GetPreamble();
                        stream.Write(l, 0, l.Length);
                        return;
                    }
                    
                    // Non-empty UTF-16 output has at least two bytes; no extra BOM is added when
                    // the text already starts with U+FEFF, whose bytes are FF FE.
                    if (bytes[0] != 0xFF || bytes[1] != 0xFE)
                    {
                        var l = Encoding.Unicode.GetPreamble();
                        stream.Write(l, 0, l.Length);
                    }
                    stream.Write(bytes, 0, bytes.Length);
                    return;
            }
        }

        /// <summary>
        /// Adds one zero byte for ASCII and UTF8 and two for Unicode; any other encoding gets no
        /// terminator.
        /// </summary>
        public static void WriteEncodedStringNullTerminated(Stream stream,String data, Id3V2TextEncoding encoding)
        {
            WriteEncodedString(stream, data, encoding);
            switch (encoding)
            {
                case Id3V2TextEncoding.ASCII:
                case Id3V2TextEncoding.UTF8:
                    stream.WriteByte(0);
                    return;
                case Id3V2TextEncoding.Unicode:
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    return;
            }
        }

        /// <summary>
        /// Counts chars rather than bytes, and subtracts one when the encoded text starts with '?',
        /// matching the byte WriteEncodedString drops.
        /// </summary>
        public static int LengthOfASCIIString(String data)
        {
            Byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(data);
            if (bytes.Length != 0 && bytes[0] == '?') return data.Length - 1;
            return data.Length;
        }

        public static int LengthOfUtf8String(String data)
        {
            return Encoding.UTF8.GetBytes(data).Length;
        }

        /// <summary>
        /// Each byte carries 7 bits: 00 00 02 01 gives 2*128 + 1 = 257.
        /// </summary>
        public static int ConvertToSyncSafeInteger(Byte[] data)
        {
            return ((data[0] * 0x200000) + (data[1] * 0x4000) + (data[2] * 0x80) + data[3]);
        }

        /// <summary>
        /// Combines the four bytes as a big-endian value with 8 bits per byte: 00 00 02 01 gives
        /// 2*256 + 1 = 513.
        /// </summary>
        public static int GetSyncSafeInteger(byte[] data)
        {
            return ((data[0] * 0x1000000) + (data[1] * 0x10000) + (data[2] * 0x100) + data[3]);
        }


        /// <summary>
        /// Bytes 0, 1 and 3 map to ASCII, Unicode and UTF8; 2 and every other value give Undefined.
        /// </summary>
        public static Id3V2TextEncoding GetTextEncoding(byte b)
        {
            switch (b)
            {
                case 0: return Id3V2TextEncoding.ASCII;
                case 1: return Id3V2TextEncoding.Unicode;
                case 3: return Id3V2TextEncoding.UTF8;
            }
            return Id3V2TextEncoding.Undefined;
        }

        public static String MapMedia(String data)
        {
            return data;
        }

        /// <summary>
        /// Matches are exact and case-sensitive; any other text, including null, maps to Bad.
        /// </summary>
        public static TrackQuality MapQuality(String data)
        {
            if (String.Equals(data, "Excellent copy")) return TrackQuality.Excellent;
            if (String.Equals(data, "Very good copy")) return TrackQuality.VeryGood;
            if (String.Equals(data, "Good copy")) return TrackQuality.Good;
            if (String.Equals(data, "Fair copy")) return TrackQuality.Fair;
            if (String.Equals(data, "Poor copy")) return TrackQuality.Poor;
            return TrackQuality.Bad;
        }

        /// <summary>
        /// Expands parenthesised genre references into a comma-separated list: numeric ids become
        /// names from Id3V1GenreObject and other ids are kept as text. Text after the last ')' is
        /// appended unless it repeats the list: "(17)Foo" gives "&lt;name of 17&gt;, Foo" and
        /// "(Foo)Foo" gives "Foo". Text not starting with '(' comes back trimmed. genre must be
        /// non-empty, since genre[0] is read.
        /// </summary>
        public static string TranslateGenre(string genre)
        {
            Id3V1GenreObject genreObject = new Id3V1GenreObject();
            StringBuilder newGenre = new StringBuilder();
            string tempGenre = genre;
            if (genre[0] == '(')
            {
                while (tempGenre.IndexOf('(') != -1)
                {
                    tempGenre = tempGenre.Substring(1);
                    int gr = tempGenre.IndexOf(')');
                    if (gr != -1)
                    {
                        string id = tempGenre.Substring(0, gr);
                        int identifier = -1;
                        if (Int32.TryParse(id, out identifier))
                        {
                            newGenre.Append(genreObject.Genre((byte)identifier) + ", ");
                        }
                        else
                        {
                            newGenre.Append(id + ", ");
                        }
                        tempGenre = tempGenre.Substring(gr + 1);
                    }
                    else
                    {
                        newGenre.Append(tempGenre + ", ");
                        break;
                    }
                }
            }
            else
            {
                newGenre.Append(tempGenre);
                tempGenre = string.Empty;
            }

            var result = newGenre.ToString();
            // Leftover text is compared with the list stripped of commas and outer spaces, so a
            // trailer that repeats a single entry replaces the list instead of doubling it.
            if (!string.IsNullOrEmpty(tempGenre))
            {
                string res = result.Replace(",", "");
                res = res.Trim();
                if (res != tempGenre)
                {
                    result += tempGenre + ", ";
                }
                else
                {
                    result = tempGenre;
                }
            }

            result = result.Trim();
            // Removes the comma left by the final ", " separator after trimming.
            if (genre[0] == '(' && result[result.Length-1] == ',')
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }
        /// <summary>
        /// Keys beginning with X, Y or Z count as experimental; key must be non-empty.
        /// </summary>
        public static bool IsExperimentalFrame(string key)
        {
            // Is this frame an experimental frame?
            if (key[0] == 'X' || key[0] == 'Y' || key[0] == 'Z')
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Joins the decimal values of the first four bytes with no separator: 0, 0, 2, 1 gives
        /// "0021".
        /// </summary>
        private static string dataToString(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int t = 0; t < 4; t++)
            {
                sb.Append(data[t]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Reads four bytes, advancing the stream, and returns their 7-bit-per-byte value along
        /// with their text form.
        /// </summary>
        public static int GetId3V2SyncSafeSizeFromStream(Stream stream, out string asString)
        {
            byte[] data = new byte[4];
            stream.Read(data, 0, 4);
            asString = dataToString(data);
            return ConvertToSyncSafeInteger(data);
        }
        /// <summary>
        /// Reads four bytes, advancing the stream, and returns their 8-bit-per-byte value along
        /// with their text form.
        /// </summary>
        public static int GetId3V2SizeFromStream(Stream stream, out string asString)
        {
            byte[] data = new byte[4];
            stream.Read(data, 0, 4);
            asString = dataToString(data);
            return GetSyncSafeInteger(data);
        }
        public static int GetId3V2SizeFromStream(Stream stream)
        {
            byte[] data = new byte[4];
            stream.Read(data, 0, 4);
            return GetSyncSafeInteger(data);
        }
        /// <summary>
        /// True only for exactly four chars that are letters or digits; Char.IsLetterOrDigit also
        /// accepts non-ASCII letters and digits.
        /// </summary>
        public static bool IsValidId3V2Key(String key)
        {
            if (key.Length != 4) return false;
            return (Char.IsLetterOrDigit(key[0]) &&
                    Char.IsLetterOrDigit(key[1]) &&
                    Char.IsLetterOrDigit(key[2]) &&
                    Char.IsLetterOrDigit(key[3]));
        }
        /// <summary>
        /// Reverses the unsynchronization of the data.
        /// </summary>
        public static byte[] UnsynchronizeData(byte[] data, out long newSize)
        {
            // Copies each byte but skips a 0x00 right after 0xFF: FF 00 E0 becomes FF E0, and FF
            // 00 00 becomes FF 00. A final byte with no successor is always copied.
            MemoryStream strm = new MemoryStream();
            int t = 0;
            for (; t < data.Length; t++)
            {
                byte b = data[t];
                if (t < data.Length - 1)
                {
                    byte c = data[t + 1];
                    if (b == 0xFF && c == 0x00)
                    {
                        strm.WriteByte(b);
                        t++;
                    }
                    else
                    {
                        strm.WriteByte(b);
                    }
                }
                else
                {
                    strm.WriteByte(b);
                }
            }
            strm.Position = 0;
            // newSize equals the returned array's length.
            newSize = strm.Length;
            byte[] dest = new Byte[newSize];
            strm.Read(dest, 0, (int)newSize);
            return dest;
        }

        /// <summary>
        /// Extension on byte: each listed rating maps to a label, so 204 and 229 both give VERY
        /// GOOD, and any unlisted value gives an empty string.
        /// </summary>
        public static string ConvertRatingToMmjbPreference(this byte rating)
        {
            switch (rating)
            {
                case 255:
                    return "EXCELLENT";
                case 204:
                case 229:
                    return "VERY GOOD";
                case 153:
                case 178:
                    return "GOOD";
                case 127:
                    return "FAIR";
                case 76:
                case 102:
                    return "POOR";
                case 25:
                case 51:
                    return "BAD TASTE";
            }
            return "";
        }
    }
}
