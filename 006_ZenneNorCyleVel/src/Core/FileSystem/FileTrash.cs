/*
 * Keeps a hidden trash folder and a database record of every file moved into it. MoveFileToTrash
 * looks up a file's record, makes sure its checksum is current, and moves it into the trash only
 * when no trashed item already has that checksum. It then records the new and original paths in a
 * CyleVelDeletedItem. MoveFolderToTrash applies this to the top-level files of a folder and
 * deletes outright any file that was not moved. The RemoveFromTrash overloads, ClearTrash and
 * RemoveFilesOlderThan all end in one routine that deletes the matching trash files and their
 * records.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using System.IO;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class FileTrash
    {
        private readonly IChecksumCreator checksumCreator;
		/// <summary>
		/// Always kept ending with a directory separator, because file names are appended to it by
		/// string concatenation.
		/// </summary>
		private string trashDefaultPath;
		private readonly object locker = new object();

		public FileTrash()
		{
			lock (locker)
			{
				checksumCreator = IocContainer.Get<IChecksumCreator>();
				// Appends the folder name straight to the application directory, so that directory
				// path must already end with a separator.
				trashDefaultPath = IocContainer.Get<IApplicationDirectory>().ApplicationDirectory + ".driveTrash";

				if (!(trashDefaultPath.EndsWith(Path.DirectorySeparatorChar.ToString())))
				{
					trashDefaultPath = trashDefaultPath + Path.DirectorySeparatorChar;
				}
				if (!Directory.Exists(trashDefaultPath))
				{
					// The trash folder is created hidden and marked as a system folder; an
					// existing folder keeps whatever attributes it has.
					Directory.CreateDirectory(trashDefaultPath).Attributes = System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory;
				}
			}
		}

		public FileTrash(Account account)
		{
			lock (locker)
			{
				checksumCreator = IocContainer.Get<IChecksumCreator>();
				// Each account gets its own trash folder under its main folder; Path.Combine
				// inserts the separator that the default constructor relies on being present.
				trashDefaultPath = Path.Combine(account.MainFolderPath, ".driveTrash");

				if (!(trashDefaultPath.EndsWith(Path.DirectorySeparatorChar.ToString())))
				{
					trashDefaultPath = trashDefaultPath + Path.DirectorySeparatorChar;
				}
				if (!Directory.Exists(trashDefaultPath))
				{
					Directory.CreateDirectory(trashDefaultPath).Attributes = System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory;
				}
			}
		}

		public string TrashDefaultPath
		{
			get { return trashDefaultPath; }
			// Re-adds a trailing separator to any assigned path; the folder itself is not created
			// here.
			set
			{
				trashDefaultPath = value;
				if (!(trashDefaultPath.EndsWith(Path.DirectorySeparatorChar.ToString())))
				{
					trashDefaultPath = trashDefaultPath + Path.DirectorySeparatorChar;
				}
			}
		}

        /// <summary>
        /// Returns false with a null destination when the file has no database record or when its
        /// content, matched by checksum, is already in the trash. Throws FileNotFoundException when
        /// the file is missing on disk.
        /// </summary>
        public bool MoveFileToTrash(string fullFileName, out string destination)
        {
            if (!File.Exists(fullFileName))
            {
                throw new FileNotFoundException(fullFileName);
            }

            using (var repository = IocContainer.Get<IUnitOfWork>())
            {
                var file = repository.CyleVelFileRepository.FindByFullName(fullFileName);
                if (file != null)
                {
                    // The checksum must be current before the duplicate search below, because that
                    // search is keyed on it.
                    checksumCreator.UpdateIfNecessary(file);

                    bool itemExists = false;
                    // Only the existence of a match matters, so the loop stops at the first item
                    // found.
                    foreach (var foundItem in repository.CyleVelDeletedItemRepository.FindByChecksum(file.Checksum))
                    {
                        itemExists = true;
                        break;
                    }
                    if (!itemExists)
                    {
                        var dest = TrashDefaultPath + file.FileName;
                        // Adds a counter before the extension until the name is free. If
                        // "report.pdf" is taken, "report (1).pdf" is tried, then "report (2).pdf",
                        // and so on.
                        for (var n = 1; File.Exists(dest); n++)
                            dest = TrashDefaultPath + Path.GetFileNameWithoutExtension(file.FileName) + " (" + n + ")" + Path.GetExtension(file.FileName);
                        // The move happens before the record is saved, so a failure while saving
                        // leaves the file in the trash with no CyleVelDeletedItem for it.
                        File.Move(file.FullName, dest);

                        var deletedItem = new CyleVelDeletedItem
                                              {
                                                  Checksum = file.Checksum,
                                                  FullName = dest,
                                                  OriginalFullName = file.FullName,
                                                  DeletedOn = DateTime.Now
                                              };
                        repository.CyleVelDeletedItemRepository.Create(deletedItem);
                        repository.SaveChanges("MoveFileToTrash");
                        destination = dest; 
                        return true;
                    }    
                }
                else
                {
                    Logger.Error(string.Format("Cannot move file to trash. File not found in Database {0}", fullFileName));
                }
            }
            destination = null;
            return false;
        }

        /// <summary>
        /// Handles only the top-level files of the folder; subfolders and the folder itself are
        /// left alone. Returns true when no file threw. Each file that threw is logged and added to
        /// notMovedFilesOut; a null list is replaced by a local one, so the caller then sees errors
        /// only in the log.
        /// </summary>
        public bool MoveFolderToTrash(string path, List<FileError> notMovedFilesOut)
        {
            if (notMovedFilesOut == null) notMovedFilesOut=new List<FileError>();
            var di = new DirectoryInfo(path);
            var filePaths = di.GetFiles("*", System.IO.SearchOption.TopDirectoryOnly);
            bool retVal = false;
            if (filePaths.Length > 0)
            {
                for (int i = 0, cnt = filePaths.Length; i < cnt; i++)
                {
                    var filePath = filePaths[i];
                    string pathOfMovedFile = null;
                    try
                    {
                        var res = MoveFileToTrash(filePath.FullName, out pathOfMovedFile);
                        // A false result means the file was untracked or already trashed by
                        // checksum, and in both cases it is deleted from disk without a trash
                        // copy.
                        if (!res && File.Exists(filePath.FullName))
                        {
                            File.Delete(filePath.FullName);
                        }                            
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(string.Format("Cannot move file {0} to trash", filePath.FullName));
                        Logger.Error(ex.Message);
                        // Failures that the access handler classifies as inaccessible are also
                        // registered with that handler, in addition to being logged.
                        if (IocContainer.Get<IFileSystemItemInAccessHandler>().IsNotAccessibleExecption(ex))
                        {
                            Logger.Error(string.Format("File {0} was not accessible", filePath.FullName));
                            IocContainer.Get<IFileSystemItemInAccessHandler>().AddNotAccessibleFiles(filePath.FullName);
                        }
                        Logger.Error(ex.StackTrace);
                        retVal = true;
                        FileInfo notMoved = null;
                        if (pathOfMovedFile!=null)
                        {
                            notMoved = new FileInfo(pathOfMovedFile);
                        }
                        notMovedFilesOut.Add(new FileError()
                            {
                                Destination = notMoved,
                                Exception = ex,
                                Source = filePath
                            });
                    }
                }
            }
            return !retVal;
        }

        /// <summary>
        /// Runs in one unit of work and saves once at the end. Paths with no deleted-item record
        /// are not touched. A failure on one record is logged and skipped, and the rest continue.
        /// The closing log line counts the paths passed in, not the records removed.
        /// </summary>
        public void RemoveFromTrash(params string[] files)
        {            
            using (var repository = IocContainer.Get<IUnitOfWork>())
            {
                foreach (var file in files)
                {                    
                    foreach (var item in repository.CyleVelDeletedItemRepository.FindAllByFullName(file))
                    {
                        try
                        {
                            // When several records share one path, the first deletes the file and
                            // the later ones remove only their records.
                            if (File.Exists(file)) File.Delete(file);
                            repository.CyleVelDeletedItemRepository.Delete(item);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error removing file from trash (" + item.FullName + "): " + ex.Message);
                            Logger.Verbose(ex.StackTrace);
                        }
                    }
                }

                repository.SaveChanges("RemoveFromTrash");
            }
            Logger.Info("Removed {0} files from trash", files.Length);
        }

        /// <summary>
        /// Reduces the records to their trash paths; lookups are then by path, so every record with
        /// a matching path is removed, not just the ones passed in.
        /// </summary>
        public void RemoveFromTrash(List<CyleVelDeletedItem> files)
        {
            var arr = new string[files.Count];
            for (var i = 0; i < files.Count; ++i)
                arr[i] = files[i].FullName;

            RemoveFromTrash(arr);
        }


        public void ClearTrash()
        {
            Logger.Info("Removing all files from trash");
            // Copies every deleted-item record from a repository resolved outside the unit of work
            // that does the removal.
            RemoveFromTrash(new List<CyleVelDeletedItem>(IocContainer.Get<ICyleVelDeletedItemRepository>().GetAll()));
        }

        public void RemoveFilesOlderThan(DateTime t)
        {
            Logger.Info("Removing trash files older than {0}...", t.ToShortDateString());
            // Picks the records the repository returns for deletion before t.
            RemoveFromTrash(new List<CyleVelDeletedItem>(IocContainer.Get<ICyleVelDeletedItemRepository>().FindDeletedBefore(t)));
        }
    }
}
