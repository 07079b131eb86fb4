/*
 * Keeps two de-duplicated lists of file and directory paths, which RemoveAll turns into database
 * updates. Each listed directory, and the directory containing each listed file, gets its checksum
 * emptied and its timestamp set to the earliest DateTime. The lists are then emptied, and nothing
 * is deleted from disk here. The lists are plain List<string> objects without locking, and they
 * compare paths with ordinal, case-sensitive equality.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    using System.Collections.Generic;

    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.IoC;

    internal class TemporaryFilesystemItemHandler : ITemporaryFilesystemItemHandler
    {
        /// <summary>
        /// Entries are unique only by exact string, so paths differing in case or in a trailing
        /// separator give separate entries.
        /// </summary>
        private readonly List<string> directories = new List<string>();

        private readonly List<string> files = new List<string>();

        /// <summary>
        /// Adds the specified file to a file list which should be deleted.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>True if the file has bee added to list; otherwise false. False indicates that this directory already is on the list.</returns>
        public bool AddFile(string @file)
        {
            if (!this.files.Contains(@file))
            {
                this.files.Add(@file);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the specified file from the list of files to delete.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        /// True if the file has bee removed from the list of files to delete; otherwise false.
        /// </returns>
        public bool RemoveFile(string @file)
        {
            // Removes the first exact match, which is the only one because AddFile rejects
            // duplicates.
            return this.files.Remove(@file);
        }

        /// <summary>
        /// Adds the specified directory to a directory list which should be deleted.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>True if the directory has bee added to list; otherwise false. False indicates that this directory already is on the list.</returns>
        public bool AddDirectory(string directory)
        {
            if (!this.directories.Contains(directory))
            {
                this.directories.Add(directory);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the specified directory from the list of directories to delete.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>
        /// True if the directory has bee removed from the list of directories to delete; otherwise false.
        /// </returns>
        public bool RemoveDirectory(string directory)
        {
            return this.directories.Remove(directory);
        }

        /// <summary>
        /// Removes all items from the lists.
        /// </summary>
        public void RemoveAll()
        {
            // When both lists are empty, no unit of work is opened at all.
            if (this.files.Count > 0 || this.directories.Count > 0)
            {
                using (IUnitOfWork uow = IocContainer.Get<IUnitOfWork>())
                {
                    foreach (string file in this.files)
                    {
                        // Files unknown to the repository are skipped; several files in one
                        // directory update that directory repeatedly before the single save.
                        CyleVelFile cyleVelFile = uow.CyleVelFileRepository.FindByFullName(file);
                        if (cyleVelFile != null)
                        {
                            CyleVelDirectory containingDirectory = cyleVelFile.Directory;
                            containingDirectory.Checksum = string.Empty;
                            containingDirectory.ChecksumCreatedOn = System.DateTime.MinValue;
                            uow.CyleVelDirectoryRepository.Update(containingDirectory);
                        }
                    }

                    foreach (string directory in this.directories)
                    {
                        // The listed string is used as given; no separator is appended here,
                        // unlike in ResetDirectoryChecksumCreationTime.
                        CyleVelDirectory cyleVelDirectory = uow.CyleVelDirectoryRepository.FindByName(directory);
                        if (cyleVelDirectory != null)
                        {
                            cyleVelDirectory.Checksum = string.Empty;
                            cyleVelDirectory.ChecksumCreatedOn = System.DateTime.MinValue;
                            uow.CyleVelDirectoryRepository.Update(cyleVelDirectory);
                        }
                    }
                    
                    // The lists are emptied before SaveChanges, so if saving throws the entries
                    // are not kept for another call.
                    this.files.Clear();
                    this.directories.Clear();
                    uow.SaveChanges("RemoveAll");
                }
            }
        }

        /// <summary>
        /// Checks whether the specified file is in the list.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>True if the specified file is in the list; otherwise false.</returns>
        public bool ContainsFile(string @file)
        {
            return this.files.Contains(@file);
        }

        /// <summary>
        /// Checks whether the specified directory is in the list.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>True if the specified directory is in the list; otherwise false.</returns>
        public bool ContainsDirectory(string directory)
        {
            return this.directories.Contains(directory);
        }

        public IEnumerable<string> GetAllFiles()
        {
            // Returns the live list, not a copy; adding or removing while a caller enumerates it
            // throws InvalidOperationException.
            return this.files;
        }

        public IEnumerable<string> GetAllDirectories()
        {
            // Also the live list, with the same enumeration rule as GetAllFiles.
            return this.directories;
        }
    }
}
