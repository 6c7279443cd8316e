/*
 * Loads Vorbis fields for a named file with Init, and writes them back with Save.
 */
namespace ZalreLia.Abstractions.Interfaces
{
	public interface IVorbisFrameManager
	{
		void Init(string filename);
		void Save(string filename);
	}
}
