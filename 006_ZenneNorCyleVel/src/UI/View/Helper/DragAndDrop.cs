/*
 * Naming helpers for items placed into a folder: a directory that would collide with an existing
 * file system entry gets the first free name of the form "name (n)".
 */
using System.IO;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public static class DragAndDrop
    {
        /// <summary>
        /// Returns the path unchanged when nothing exists there, else the path with " (n)" added,
        /// for the lowest n from 1 up for which neither a file nor a directory exists.
        /// </summary>
        /// <param name="directoryPath">The wanted directory path, without a trailing separator.</param>
        public static string MakeDirectoryNameUnique(string directoryPath)
        {
            var candidate = directoryPath;
            var number = 1;
            while (Directory.Exists(candidate) || File.Exists(candidate))
            {
                candidate = string.Format("{0} ({1})", directoryPath, number++);
            }
            return candidate;
        }
    }
}
