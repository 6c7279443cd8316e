using System.Diagnostics;

namespace HeliumAudioConverter.Helpers
{
    public static class GeneralAppHelpers
    {
        /// <summary>
        /// Opens the file with the program the system associates with it.
        /// </summary>
        public static void OpenDefaultApp(string filename)
        {
            // UseShellExecute lets a non-executable file open through its file association. Start
            // may return null, hence the null-conditional Dispose.
            Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true })?.Dispose();
        }
    }
}
