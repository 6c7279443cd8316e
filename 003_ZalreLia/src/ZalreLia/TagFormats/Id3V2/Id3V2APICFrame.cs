/*
 * Reads and writes an ID3v2 picture frame made of an encoding byte, a MIME string, a picture-type
 * byte, a description and the raw image bytes. LoadFromStream first undoes unsynchronization into
 * a memory stream. It then works around several malformed layouts, checks the declared MIME type
 * against the format detected from the image bytes, and sizes the image payload as frameSize minus
 * the header fields. updateTagSize must compute frameSize from the same fields, in the same
 * encodings, that SaveToStream then writes. Image bytes are either kept in memory or written to a
 * temp file, and the IMPictureFrame mapping methods carry them in and out.
 */
using System;
using System.IO;
using WeltaVan.Pictures;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Types;

namespace ZalreLia.TagFormats
{
    public class Id3V2APICFrame : Id3V2BaseTagFrame
    {
        private Id3V2TextEncoding _textEncoding;
        private string _mimeType;
        private byte[] _data;
        public bool PartiallyLoaded;
        /// <summary>
        /// Read during loading for AvoidLoadingPictureData and TempPath, and by updateTagSize for
        /// SaveAPICDescInUnicode.
        /// </summary>
        public IIMTagSettings Session { get; set; }
        public string Description { get; private set; }
        public IMPictureTypes PictureType { get; private set; }
        /// <summary>
        /// Set when loading replaced the declared MIME type with the one detected from the image
        /// bytes.
        /// </summary>
        public bool IncorrectMime { get; set; }
        /// <summary>
        /// Path of the temp file holding the image bytes when they were not kept in memory;
        /// MapFromImPicture reads such a file back when Data is null.
        /// </summary>
        public string LocalFilename { get; set; }

        public Id3V2APICFrame(string key) : base(key)
        {
        }

        public Id3V2APICFrame(Id3V2FrameHeader header, string key = "") : base(header, key)
        {
            _data = null;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);
            var memoryStream = new MemoryStream();
            if (unsynchroization)
            {
                // With a data length indicator present, four bytes of frameSize are not frame
                // data, so fewer bytes are read; the count is also clamped to what the stream
                // still holds and never goes below zero.
                int el = ((DataLengthIndicator) ? 4 : 0);
                long frameDataLength = Math.Max(0L, Math.Min((long)frameSize - el, stream.Length - stream.Position));
                byte[] data = new byte[frameDataLength];
                stream.Read(data, 0, data.Length);
                // Each 0xFF 0x00 pair loses its 0x00, so the buffer can shrink; parsing continues
                // on the memory stream, and frameSize takes the shrunk length so the payload size
                // computed below matches it.
                byte[] unsync = Id3V2Helpers.UnsynchronizeData(data, out long newSize);
                memoryStream.Write(unsync, 0, (int) newSize);
                stream = memoryStream;
                stream.Position = 0;
                frameSize = newSize;
            }
            // Start of the frame body, used to jump to the body's end when the '-->' marker is
            // seen.
            long apicFrameEnd = stream.Position;
            var descIsUnicode = false;
            var isUnicode = false;
            int headerLen = 0; // headerLen is only used for wrongly encoded headers.
            int dataLeft = 0;
            //AVAILABLE STREAM: FILE DATA
            int textEncoding = stream.ReadByte();
            _textEncoding = Id3V2Helpers.GetTextEncoding((byte) textEncoding);
            long mimeTypePos = stream.Position;
            _mimeType = CommonHelpers.GetNullTerminatedString(stream);
            var found196 = false;
            // A MIME string without "image" is either the '-->' marker or a sign of a wider
            // encoding; in the latter case the reader moves four bytes past the MIME start,
            // rereads the string and records those 4 bytes in headerLen so they come off the
            // payload size later.
            if (_mimeType.IndexOf("image", StringComparison.Ordinal) == -1)
            {
                //If the mime format is not "image..." then is a -> thingy
                if (_mimeType == "-->")
                {
                    //We have found a -> so we have to skip to end of frame.
                    found196 = true;
                }
                else
                {
                    //Else if there is no -> then we have a encoding mess
                    stream.Position = mimeTypePos + 4;
                    _mimeType = CommonHelpers.GetNullTerminatedString(stream);
                    isUnicode = true;
                    headerLen = 4;
                }
            }

            if (_textEncoding == Id3V2TextEncoding.ASCII && _mimeType == String.Empty)
            {
                // First zero length mime format type: utf-8 encoded?
                _mimeType = CommonHelpers.GetNullTerminatedString(stream);
                // headerLen counts the extra string plus one byte: for a first string "abc" it is
                // 1 + 4 = 5, and the string after it becomes the MIME type.
                headerLen = 1;
                headerLen += _mimeType.Length + 1;
                _mimeType = CommonHelpers.GetNullTerminatedString(stream);
                isUnicode = true;
            }

            if (found196) // Empty (corrupt) frame
            {
                // Jump to the end of the body and reset all fields; reading then goes on from that
                // position.
                stream.Position = apicFrameEnd + frameSize; // skip to end
                Clear();
            }

            textEncoding = stream.ReadByte();
            PictureType = (IMPictureTypes) (byte) textEncoding;
            // Picture-type bytes above PublisherLogo fall back to Other.
            if (PictureType > IMPictureTypes.PublisherLogo)
                PictureType = IMPictureTypes.Other;
            IncorrectMime = false;
            switch (_textEncoding)
            {
                case Id3V2TextEncoding.ASCII:
                case Id3V2TextEncoding.UTF8:
                    Description = CommonHelpers.GetNullTerminatedString(stream);
                    // When the description read starts with char 0xFF, the reader steps back one
                    // byte, rereads from there and marks the text as UTF-16, so the payload size
                    // below uses the BOM plus two-bytes-per-char layout.
                    if (Description != String.Empty && Description[0] == 0xFF)
                    {
                        // These utf-16 encoded desc with utf-8 frame encoding has issues..
                        stream.Position -= 1;
                        Description = CommonHelpers.GetNullTerminatedString(stream);
                        descIsUnicode = true;
                    }

                    // Peek at the next eight bytes to detect the image format, then rewind so
                    // those bytes are still there for the payload read.
                    byte[] start = new byte[8];
                    stream.Read(start, 0, start.Length);
                    stream.Position -= start.Length;
                    string detectedMIME = ImageFormatHelpers.GetMIMEFromFormat(ImageFormatHelpers.GetImageFormat(start));
                    // The four bytes after the description are compared with three leading
                    // patterns. On a match they are taken as the start of the image and the stream
                    // is rewound. Otherwise the next null-terminated string is appended to the
                    // description.
                    string find = CommonHelpers.GetFixedSizeString(stream, 4);
                    if (find[0] == 0xFF && find[1] == 0xD8 && find[2] == 0xFF)
                    {
                        stream.Position -= 4;
                    }
                    else if (find[0] == 0x42 && find[1] == 0x4D)
                    {
                        stream.Position -= 4;
                    }
                    else if (find[1] == 0x50 && find[2] == 0x4E && find[3] == 0x47)
                    {
                        stream.Position -= 4;
                    }
                    else
                    {
                        stream.Position -= 4;
                        Description += CommonHelpers.GetNullTerminatedString(stream);
                    }

                    // If the description itself begins with the same pattern the first branch
                    // above looks for, image bytes were read as text, so the description is
                    // emptied and the stream is stepped back five bytes.
                    if (Description.Length > 3 && Description[0] == 0xFF && Description[1] == 0xD8 &&
                        Description[2] == 0xFF && Description[3] == 0xE0)
                    {
                        // Whoopsie, that fake was not meant to be :(
                        Description = String.Empty;
                        stream.Position -= 5; // So we can reread the string below
                    }

                    // The payload size is frameSize minus the encoding byte, the MIME string's
                    // zero-string length, one picture-type byte and the description's encoded
                    // size; a description at least as long as what remains leaves no payload.
                    dataLeft = (int)frameSize - 1 - CommonHelpers.GetZeroStringLength(_mimeType);
                    if (descIsUnicode)
                    {
                        // A UTF-16 description takes 2 BOM bytes, 2 bytes per char and a 2-byte
                        // terminator; for example "ab" takes 8 bytes, or 9 with the picture-type
                        // byte.
                        dataLeft = dataLeft - 1 - (2 + Description.Length * 2 + 2);
                    }
                    else if (dataLeft <= CommonHelpers.GetZeroStringLength(Description))
                    {
                        dataLeft = 0;
                    }
                    else
                    {
                        dataLeft = dataLeft - 1 - CommonHelpers.GetZeroStringLength(Description);
                    }

                    // When the declared and detected types differ, the detected one wins, except
                    // when the detected type contains "/jpeg" and the declared one contains
                    // "/jpg", so a declared image/jpg is kept over image/jpeg.
                    if (!_mimeType.Equals(detectedMIME, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // This file is reported wrongly - in the MIME type only
                        // i.e this is a jpg image but is reported as a gif
                        if (!detectedMIME.ToLowerInvariant().Contains("/jpeg") || !_mimeType.ToLowerInvariant().Contains("/jpg"))
                        {
                            _mimeType = detectedMIME;
                            IncorrectMime = true;
                        }
                    }

                    break;
                case Id3V2TextEncoding.Unicode:
                    // Unicode frames read the description as UTF-16 and size it as in the
                    // descIsUnicode case; an empty MIME type defaults to image/jpg.
                    Description = CommonHelpers.GetNullTerminatedStringUnicode(stream);
                    dataLeft = (int)frameSize - 1 - CommonHelpers.GetZeroStringLength(_mimeType);
                    dataLeft = dataLeft - 1 - (2 + Description.Length * 2 + 2);
                    if (_mimeType == string.Empty)
                    {
                        _mimeType = "image/jpg";
                    }
                    break;
            }

            // Bytes skipped by the encoding workarounds above are taken off the payload, but only
            // while the payload is still positive.
            if (isUnicode)
            {
                if (dataLeft > 0)
                    dataLeft -= headerLen;
            }

            // Never read past the stream end, even when frameSize claims more.
            long bytesAvailable = Math.Max(0L, stream.Length - stream.Position);
            if (dataLeft > bytesAvailable)
            {
                dataLeft = (int)bytesAvailable;
            }

            // Payloads of two bytes or fewer are not read, and _data keeps its previous value.
            if (dataLeft > 2)
            {
                PartiallyLoaded = false;
                _data = new byte[dataLeft];
                stream.Read(_data, 0, _data.Length);

                // A payload filed as jpg that starts with the bmp or gif patterns checked here, or
                // filed as bmp with the jpg pattern at offsets 6 to 9, gets the MIME type matching
                // its bytes.
                string ext = TagHelpers.GetFileExtensionForPicture(_mimeType);
                if (ext == "jpg")
                {
                    if (_data[0] == 0x42 && _data[1] == 0x4D && _data[2] == 0x50)
                    {
                        _mimeType = CommonHelpers.GetMIMETypeFromExtension("bmp");
                    }
                    else if (_data[0] == 0x47 && _data[1] == 0x49 && _data[2] == 0x46)
                    {
                        _mimeType = CommonHelpers.GetMIMETypeFromExtension("gif");
                    }
                }
                else if (ext == "bmp" && _data.Length > 9 && _data[6] == 0x4A && _data[7] == 0x46 && _data[8] == 0x49 && _data[9] == 0x46)
                {
                    _mimeType = CommonHelpers.GetMIMETypeFromExtension("jpg");
                }

                // The payload goes to a new file apic_<guid>.<ext> and is dropped from memory, so
                // getExists then reports false. TempPath is joined without a separator, so it must
                // end with one, and CreateNew fails if the name already exists.
                if (Session.AvoidLoadingPictureData)
                {
                    Guid g = Guid.NewGuid();
                    string file = $"{Session.TempPath}apic_{g}.{ext}";
                    using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                    {
                        fs.Write(_data, 0, _data.Length);
                    }

                    LocalFilename = file;
                    _data = null;
                }
            }

            if (!string.IsNullOrEmpty(Description))
            {
                // Padding spaces and zero chars are trimmed from both ends.
                Description = Description.Trim(new[] { ' ', '\0' });
            }
        }

        /// <summary>
        /// Writes the body in this order: encoding byte, ASCII MIME type, zero byte, picture-type
        /// byte, terminated description, image bytes. The byte count must equal what updateTagSize
        /// put in frameSize.
        /// </summary>
        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings iimTagSettings)
        {
            base.SaveToStream(stream, modes, iimTagSettings);
            //AVAILABLE STREAM: FILE DATA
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

            // A description that ContainsUnicodeCharacter flags is always written as UTF-16,
            // whatever the settings say.
            if (CommonHelpers.ContainsUnicodeCharacter(Description))
            {
                _textEncoding = Id3V2TextEncoding.Unicode;
            }

            stream.WriteByte((byte) _textEncoding);
            Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(_mimeType);
            stream.Write(bytes, 0, bytes.Length);
            CommonHelpers.WriteNullTermination(stream);
            stream.WriteByte((byte) PictureType);
            Id3V2Helpers.WriteEncodedStringNullTerminated(stream, Description, _textEncoding);
            stream.Write(_data, 0, _data.Length);
        }

        /// <summary>
        /// Mirrors SaveToStream's layout: 1 encoding byte, the MIME string's zero-string length, 1
        /// picture-type byte, the description in the encoding SaveToStream will pick, and the image
        /// bytes. This method reads the Unicode choice from Session, while SaveToStream reads its
        /// iimTagSettings argument, so both must refer to the same settings.
        /// </summary>
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            // Gives an empty MIME type the jpg type and a null description an empty string, so
            // that both the size math and the later write have values.
            if (String.IsNullOrEmpty(_mimeType)) _mimeType = CommonHelpers.GetMIMETypeFromExtension(".jpg");
            if (String.IsNullOrEmpty(Description)) Description = String.Empty;

            frameSize = 1 + CommonHelpers.GetZeroStringLength(_mimeType) + 1;

            if (modes.SaveInUnicode)
            {
                bool isUnicode = ((Session != null) && Session.SaveAPICDescInUnicode);
                if (CommonHelpers.ContainsUnicodeCharacter(Description))
                {
                    isUnicode = true;
                }

                if (isUnicode)
                {
                    frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true);
                }
                else
                {
                    frameSize += CommonHelpers.GetZeroStringLength(Description);
                }
            }
            else if (CommonHelpers.ContainsUnicodeCharacter(Description))
            {
                frameSize += CommonHelpers.GetLengthOfUnicodeBOMString(Description, true);
            }
            else
            {
                frameSize += CommonHelpers.GetZeroStringLength(Description);
            }

            frameSize += _data.Length;
        }

        /// <summary>
        /// Resets the parsed fields, with PictureType set to ByteInvalid; LocalFilename,
        /// IncorrectMime and Session are left as they are.
        /// </summary>
        protected override void Clear()
        {
            _textEncoding = Id3V2TextEncoding.Undefined;
            _mimeType = String.Empty;
            PictureType = IMPictureTypes.ByteInvalid;
            Description = String.Empty;
            _data = null;
        }

        /// <summary>
        /// Data is null in the result when the image bytes were written to LocalFilename instead.
        /// </summary>
        public IMPictureFrame MapToImPictureFrame()
        {
            return new IMPictureFrame
            {
                Data = _data,
                Description = Description,
                MIMEType = _mimeType,
                PictureType = PictureType,
                LocalFile = LocalFilename
            };
        }

        /// <summary>
        /// When Data is null and a LocalFile is given, the bytes are read from that file, and a
        /// missing file leaves _data unchanged. A null description or MIME type becomes an empty
        /// string.
        /// </summary>
        public void MapFromImPicture(IMPictureFrame pic)
        {
            if (pic.Data == null && !string.IsNullOrEmpty(pic.LocalFile))
            {
                if (File.Exists(pic.LocalFile))
                {
                    using (FileStream fileStream = new FileStream(pic.LocalFile, FileMode.Open, FileAccess.Read))
                    {
                        _data = new byte[fileStream.Length];
                        fileStream.Read(_data, 0, (int) fileStream.Length);
                        fileStream.Close();
                    }
                }
            }
            else
            {
                _data = pic.Data;
            }

            Description = pic.Description == null ? "" : pic.Description;
            _mimeType = pic.MIMEType == null ? "" : pic.MIMEType;
            PictureType = pic.PictureType;
        }

        /// <summary>
        /// A frame counts only with a MIME type and more than 64 image bytes; getExists tests _data
        /// for null first, so this check never sees a null array.
        /// </summary>
        private bool FrameIsValid => (_mimeType != String.Empty) && (_data.Length > 64);

        protected override bool getExists() => (_data != null) && FrameIsValid;
    }
}
