/*
 * Contract for getting IIMAudioFile instances: empty, loaded from a file, or with ID3v2 tag modes.
 */
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.Abstractions.Factories
{
	public interface IIMAudioFileFactory
	{
		IIMAudioFile Create();
		IIMAudioFile Load(string filename);
		IIMAudioFile CreateWithID3v2TagModes();
	}
}
