using ZalreLia.Helpers;

namespace ZalreLia.TagFormats.Vorbis
{
}
