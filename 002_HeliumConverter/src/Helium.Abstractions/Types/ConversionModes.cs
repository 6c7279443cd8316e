/*
 * Enumerates the eight conversion formats, starting with Flac, Mp3 and Ogg.
 */
namespace Helium.Abstractions.Types
{
    public enum ConversionModes
    {
        Flac,
        Mp3,
        Ogg,
        Wma,
        Aac,
        WavPack,
        M4a,
        Mp4
    }
}
