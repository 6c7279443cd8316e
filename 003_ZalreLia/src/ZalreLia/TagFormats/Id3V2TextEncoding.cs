/*
 * ID3v2 text encoding byte values, with Undefined (0xFF) marking an unset encoding.
 */
namespace ZalreLia.TagFormats
{
	public enum Id3V2TextEncoding : byte
	{
		ASCII = 0,
		Unicode = 1,
		UTF8 = 3,
		Undefined = 0xFF
	}
}
