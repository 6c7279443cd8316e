/*
 * Adds no behaviour to BaseValueFrame, giving ID3v1 integer fields their own type.
 */
namespace ZalreLia.TagFormats
{
    public class Id3V1ValueFrame : BaseValueFrame
    {
    }
}
