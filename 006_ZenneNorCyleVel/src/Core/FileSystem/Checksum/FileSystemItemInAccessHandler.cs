/*
 * Keeps lists of files and directories that could not be opened during synchronization and retries
 * them on a one-shot five-second timer. Adding an item resets a directory checksum timestamp in
 * the database and starts the timer if it is idle. Each tick probes every listed item and raises
 * ItemAccessibleAgain when at least one opened. It restarts the timer while any stay blocked, but
 * it does not remove entries. Entries leave the lists only through IsFileStillInAccess,
 * IsDirectoryStillInAccess or the Clear methods, and all list access shares one lock with the
 * timer callback.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Timers;

    using Alphaleonis.Win32.Filesystem;

    using Microsoft.Win32.SafeHandles;

    using ZenneNor.CyleVel.Core.FileSystem.Util;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.IoC;

    using ZetaLongPaths;
    using ZetaLongPaths.Native;


    internal class FileSystemItemInAccessHandler : IFileSystemItemInAccessHandler
    {
        public event EventHandler ItemAccessibleAgain;

        /// <summary>
        /// Retry delay in milliseconds; it is also printed in the log messages.
        /// </summary>
        private const double ConsolidationTime = 5000;

        /// <summary>
        /// AutoReset is false, so each Start yields one Elapsed call; TimerElapsed starts it again
        /// only when some item is still blocked.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// True while a tick is pending, so further adds do not restart the countdown; it is read
        /// and written only under locker.
        /// </summary>
        private bool timerRunning;

        /// <summary>
        /// Guards both lists and timerRunning between callers and the timer thread.
        /// </summary>
        private readonly object locker = new object();

        private readonly List<DirectoryDescription> notAccessibleDirectories = new List<DirectoryDescription>();

        private readonly List<FileDescription> notAccessibleFiles = new List<FileDescription>();

        /// <summary>
        /// RemovedDueError marks an item whose probe failed for a reason other than a sharing or
        /// lock violation; it counts as neither accessible nor blocked.
        /// </summary>
        enum ReviewResult
        {
            AccessibleAgain,
            RemovedDueError,
            StillNotAccessible
        }

        public FileSystemItemInAccessHandler()
        {
            this.timer = new Timer(ConsolidationTime);
            this.timer.Elapsed += this.TimerElapsed;
            this.timer.AutoReset = false;
            this.timerRunning = false;
        }

        /// <summary>
        /// Determines whether the exception is caused by a file being used by another process.
        /// </summary>
        /// <param name="exception">The exception to check.</param>
        /// <returns>
        /// If the <code>exception</code> is caused by a file being used by another process then <code>true</code> is returned; otherwise false.
        /// </returns>
        public bool IsNotAccessibleExecption(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            // Only the Win32 sharing violation and lock violation codes count as the item being in
            // use.
            var errorCodes = new long[]
            {
                // Error code: 0x80070020
                  0x00000020, // "The process cannot access the specified file because it is being used by another process"

                // Error code: 0x80070021
                  0x00000021// "The process cannot access the specified file because another process has locked part of the file"
            };

            var hResult = Marshal.GetHRForException(exception);
            // The low 16 bits of the HRESULT hold the Win32 code, for example 0x80070020 & 0xFFFF
            // gives 0x20, which is in the list.
            var error = hResult & 0x0000FFFF;
            return errorCodes.Contains(error);
        }
        /// <summary>
        /// Determines whether the specified file is still in access.
        /// </summary>
        /// <param name="fullFileName">Full name of the file to check.</param>
        /// <param name="wasInAccessBefore">Determines whether the file was in access before.</param>
        /// <returns>
        /// True if the file is still in access; otherwise False.
        /// </returns>
        public bool IsFileStillInAccess(string fullFileName, out bool wasInAccessBefore)
        {
            lock (this.locker)
            {

                // Lookup uses exact, case-sensitive string equality on FullName.
                var nextSyncFile = this.notAccessibleFiles.Find(f => f.FullName == fullFileName);

                // wasInAccessBefore is taken from the list before probing, so it stays true even
                // when the probe removes the entry.
                wasInAccessBefore = nextSyncFile != null;

                if (nextSyncFile != null)
                {
                    // Probing with removal drops the entry if it opens or fails with another
                    // error, so only a still-blocked file returns true.
                    if (this.ReviewNotAccessibleFile(nextSyncFile, true) == ReviewResult.StillNotAccessible)
                    {
                        return true;
                    }
                }
            }

            // Files that are not listed return false without being probed.
            return false;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a thread-pool thread, so the whole review runs under
            // the lock and adders wait until it finishes.
            lock (this.locker)
            {
                this.timerRunning = false;
                this.timer.Stop();
                List<FileDescription> accessibleAgaion = new List<FileDescription>();
                List<FileDescription> stillNotAccessible = new List<FileDescription>();
                // Reviews pass false, so nothing is removed here; items that opened stay listed
                // and count as accessible again on every later tick that runs.
                this.ReviewNotAccesibleFiles(false, accessibleAgaion, stillNotAccessible);
                List<DirectoryDescription> accessibleDirsAgaion = new List<DirectoryDescription>();
                List<DirectoryDescription> stillNotAccessibleDirs = new List<DirectoryDescription>();
                // Directories are reviewed after files, in the same tick and under the same lock.
                this.ReviewNotAccessibleDirectories(false, accessibleDirsAgaion, stillNotAccessibleDirs);

                if (accessibleAgaion.Any() || accessibleDirsAgaion.Any())
                {
                    Logger.Info(string.Format("At least one file is accessible again"));
                    // The event is raised while the lock is held; a handler on this thread may
                    // call back in because the lock is re-entrant, but other threads wait until it
                    // returns.
                    this.OnFileAccessibleAgain();
                }
                // Items ending in RemovedDueError do not keep the timer going, so the timer stops
                // once every probe either opened or failed otherwise.
                if (stillNotAccessible.Any() || stillNotAccessibleDirs.Any())
                {
                    Logger.Info(
                        string.Format(
                            "Still {0} files were not accessible - checking for access again in {1}ms",
                            this.notAccessibleFiles.Count,
                            ConsolidationTime));

                    this.timerRunning = true;
                    this.timer.Start();
                }
            }
        }
        /// <summary>
        /// Raises the <see cref="ItemAccessibleAgain"/> event.
        /// </summary>
        protected virtual void OnFileAccessibleAgain()
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler handler = this.ItemAccessibleAgain;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks whether the specified file is accessible again.
        /// </summary>
        /// <param name="notAccessibleFile">The not accessible file.</param>
        /// <param name="removeIfAccessibleOrException">if set to <c>true</c> [remove if accessible or exception].</param>
        /// <returns>The result of the review.</returns>
        private ReviewResult ReviewNotAccessibleFile(FileDescription notAccessibleFile, bool removeIfAccessibleOrException)
        {
            // isAccessible means the entry may be dropped: it is set both on success and on
            // unexpected errors.
            bool isAccessible = false;
            var accessible = ReviewResult.StillNotAccessible;
            try
            {
                Logger.Info(
                       string.Format(
                           "Checking if inaccessible file {0} is accessible again for synchronization",
                           notAccessibleFile.FullName));

                // Asks for full access while letting others share only for writing, so the open
                // fails if another process holds the file in a conflicting way.
                using (SafeFileHandle resFileHandle = ZlpIOHelper.CreateFileHandle(notAccessibleFile.FullName, ZetaLongPaths.Native.CreationDisposition.OpenExisting, ZetaLongPaths.Native.FileAccess.GenericAll, ZetaLongPaths.Native.FileShare.Write, false))
                {
                    using (var fs = new System.IO.FileStream(resFileHandle,
                        System.IO.FileAccess.ReadWrite))
                    {
                        // Reaching this point means the open succeeded; both objects are disposed
                        // right away, so the probe holds the file only briefly.
                        Logger.Info(
                            string.Format("File {0} is accessible again", notAccessibleFile.FullName));
                        isAccessible = true;
                        accessible = ReviewResult.AccessibleAgain;
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only the two in-use codes keep the file blocked; any other I/O error leads to
                // RemovedDueError.
                if (this.IsNotAccessibleExecption(ex))
                {
                    Logger.Info(string.Format("File {0} is still inaccessible", notAccessibleFile.FullName));
                    accessible = ReviewResult.StillNotAccessible;
                }
                else
                {
                    isAccessible = true;
                    accessible = ReviewResult.RemovedDueError;
                }
            }
            catch (Exception)
            {
                isAccessible = true;
                accessible = ReviewResult.RemovedDueError;
            }
            if (isAccessible & removeIfAccessibleOrException)
            {
                // Removal matches by FullName, so every entry with that name goes at once.
                this.notAccessibleFiles.RemoveAll(f => f.FullName == notAccessibleFile.FullName);
            }

            return accessible;
        }

        /// <summary>
        /// Checks all not accessible files whether they are accessible again.
        /// </summary>
        /// <param name="removeAccessibleFiles">if set to <c>true</c> [remove a file if it is accessible again or exception has been thrown].</param>
        /// <param name="accessibleAgainOut">The accessible again out.</param>
        /// <param name="stillNotAccessibleOut">The still not accessible out.</param>
        private void ReviewNotAccesibleFiles(
            bool removeAccessibleFiles,
            IList<FileDescription> accessibleAgainOut,
            IList<FileDescription> stillNotAccessibleOut)
        {
            // A null output list is replaced by a local one, so the caller gets no results for
            // that category.
            if (accessibleAgainOut == null)
            {
                accessibleAgainOut = new List<FileDescription>();
            }
            if (stillNotAccessibleOut == null)
            {
                stillNotAccessibleOut = new List<FileDescription>();
            }
            // Iterates over a copy because ReviewNotAccessibleFile may remove entries from
            // notAccessibleFiles.
            var files = new List<FileDescription>(this.notAccessibleFiles);
            foreach (var notAccessibleFile in files)
            {
                var result = this.ReviewNotAccessibleFile(notAccessibleFile, removeAccessibleFiles);
                if (result == ReviewResult.AccessibleAgain)
                {
                    accessibleAgainOut.Add(notAccessibleFile);
                }
                else if (result == ReviewResult.StillNotAccessible)
                {
                    stillNotAccessibleOut.Add(notAccessibleFile);
                }
            }
        }


        private ReviewResult ReviewNotAccessibleDirectory(
            DirectoryDescription notAccessibleDirectory,
            bool removeIfAccessibleOrException)
        {
            bool isAccessible = false;
            ReviewResult accessible;
            try
            {
                Logger.Info(
                    string.Format(
                        "Checking if inaccessible directory {0} is accessible again for synchronization",
                        notAccessibleDirectory.FullPath));

                DirectoryInfo di = new DirectoryInfo(notAccessibleDirectory.FullPath);

                // A non-null handle counts as accessible and is closed right away; null counts as
                // still blocked.
                var handle = DirectoryHelper.OpenExclusive(di);
                if (handle != null)
                {
                    handle.Close();
                    Logger.Info(
                        string.Format("Directory {0} is accessible again", notAccessibleDirectory.FullPath));
                    isAccessible = true;
                    accessible = ReviewResult.AccessibleAgain;
                }
                else
                {
                    Logger.Info(string.Format("Directory {0} is not accessible", notAccessibleDirectory.FullPath));
                    accessible = ReviewResult.StillNotAccessible;
                }
            }
            catch (Exception ex)
            {
                // Any exception drops the directory when removal is allowed, and it is logged
                // rather than thrown.
                isAccessible = true;
                accessible = ReviewResult.RemovedDueError;
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
            if (isAccessible && removeIfAccessibleOrException)
            {
                this.notAccessibleDirectories.RemoveAll(d => d.FullPath == notAccessibleDirectory.FullPath);
            }
            return accessible;
        }

        private void ReviewNotAccessibleDirectories(
            bool removeAccessibleDirectories,
            IList<DirectoryDescription> accessibleAgainOut,
            IList<DirectoryDescription> stillNotAccessibleOut)
        {
            // Unlike the file variant, both output lists must be non-null here.
            foreach (var notAccessibledirectory in this.notAccessibleDirectories)
            {
                var result = this.ReviewNotAccessibleDirectory(notAccessibledirectory, removeAccessibleDirectories);
                if (result == ReviewResult.AccessibleAgain)
                {
                    accessibleAgainOut.Add(notAccessibledirectory);
                }
                else if (result == ReviewResult.StillNotAccessible)
                {
                    stillNotAccessibleOut.Add(notAccessibledirectory);
                }
            }
        }

        public IEnumerable<string> GetNotAccessibleFiles()
        {
            lock (this.locker)
            {
                // Returns a copy built under the lock, so callers can enumerate it while the lists
                // change.
                var values = new List<string>();
                foreach (var item in this.notAccessibleFiles)
                {
                    values.Add(item.FullName);
                }

                return values;
            }
        }

        public IEnumerable<string> GetNotAccessibleDirectories()
        {
            lock (this.locker)
            {
                // Same copy-under-lock approach, listing FullPath values.
                var values = new List<string>();
                foreach (var item in this.notAccessibleDirectories)
                {
                    values.Add(item.FullPath);
                }

                return values;
            }
        }


        /// <summary>
        /// Determines whether the specified directory is still in access.
        /// </summary>
        /// <param name="fullPath">Path of the directory to check.</param>
        /// <param name="wasInAccessBefore">Determines whether the directory was in access before.</param>
        /// <returns>True if the directory is still in access; otherwise False.</returns>
        public bool IsDirectoryStillInAccess(string fullPath, out bool wasInAccessBefore)
        {
            lock (this.locker)
            {

                // Exact, case-sensitive match on FullPath; directories that are not listed return
                // false without a probe.
                var nextSyncDir = this.notAccessibleDirectories.Find(d => d.FullPath == fullPath);

                wasInAccessBefore = nextSyncDir != null;

                if (nextSyncDir != null)
                {
                    // Probing with removal drops the entry if it opens or errors, so only a
                    // still-blocked directory returns true.
                    if (this.ReviewNotAccessibleDirectory(nextSyncDir, true) == ReviewResult.StillNotAccessible)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds files to the list of not accessible files.
        /// </summary>
        /// <param name="files">The files to add to the list of not accessible files.</param>
        public void AddNotAccessibleFiles(params string[] files)
        {
            // Wraps each path in a FileDescription with only FullName set, then hands them to the
            // locked overload.
            var fileDescriptions = new List<FileDescription>();
            foreach (var item in files)
            {
                fileDescriptions.Add(new FileDescription { FullName = item });
            }
            this.AddNotAccessibleFiles(fileDescriptions.ToArray());
        }

        /// <summary>
        /// Adds files to the list of not accessible files.
        /// </summary>
        /// <param name="files">The files to add to the list of not accessible files.</param>
        public void AddNotAccessibleFiles(params FileDescription[] files)
        {
            lock (this.locker)
            {
                foreach (var file in files)
                {
                    Logger.Info(
                        string.Format(
                            "File {0} was not accessible during synchronization",
                            file.FullName));
                    // Duplicates by FullName are logged but not added again, and they do not reset
                    // the checksum again.
                    if (this.notAccessibleFiles.Find(f => f.FullName == file.FullName) == null)
                    {
                        this.notAccessibleFiles.Add(file);
                        // The reset applies to the file's parent directory; for example, a file
                        // inside Docs resets the Docs entry.
                        this.ResetDirectoryChecksumCreationTime((new FileInfo(file.FullName)).DirectoryName);
                    }
                }
                // Runs even when nothing new was added or the array was empty, so any call can
                // start an idle timer.
                this.StartTimerIfNotRunning();
            }
        }

        /// <summary>
        /// Adds the not accessible files.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ChecksumCreatorEventArgs" /> instance containing the event data.</param>
        public void AddNotAccessibleFiles(object sender, ChecksumCreatorEventArgs e)
        {
            // NotAccessibleFiles is copied to an array and goes through the same de-duplication.
            this.AddNotAccessibleFiles(e.NotAccessibleFiles.ToArray());
        }

        /// <summary>
        /// Adds directories to the list of not accessible directories.
        /// </summary>
        /// <param name="directories">The directories to add to the list of not accessible directories.</param>
        public void AddNotAccessibleDirectories(params string[] directories)
        {
            var directoryDescriptions = new List<DirectoryDescription>();
            foreach (var item in directories)
            {
                directoryDescriptions.Add(new DirectoryDescription { FullPath = item });
            }
            this.AddNotAccessibleDirectories(directoryDescriptions.ToArray());
        }

        /// <summary>
        /// Adds directories to the list of not accessible directories.
        /// </summary>
        /// <param name="directories">The directories to add to the list of not accessible directories.</param>
        public void AddNotAccessibleDirectories(params DirectoryDescription[] directories)
        {
            lock (this.locker)
            {
                foreach (var directory in directories)
                {
                    Logger.Info(
                        string.Format(
                            "Directory {0} was not accessible during synchronization",
                            directory.FullPath));
                    // The same de-duplication rules apply as for files, compared by FullPath.
                    if (this.notAccessibleDirectories.Find(d => d.FullPath == directory.FullPath) == null)
                    {
                        this.notAccessibleDirectories.Add(directory);
                        // For a directory, its own checksum timestamp is reset rather than its
                        // parent's.
                        ResetDirectoryChecksumCreationTime(directory.FullPath);
                    }
                }
                this.StartTimerIfNotRunning();
            }
        }

        /// <summary>
        /// Starts the timer if not running.
        /// </summary>
        private void StartTimerIfNotRunning()
        {
            // If a tick is already pending, the countdown is not restarted, so new items wait at
            // most until that tick.
            if (!timerRunning)
            {
                Logger.Info(
                    string.Format(
                        "{0} files were not accessible during synchronization - checking for access again in {1}ms",
                        this.notAccessibleFiles.Count,
                        ConsolidationTime));
                this.timerRunning = true;
                this.timer.Start();
            }
            else
            {
                Logger.Info("Retry timer is still running");
            }
        }

        /// <summary>
        /// Runs inside the lock when called from the add methods; database errors are logged and
        /// swallowed, so the item stays listed anyway.
        /// </summary>
        private void ResetDirectoryChecksumCreationTime(string directoryPath)
        {
            try
            {
                // The lookup key must end with the separator: C:\Sync\Docs becomes C:\Sync\Docs\,
                // and a path that already ends with one is unchanged.
                if (!directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    directoryPath = directoryPath + Path.DirectorySeparatorChar;
                }

                // Each call uses a fresh unit of work that is disposed afterward; SaveChanges runs
                // only when the directory was found.
                using (var uow = IocContainer.Get<IUnitOfWork>())
                {
                    var dir = uow.CyleVelDirectoryRepository.FindByName(directoryPath);
                    if (dir != null)
                    {
                        // Sets the creation time to the earliest DateTime value; only the
                        // timestamp changes here, and the stored Checksum is kept.
                        dir.ChecksumCreatedOn = DateTime.MinValue.ToUniversalTime();
                        uow.CyleVelDirectoryRepository.Update(dir);
                        uow.SaveChanges("ResetDirectoryChecksumCreationTime");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to reset the checksum creation timestamp of directory {0} ", directoryPath));
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the not accessible directories.
        /// </summary>
        public void ClearNotAccessibleDirectories()
        {
            lock (this.locker)
            {
                // Clearing does not stop a pending timer; the next tick then finds no blocked
                // items and does not start it again.
                this.notAccessibleDirectories.Clear();
            }
        }

        /// <summary>
        /// Clears the not accesible files.
        /// </summary>
        public void ClearNotAccesibleFiles()
        {
            lock (this.locker)
            {
                this.notAccessibleFiles.Clear();
            }
        }
    }
}
