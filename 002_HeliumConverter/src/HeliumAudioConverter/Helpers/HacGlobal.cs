/*
 * Exposes one shared instance holding the system temp folder path.
 */
using System.IO;

namespace HeliumAudioConverter.Helpers
{
    public class HacGlobal
    {
        public static HacGlobal Instance { get; } = new HacGlobal();

        public string TempPath { get; } = Path.GetTempPath();
    }
}
