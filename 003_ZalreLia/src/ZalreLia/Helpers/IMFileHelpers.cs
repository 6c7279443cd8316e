/*
 * Converts a Windows path to its short form through the kernel32 GetShortPathName call. When the
 * call fails, it returns the path it was given.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalreLia.Helpers
{
    public static class IMFileHelpers
    {
        public const int MAX_PATH = 260;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength);

        public static string GetShortPathName(string longPath)
        {
            // The capacity is the long path's length plus one, which leaves room for the
            // terminating null.
            var sb = new StringBuilder(longPath.Length + 1);
            var result = GetShortPathName(longPath, sb, sb.Capacity);
            // A zero return from the native call means it failed, so the buffer is not used.
            if (result != 0)
            {
                return sb.ToString();
            }

            //if we could not get the Short Path name, then return the original path
            return longPath;
        }
    }
}
