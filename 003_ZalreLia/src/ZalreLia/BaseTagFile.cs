/*
 * Declares a tag-file base type that holds no state and has only an empty constructor.
 */
using ZalreLia.TagFormats.ID3v2;

namespace ZalreLia
{
    public class BaseTagFile
    {
        public BaseTagFile()
        {
        }
    }
}
