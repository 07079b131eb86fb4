namespace ZenneNor.CyleVel.Core
{
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Win32 calls and path helpers used by the checksum creator and the shell extension commands.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Paths of this length or longer need the long path prefix for the Win32 file API.
        /// </summary>
        private const int MaxPath = 260;

        private const string LongPathPrefix = @"\\?\";

        private const string LongPathUncPrefix = @"\\?\UNC\";

        /// <summary>
        /// Converts a path (e.g. in 8.3 form, as the shell may send it) to its long form.
        /// </summary>
        /// <returns>The length of the long path, 0 on failure.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, int cchBuffer);

        /// <summary>
        /// Puts the long path prefix (\\?\ or \\?\UNC\ for network paths) before a path that is too long for the
        /// plain Win32 file API; shorter or already prefixed paths are returned unchanged.
        /// </summary>
        internal static string CheckAddLongPathPrefix(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < MaxPath || path.StartsWith(LongPathPrefix))
            {
                return path;
            }

            if (path.StartsWith(@"\\"))
            {
                return LongPathUncPrefix + path.Substring(2);
            }

            return LongPathPrefix + path;
        }
    }
}
