/*
 * Reads ten bytes and returns the syncsafe helper's value for them plus ten.
 */
using System.IO;
namespace ZalreLia.TagFormats {
    public static class Id3V2ExtendedHeader
    {
		public static int Decode( Stream stream ) {
			byte[] buffer = new byte[10];
			stream.Read ( buffer, 0, 10 );
			return Id3V2Helpers.GetSyncSafeInteger ( buffer ) + 10;
		}
	}
}
