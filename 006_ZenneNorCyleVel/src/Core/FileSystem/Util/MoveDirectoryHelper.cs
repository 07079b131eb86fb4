/*
 * Moves a directory tree file by file into a destination, creating the destination when needed. It
 * recurses into each subdirectory, and every level adds per-file failures to one shared error list
 * instead of throwing. The source is deleted only when nothing is left in it, and the return value
 * tells whether that happened.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenneNor.CyleVel.Core.FileSystem.Util
{
    public class MoveDirectoryHelper
    {
        public static bool MoveFolderEx(string sourceDirectory, string destinationDirectory, List<FileError> filesNotMoved)
        {
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // A null list is replaced by a local one, so recursive calls still share it, but the
            // caller does not receive it.
            if (filesNotMoved == null)
                filesNotMoved = new List<FileError>();

            string[] files = Directory.GetFiles(sourceDirectory);

            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destinationDirectory, name);

                try
                {
                    // File.Move throws if dest already exists; the failure is recorded and the
                    // file stays in the source, which then keeps the source directory from being
                    // deleted.
                    File.Move(file, dest);
                }
                catch (Exception ex)
                {
                    filesNotMoved.Add(new FileError 
                    {
                        Exception = ex,
                        Source = new Alphaleonis.Win32.Filesystem.FileInfo(file),
                        Destination = new Alphaleonis.Win32.Filesystem.FileInfo(dest)
                    });
                }
            }

            string[] folders = Directory.GetDirectories(sourceDirectory);

            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destinationDirectory, name);

                MoveFolderEx(folder, dest, filesNotMoved);
            }

            // Deletion depends only on IsCompletlyEmpty, so a single failed file anywhere below
            // makes this level and every level above it return false.
            if (IsEmptyDirectoryHelper.IsCompletlyEmpty(sourceDirectory))
            {
                Directory.Delete(sourceDirectory);
                return true;
            }

            return false;
        }
    }
}
