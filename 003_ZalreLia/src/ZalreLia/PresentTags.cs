/*
 * Immutable record, set in the constructor, of whether APEv2, wave and Vorbis tags are present.
 */
namespace ZalreLia
{
	public class PresentTags
	{
		public PresentTags(bool apeV2, bool wave, bool vorbis)
		{
			ApeV2 = apeV2;
			Wave = wave;
			Vorbis = vorbis;
		}

		public bool ApeV2 { get; }
		public bool Wave { get; }
		public bool Vorbis { get; }
	}
}
