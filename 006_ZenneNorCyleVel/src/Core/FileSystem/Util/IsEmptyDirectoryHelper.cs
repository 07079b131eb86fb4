/*
 * Treats a directory as empty only when a recursive search finds no files and no subdirectories at
 * any depth.
 */
using System.Linq;
using Alphaleonis.Win32.Filesystem;

namespace ZenneNor.CyleVel.Core.FileSystem.Util {
    public static class IsEmptyDirectoryHelper {
        public static bool IsCompletlyEmpty(string directoryPath) {
            if (Directory.GetFiles(directoryPath, "*.*", System.IO.SearchOption.AllDirectories).Any() ||
                Directory.GetDirectories(directoryPath, "*.*", System.IO.SearchOption.AllDirectories).Any()) {
                return false;
            }
            return true;
        }
    }
}
