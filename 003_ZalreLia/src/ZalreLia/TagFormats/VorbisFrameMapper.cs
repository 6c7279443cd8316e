/*
 * Exposes one shared VorbisFrameConverter whose lists start empty; nothing here calls
 * InitDefaults.
 */
namespace ZalreLia.TagFormats
{
	public static class VorbisFrameMapper
	{
		public static VorbisFrameConverter FrameConverter = new VorbisFrameConverter();
	}
}
