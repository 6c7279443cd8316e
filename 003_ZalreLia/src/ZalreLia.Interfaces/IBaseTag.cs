/*
 * Contract for one tag block: load from a stream at an origin and offset, save, clear, and report
 * existence, name, version, size.
 */
using System.IO;

namespace ZalreLia.Interfaces
{
	public interface IBaseTag
	{
		void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0);
		void SaveToStream(Stream stream);
		void Clear();
		bool Exists { get; }
		string Name { get; }
		string Version { get; }
		long Size { get; }
	}
}
