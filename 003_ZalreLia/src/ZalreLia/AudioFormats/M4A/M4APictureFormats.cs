/*
 * Numeric image format codes for M4A cover art: 13 is JPEG and 14 is PNG.
 */
namespace ZalreLia.AudioFormats.M4A
{
	public enum M4APictureFormats
	{
		JPEG = 13,
		PNG = 14
	}
}
