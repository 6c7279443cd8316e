/*
 * Reads and writes an ID3v2 attached-picture frame body, which holds an encoding byte, a MIME
 * string, a picture-type byte, a description and the image bytes. LoadFromStream runs after the
 * base class has read the header and recovers from several malformed layouts, then sniffs the
 * image bytes to correct a wrong MIME type. updateTagSize sums the same fields that SaveToStream
 * writes, in the same order. Picture bytes stay in _data, or they go to a temp file named in
 * LocalFilename when Session asks to avoid loading them, so Session must be set before loading.
 * The two Map methods copy fields to and from IMPictureFrame.
 */
using System;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;
using ZalreLia.Helpers;
using WeltaVan.Pictures;

namespace ZalreLia.TagFormats.ID3v2
{
    /// <summary>
    /// Any exception inside LoadFromStream is caught and sets HasErrors instead of reaching the
    /// caller, so callers must check that flag after a load.
    /// </summary>
    public class Id3V2APICFrame : Id3V2BaseTagFrame
    {
        /// <summary>
        /// Set from the first body byte on load and chosen again in SaveToStream. It decides how
        /// the description is read, sized and written.
        /// </summary>
        private Id3V2TextEncoding _textEncoding;
        private string _mimeType;
        /// <summary>
        /// Null after the header constructor, after Clear, and after the bytes go to a temp file.
        /// SaveToStream and updateTagSize read _data.Length, so it must hold an array before
        /// saving.
        /// </summary>
        private Byte[] _data;
        public bool PartiallyLoaded = false;

        /// <summary>
        /// LoadFromStream dereferences this whenever more than 2 picture bytes are read, and a null
        /// here ends in the catch with HasErrors set. updateTagSize tolerates null and then treats
        /// SaveAPICDescInUnicode as false.
        /// </summary>
        public IIMTagSettings Session { get; set; }
        public string Description { get; private set; }
        public IMPictureTypes PictureType { get; private set; }

        /// <summary>
        /// Set true only when the declared MIME disagreed with the sniffed image format and was
        /// replaced by the sniffed one.
        /// </summary>
        public bool IncorrectMime { get; set; }
        public string LocalFilename { get; set; }
        public bool HasErrors { get; set; }

        public Id3V2APICFrame(string key)
            : base(key)
        {
        }

        public Id3V2APICFrame(Id3V2FrameHeader header, string key = "")
            : base(header, key)
        {
            _data = null;
        }

        /// <summary>
        /// Reads the fields in frame order, working out remainingSize as the frame size minus every
        /// field read before the picture. It then clamps that to the bytes actually left and reads
        /// the picture.
        /// </summary>
        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            try
            {
                HasErrors = false;
                base.LoadFromStream(stream, unsynchroization);

                // unsynchroization
                MemoryStream unsyncedStream = new MemoryStream();
                if (unsynchroization)
                {
                    // Excludes the 4-byte data length indicator and never reads past the stream
                    // end. For example, frameSize 100 with the indicator and 50 bytes left reads
                    // 50 bytes.
                    int length = (DataLengthIndicator) ? 4 : 0;
                    Byte[] unsyncedData = new Byte[Math.Max(0L, Math.Min(frameSize - length, stream.Length - stream.Position))];
                    stream.Read(unsyncedData, 0, unsyncedData.Length);
                    long realSize;
                    // Only the first realSize bytes of the returned buffer are valid. From here
                    // on, stream is the in-memory copy, so positions are relative to it and
                    // frameSize becomes the decoded length.
                    byte[] unsyncBuf = Id3V2Helpers.UnsynchronizeData(unsyncedData, out realSize);
                    unsyncedStream.Write(unsyncBuf, 0, (int) realSize);
                    stream = unsyncedStream;
                    stream.Position = 0;
                    frameSize = realSize;
                }

                // data starts here
                long start = stream.Position;

                bool errorDetected = false;
                bool mimemissing = false;
                // The number of stray bytes found before the real MIME; it is subtracted from
                // remainingSize at the end.
                int dataLengthIndicatorLength = 0;
                int remainingSize = 0;

                int by = stream.ReadByte();
                // At end of stream ReadByte returns -1, which the byte cast turns into 255.
                _textEncoding = Id3V2Helpers.GetTextEncoding((byte) by);

                long mimePos = stream.Position;

                _mimeType = CommonHelpers.GetNullTerminatedString(stream);

                bool hasLinkedImage = false;

                // A MIME without "image" is either the "-->" marker for a linked image or a sign
                // of 4 leading bytes. In the second case the MIME is read again from 4 bytes past
                // where it started, and those 4 bytes are charged to dataLengthIndicatorLength.
                if (_mimeType.IndexOf("image", StringComparison.Ordinal) == -1)
                {
                    if (_mimeType == "-->")
                        hasLinkedImage = true;
                    else
                    {
                        stream.Position = mimePos + 4;
                        _mimeType = CommonHelpers.GetNullTerminatedString(stream);
                        mimemissing = true;
                        dataLengthIndicatorLength = 4;
                    }
                }

                // An empty ASCII MIME means another string precedes the real one. That string is
                // skipped and counted as 1 + its length + 1; for example, skipping "abc" gives 5.
                // The string after it becomes the MIME.
                if ((_textEncoding == Id3V2TextEncoding.ASCII) && (_mimeType == String.Empty))
                {
                    _mimeType = CommonHelpers.GetNullTerminatedString(stream);
                    dataLengthIndicatorLength = 1;
                    dataLengthIndicatorLength += _mimeType.Length + 1;
                    _mimeType = CommonHelpers.GetNullTerminatedString(stream);
                    mimemissing = true;
                }

                // A linked image carries no picture bytes. The stream skips to the frame end, and
                // Clear leaves _data null so getExists reports false.
                if (hasLinkedImage)
                {
                    stream.Position = start + frameSize;
                    Clear();
                    return;
                }

                by = stream.ReadByte();


                // The type byte is read after the MIME. Values above 20 fall back to Other,
                // including the 255 produced at end of stream.
                PictureType = (IMPictureTypes)(Byte)by;
                if ((int)PictureType > 20)
                    this.PictureType = IMPictureTypes.Other;

                this.IncorrectMime = false;

                // Only these three encodings fill remainingSize. Any other value leaves it at 0,
                // so no picture bytes are read.
                switch (_textEncoding)
                {
                    case Id3V2TextEncoding.ASCII:
                    case Id3V2TextEncoding.UTF8:
                        String description = CommonHelpers.GetNullTerminatedString(stream);
                        // A leading 0xFF means a BOM sits in a frame marked ASCII or UTF-8. The
                        // read steps back one byte and retries, and errorDetected switches sizing
                        // to the UTF-16 formula and skips the later UTF-8 decode.
                        if (description != String.Empty && description[0] == 0xFF)
                        {
                            stream.Position -= 1; // Unicode BOM
                            description = CommonHelpers.GetNullTerminatedString(stream);
                            Description = description;
                            errorDetected = true;
                        }
                        else
                        {
                            Description = description;
                        }

                        // Peeks 8 bytes to sniff the real format, then rewinds so the picture read
                        // still starts at the same position.
                        Byte[] headerBytes = new byte[8];
                        stream.Read(headerBytes, 0, headerBytes.Length);
                        stream.Position -= headerBytes.Length;

                        ImageFormatHelpers.ImageFormat imfmt = ImageFormatHelpers.GetImageFormat(headerBytes);
                        String actualMIME = ImageFormatHelpers.GetMIMEFromFormat(imfmt);

                        String imageHeader = CommonHelpers.GetFixedSizeString(stream, 4);
                        bool headerSpecified = false;

                        // The 4 bytes match a known image signature, so they belong to the picture
                        // and are put back.
                        if (imageHeader[0] == 0xFF && imageHeader[1] == 0xD8 && imageHeader[2] == 0xFF)
                        {
                            // JPEG
                            headerSpecified = true;
                            stream.Position -= 4;
                        }
                        else if (imageHeader[0] == 'G' && imageHeader[1] == 'I' && imageHeader[2] == 'F' && imageHeader[3] == '8')
                        {
                            // GIF
                            headerSpecified = true;
                            stream.Position -= 4;
                        }
                        else if (imageHeader[0] == 'B' && imageHeader[1] == 'M')
                        {
                            // BMP
                            headerSpecified = true;
                            stream.Position -= 4;
                        }
                        else if (imageHeader[1] == 'P' && imageHeader[2] == 'N' && imageHeader[3] == 'G')
                        {
                            // PNG
                            headerSpecified = true;
                            stream.Position -= 4;
                        }

                        // No image signature follows, so the next null-terminated string is
                        // treated as more description text. It is appended with no separator:
                        // "Front" then "cover" gives "Frontcover".
                        if (!headerSpecified)
                        {
                            stream.Position -= 4;
                            description = CommonHelpers.GetNullTerminatedString(stream);
                            Description += description;
                        }

                        // edge case: description includes the picture data
                        if (Description != String.Empty && Description.Length >= 4)
                        {
                            if (Description[0] == 0xFF && Description[1] == 0xD8 && Description[2] == 0xFF && Description[3] == 0xE0)
                            {
                                Description = String.Empty;
                                stream.Position -= 5;
                            }
                        }

                        if (HasErrors)
                            return;

                        // Removes the encoding byte and the zero-terminated MIME. The branches
                        // below then remove the type byte and the description. For example,
                        // frameSize 1000 with a MIME of zero-terminated length 10 and a
                        // description of length 6 gives 1000-1-10-1-6 = 982.
                        remainingSize = (int)frameSize - 1 - CommonHelpers.GetZeroStringLength(_mimeType);

                        if (errorDetected)
                        {
                            // Sizes the description as UTF-16: a 2-byte BOM, 2 bytes per character
                            // and a 2-byte terminator. A 4-character description takes 12 bytes.
                            remainingSize = remainingSize - 1 - (2 + (Description.Length * 2) + 2);
                        }
                        else if (remainingSize <= CommonHelpers.GetZeroStringLength(Description))
                        {
                            remainingSize = 0;
                        }
                        else
                        {
                            remainingSize = remainingSize - 1 - CommonHelpers.GetZeroStringLength(Description);
                        }

                        // A declared "image/jpg" or "image/jpeg", or one equal to the sniffed
                        // MIME, is kept. Anything else is replaced by the sniffed MIME, unless the
                        // sniffed type is "/jpeg" and the declared type contains "/jpg".
                        if (!_mimeType.Equals("image/jpg", StringComparison.CurrentCultureIgnoreCase)
                            && !_mimeType.Equals("image/jpeg", StringComparison.CurrentCultureIgnoreCase)
                            && !_mimeType.Equals(actualMIME, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!actualMIME.ToLowerInvariant().Contains("/jpeg") || !_mimeType.ToLowerInvariant().Contains("/jpg"))
                            {
                                _mimeType = actualMIME;
                                IncorrectMime = true;
                            }
                        }

                        break;

                    case Id3V2TextEncoding.Unicode:
                        // Uses the same UTF-16 sizing as the BOM recovery branch, and an empty
                        // MIME falls back to JPEG.
                        Description = CommonHelpers.GetNullTerminatedStringUnicode(stream);

                        remainingSize = (int)frameSize - 1 - CommonHelpers.GetZeroStringLength(_mimeType);
                        remainingSize = remainingSize - 1 - (2 + (Description.Length * 2) + 2);

                        if (_mimeType == String.Empty)
                        {
                            // assume jpeg
                            _mimeType = "image/jpg";
                        }

                        break;
                }

                // Subtracts the stray prefix bytes counted while the MIME was being recovered.
                if (mimemissing && remainingSize > 0)
                    remainingSize -= dataLengthIndicatorLength;

                // Clamps to what the stream still holds: 982 computed with 900 bytes left becomes
                // 900.
                if (remainingSize > stream.Length - stream.Position)
                    remainingSize = (int)Math.Max(0L, stream.Length - stream.Position);

                // Two bytes or fewer are not treated as a picture, and _data keeps its earlier
                // value.
                if (remainingSize > 2)
                {
                    PartiallyLoaded = false;

                    _data = new Byte[remainingSize];
                    stream.Read(_data, 0, _data.Length);

                    // A second check on the first bytes of the picture. Data labelled JPEG that
                    // starts with "BMP" or "GIF" is relabelled, and data labelled BMP with "JFIF"
                    // at offset 6 is relabelled JPEG.
                    string ext = TagHelpers.GetFileExtensionForPicture(_mimeType);

                    if (ext == "jpg")
                    {
                        if (_data[0] == 'B' && _data[1] == 'M' && _data[2] == 'P')
                        {
                            _mimeType = CommonHelpers.GetMIMETypeFromExtension("bmp");
                        }
                        else if (_data[0] == 'G' && _data[1] == 'I' && _data[2] == 'F')
                        {
                            _mimeType = CommonHelpers.GetMIMETypeFromExtension("gif");
                        }
                    }
                    else if (ext == "bmp")
                    {
                        if (_data.Length > 9 && _data[6] == 'J' && _data[7] == 'F' && _data[8] == 'I' && _data[9] == 'F')
                        {
                            _mimeType = CommonHelpers.GetMIMETypeFromExtension("jpg");
                        }
                    }

                    // The bytes go to TempPath + "apic_" + GUID + extension. CreateNew fails on an
                    // existing file, which ends in the catch. With _data now null, getExists
                    // reports false, and MapFromImPicture can reload the bytes from this path.
                    if (Session.AvoidLoadingPictureData)
                    {
                        Guid g = Guid.NewGuid();

                        String filename = $"{Session.TempPath}apic_{g}.{ext}";

                        using (FileStream fs = new FileStream(filename, FileMode.CreateNew))
                        {
                            fs.Write(_data, 0, _data.Length);
                        }

                        LocalFilename = filename;
                        _data = null;
                    }
                }

                // Turns the description's characters back into ISO-8859-1 bytes and decodes them
                // as UTF-8. This joins multi-byte sequences that were read as one character per
                // byte. The BOM case is left alone.
                if (_textEncoding == Id3V2TextEncoding.UTF8 && !errorDetected)
                    Description = Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(Description));
                if (!String.IsNullOrEmpty(Description))
                    Description = Description.Trim(' ', '\0');
            }
            catch (Exception e)
            {
                HasErrors = true;
            }
        }

        /// <summary>
        /// Writes the body in the order LoadFromStream reads it. The encoding rule here matches
        /// updateTagSize only when iimTagSettings is the same object as Session; otherwise the
        /// written length can differ from the computed frameSize.
        /// </summary>
        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings iimTagSettings)
        {
            base.SaveToStream(stream, modes, iimTagSettings);

            if (modes.SaveInUnicode)
            {
                if (iimTagSettings != null && iimTagSettings.SaveAPICDescInUnicode)
                {
                    _textEncoding = Id3V2TextEncoding.Unicode;
                }
                else
                {
                    _textEncoding = Id3V2TextEncoding.ASCII;
                }
            }
            else
            {
                _textEncoding = Id3V2TextEncoding.ASCII;
            }

            // Non-ASCII text in the description forces Unicode whatever the settings say, so the
            // text is not lost.
            if (CommonHelpers.ContainsUnicodeCharacter(Description))
                _textEncoding = Id3V2TextEncoding.Unicode;

            stream.WriteByte((byte)_textEncoding);

            Byte[] mimeData = Encoding.ASCII.GetBytes(_mimeType);
            stream.Write(mimeData, 0, mimeData.Length);
            CommonHelpers.WriteNullTermination(stream);

            stream.WriteByte((byte)PictureType);

            Id3V2Helpers.WriteEncodedStringNullTerminated(stream, Description, _textEncoding);

            stream.Write(_data, 0, _data.Length);
        }

        /// <summary>
        /// Computes the body size from 1 encoding byte, the zero-terminated MIME, 1 type byte, the
        /// description (BOM form when Unicode is chosen) and the picture bytes. It first fills an
        /// empty MIME with the JPEG type so the size and the written bytes agree.
        /// </summary>
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            if (String.IsNullOrEmpty(_mimeType))
                _mimeType = CommonHelpers.GetMIMETypeFromExtension(".jpg");

            if (String.IsNullOrEmpty(Description))
                Description = String.Empty;

            frameSize = 1; // _CheckByte
            frameSize += CommonHelpers.GetZeroStringLength(_mimeType);
            frameSize++; // _CheckByte
            if (modes.SaveInUnicode)
            {
                bool useUnicodeDesc = (Session != null && Session.SaveAPICDescInUnicode);
                if (CommonHelpers.ContainsUnicodeCharacter(Description))
                    useUnicodeDesc = true;
                if(useUnicodeDesc)
                    frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true);
                else
                    frameSize += CommonHelpers.GetZeroStringLength(Description);
            }
            else if (CommonHelpers.ContainsUnicodeCharacter(Description))
                frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true);
            else
                frameSize += CommonHelpers.GetZeroStringLength(Description);

            frameSize += _data.Length;
        }

        /// <summary>
        /// 0xFF lies outside the 0 to 20 range that loading allows, and the null _data makes
        /// getExists report false.
        /// </summary>
        protected override void Clear()
        {
            _textEncoding = Id3V2TextEncoding.Undefined;
            _mimeType = String.Empty;
            PictureType = (IMPictureTypes)0xFF;
            Description = String.Empty;
            _data = null;
        }

        /// <summary>
        /// Array assignment shares the same _data array rather than copying it, so changes through
        /// pic.Data affect this frame. A spilled frame gives null Data and the temp path instead.
        /// </summary>
        public IMPictureFrame MapToImPictureFrame()
        {
            IMPictureFrame pic = new IMPictureFrame();

            pic.Data = _data;
            pic.Description = Description;
            pic.MIMEType = _mimeType;
            pic.PictureType = PictureType;
            pic.LocalFile = this.LocalFilename;

            return pic;
        }

        /// <summary>
        /// Reads the bytes from LocalFile only when Data is null and a path is given. A missing
        /// file leaves _data unchanged. With no path, _data takes pic.Data even when that is null.
        /// </summary>
        public void MapFromImPicture(IMPictureFrame pic)
        {
            if (pic.Data == null && !String.IsNullOrEmpty(pic.LocalFile))
            {
                if (File.Exists(pic.LocalFile))
                {
                    using (FileStream fs = new FileStream(pic.LocalFile, FileMode.Open, FileAccess.Read))
                    {
                        _data = new byte[fs.Length];
                        fs.Read(_data, 0, (int)fs.Length);
                        fs.Close();
                    }
                }
            }
            else
                _data = pic.Data;

            // Null strings become empty so that updateTagSize and SaveToStream can measure and
            // encode them.
            Description = (pic.Description == null) ? "" : pic.Description;
            _mimeType = (pic.MIMEType == null) ? "" : pic.MIMEType;
            PictureType = pic.PictureType;
        }

        private bool FrameIsValid
        {
            get 
            { 
                // Rejects frames with 64 or fewer picture bytes. It reads _data.Length, so it must
                // only run after the null check in getExists.
                return _mimeType != String.Empty && _data.Length > 64; // catches corrupted pics
            }
        }

        protected override bool getExists()
        {
            return (_data != null && FrameIsValid);
        }
    }
}
