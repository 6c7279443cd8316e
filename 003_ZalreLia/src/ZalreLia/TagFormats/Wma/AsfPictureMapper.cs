/*
 * Gives TagLib's IPicture interface a plain implementation whose five members are ordinary
 * settable properties with no logic.
 */
using System;
using TagLib;

namespace ZalreLia.TagFormats.Wma
{
    internal class AsfPictureMapper : IPicture
    {
        #region IPicture Members
        public string MimeType { get; set; }
        public PictureType Type { get; set; }
        public string Filename { get; set; }
        public string Description { get; set; }
        public ByteVector Data { get; set; }
        #endregion
    }
}
