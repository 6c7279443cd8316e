/*
 * Identifies an image format from the first bytes of its data and maps that format to a MIME type
 * string. GetImageFormat compares the start of the buffer with fixed byte signatures. Its result
 * can be passed to GetMIMEFromFormat, which turns each recognized format into an "image/..."
 * string and unknown into an empty string.
 */
using System.Linq;

namespace WeltaVan.Pictures
{
    public static class ImageFormatHelpers
    {
        public enum ImageFormat
        {
            bmp,
            jpeg,
            gif,
            tiff,
            png,
            unknown
        }

        /// <summary>
        /// Each signature is compared only against as many leading bytes as it has, taken through
        /// Take, so a buffer shorter than a signature fails that check instead of throwing; a null
        /// buffer makes Take throw ArgumentNullException. All checks run before any is used, and
        /// the if-chain fixes their priority: bmp, gif, png, both tiff byte orders, then jpeg.
        /// </summary>
        public static ImageFormat GetImageFormat(byte[] bytes)
        {
            var bmp = System.Text.Encoding.ASCII.GetBytes("BM");
            var gif = System.Text.Encoding.ASCII.GetBytes("GIF");
            var png = new byte[] { 0x89, 0x50, 0x4e, 0x47 };
            var tiff = new byte[] { 0x49, 0x49, 0x2a };
            var tiff2 = new byte[] { 0x4D, 0x4D, 0x2a };
            var jpeg = new byte[] { 0xff, 0xd8, 0xff };
            var jpeg2 = new byte[] { 0xff, 0xd8, 0xff, 0xe1 };

            bool jpeg2check = jpeg2.SequenceEqual(bytes.Take(jpeg2.Length));
            bool jpegCheck = jpeg.SequenceEqual(bytes.Take(jpeg.Length));
            bool tiff2Check = tiff2.SequenceEqual(bytes.Take(tiff2.Length));
            bool tiffCheck = tiff.SequenceEqual(bytes.Take(tiff.Length));
            bool pngCheck = png.SequenceEqual(bytes.Take(png.Length));
            bool bmpCheck = bmp.SequenceEqual(bytes.Take(bmp.Length));
            bool gifCheck = gif.SequenceEqual(bytes.Take(gif.Length));

            if (bmpCheck)
            {
                return ImageFormat.bmp;
            }
            else if (gifCheck)
            {
                return ImageFormat.gif;
            }
            else if (pngCheck)
            {
                return ImageFormat.png;
            }
            else if (tiffCheck)
            {
                return ImageFormat.tiff;
            }
            else if (tiff2Check)
            {
                return ImageFormat.tiff;
            }
            else if (jpegCheck)
            {
                return ImageFormat.jpeg;
            }
            else if (jpeg2check)
            {
                return ImageFormat.jpeg;
            }
            else
            {
                return ImageFormat.unknown;
            }
        }

        /// <summary>
        /// Unknown and any unlisted value give an empty string rather than null, so callers can
        /// test the result with string.IsNullOrEmpty.
        /// </summary>
        public static string GetMIMEFromFormat(ImageFormat format)
        {
            string mime;
            switch (format)
            {
                case ImageFormat.bmp:
                    mime = "image/bmp";
                    break;
                case ImageFormat.gif:
                    mime = "image/gif";
                    break;
                case ImageFormat.jpeg:
                    mime = "image/jpeg";
                    break;
                case ImageFormat.png:
                    mime = "image/png";
                    break;
                case ImageFormat.tiff:
                    mime = "image/tiff";
                    break;
                default:
                    mime = string.Empty;
                    break;
            }

            return mime;
        }
    }
}
