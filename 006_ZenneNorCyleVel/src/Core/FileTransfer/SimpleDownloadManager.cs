/*
 * Downloads one remote drive file into a hidden .driveDownloads folder under the account's main
 * folder, then hands the finished file to the registered completion handlers. DownloadFile calls
 * Download. Download first tries to copy a local or trashed file with the same checksum; otherwise
 * it calls TransferData, which fetches one chunk per call into a temporary file. A result is
 * returned only once that file is complete and its checksum matches. The chunk size is kept in
 * maxDownloadPerRequest, adapts to how long each request took, and is reset when a file completes.
 * The instance holds a single current download, which matches the fixed count of one reported by
 * its count properties.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32.SafeHandles;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.DateTime;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using System;
using System.Collections.Generic;
using System.Linq;
using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// Acts as download manager, speed measure and completion handler in one class; as a completion
    /// handler it moves the finished temporary file to its final destination.
    /// </summary>
    public class SimpleDownloadManager : IDownloadManager, ITransferSpeedMeasure, IFileTransferCompletedHandler
    {
        /// <summary>
        /// Starting and reset chunk size: 716800 bytes is 700 KB. It is set by the constructor and
        /// set again after each completed file.
        /// </summary>
        private const uint DOWNLOAD_CHUNK_SIZE = 716800;
        /// <summary>
        /// Upper bound for the adaptive chunk size: 52428800 bytes is 50 MB.
        /// </summary>
        private const uint DOWNLOAD_CHUNK_MAXSIZE = 52428800;

        /// <summary>
        /// Total bytes fetched by TransferData over the life of this instance. Nothing here resets
        /// it, so AverageBytesPerSecond is a lifetime average.
        /// </summary>
        private long transferByteCounter;
        /// <summary>
        /// Total seconds spent inside the request calls that produced transferByteCounter; it is
        /// the divisor for AverageBytesPerSecond.
        /// </summary>
        private double transferSecondCounter;

        #region Events

        /// <summary>
        /// This event fires when the specified CyleVelItem is being downloaded
        /// </summary>
        /// <param name="sender">An Object that contains the event data</param>
        /// <param name="e">The <see cref="DownloadManagerEventArgs"/> instance containing the event data.</param>
        public event DownloadManagerEventHandler DownloadStarted;

        /// <summary>
        /// This event fires during the data transfer process and indicates the progress of the bytes sent and the total number of bytes to send.
        /// </summary>
        /// <param name="sender">An Object that contains the event data</param>
        /// <param name="e">The <see cref="DownloadManagerEventArgs"/> instance containing the event data.</param>
        public event DownloadManagerEventHandler DataTransfered;

        /// <summary>
        /// This event fires when the specified CyleVelItem finishes downloading
        /// </summary>
        /// <param name="sender">An Object that contains the event data</param>
        /// <param name="e">The <see cref="DownloadManagerEventArgs"/> instance containing the event data.</param>
        public event DownloadManagerEventHandler DownloadCompleted;

        /// <summary>
        /// This event fires when an error occurs during the download operation
        /// </summary>
        /// <param name="sender">An Object that contains the event data</param>
        /// <param name="e">The <see cref="DownloadManagerEventArgs"/> instance containing the event data.</param>
        public event DownloadManagerEventHandler DownloadError;

        /// <summary>
        /// Occurs when a download is stopped.
        /// </summary>
        public event DownloadManagerEventHandler DownloadStopped;

        /// <summary>
        /// Occurs when a download was resumed.
        /// </summary>
        public event DownloadManagerEventHandler DownloadResumed;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts idle with the 700 KB chunk size. Any exception is logged, with its stack trace at
        /// verbose level, and rethrown.
        /// </summary>
        public SimpleDownloadManager()
        {
            try
            {
                isWorking = false;
                maxDownloadPerRequest = DOWNLOAD_CHUNK_SIZE;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                throw;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Fetches at most one chunk per call into the temporary file. Returns true only when that
        /// file has reached the expected length and its checksum matches; false means more calls
        /// are needed. A checksum mismatch deletes the temporary file and throws
        /// InvalidDataException.
        /// </summary>
        public bool TransferData(CyleVelDownloadItem download)
        {
            // A request is made when bytes remain (Offset differs from Length), or when the file
            // is empty and no temporary file exists yet. In the empty case the zero-length request
            // still opens the file and so creates it.
            if ((download.Length == 0 && !Alphaleonis.Win32.Filesystem.File.Exists(download.TemporaryDownloadDestination)) || download.Length != download.Offset)
            {
                // Remaining bytes, capped by the current chunk size. For example, Length 2,000,000
                // and Offset 716,800 leave 1,283,200, which a 716,800 byte limit cuts to 716,800.
                long length = download.Length - download.Offset;
                if (length > maxDownloadPerRequest)
                    length = maxDownloadPerRequest;

                // OpenAlways reuses an existing partial temporary file and creates it when
                // missing, so earlier chunks are kept between calls.
                using (SafeFileHandle handle = ZlpIOHelper.CreateFileHandle(download.TemporaryDownloadDestination, CreationDisposition.OpenAlways, (ZetaLongPaths.Native.FileAccess)4, (ZetaLongPaths.Native.FileShare)2))
                using (System.IO.FileStream stream = new System.IO.FileStream(handle, System.IO.FileAccess.ReadWrite))
                {
                    DriveDownloadRequest request = new DriveDownloadRequest(stream, download.RootFolder.RemoteFolderId, download.RemoteDirectoryPath, new FileVersion(download.RemoteFileName, download.Checksum), download.Offset, length, 7);
                    // A freshly opened stream is at position 0, so seeking from Current here
                    // places it at Offset before the request runs.
                    stream.Seek(download.Offset, System.IO.SeekOrigin.Current);

                    if (RemoteSettingsCache.GetSettings(download.RootFolder.Account).SupportedApiVersion > new Version("1.0.0.0"))
                    {
                        // If the Version is greater than 1.0.0.0 set the file exclutions.
                        List<FilePattern> excludedIgnorePatterns = new List<FilePattern>().ExtendIgnoredFilesPatterns(download.RootFolder).ToList();
                        excludedIgnorePatterns.Log();
                        request.FileExclusions = excludedIgnorePatterns;
                    }

                    // Only the request call is timed; opening the file and building exclusion
                    // patterns fall outside the measured span.
                    DateTime start = DateTime.Now;

                    Executor executor = IocContainer.Get<IConnectionManager>().GetExecutor(download.RootFolder.Account, true);
                    request.GetResponse(executor);

                    TimeSpan duration = DateTime.Now - start;

                    // Exposes the size of the chunk just requested.
                    LastDownloadedLength = length;

                    // Lifetime counters feed the average below; each chunk adds its bytes and its
                    // request seconds.
                    transferByteCounter += length;
                    transferSecondCounter += duration.TotalSeconds;

                    // Records progress as Offset plus this chunk, for example 716,800 + 716,800 =
                    // 1,433,600. Offset itself is not changed here.
                    download.DownloadedLengh = download.Offset + length;
                    // Rate of this chunk alone: requested bytes divided by the seconds the request
                    // took.
                    BytesPerSecond = length / duration.TotalSeconds;
                    AverageBytesPerSecond = transferByteCounter / transferSecondCounter;

                    // A fast chunk (under 5 seconds) grows the next chunk only when it was smaller
                    // than the whole file. Chunks taking 5 to 10 seconds leave the size unchanged.
                    if (duration.TotalSeconds < 5 && length < download.Length)
                    {
                        if (maxDownloadPerRequest < DOWNLOAD_CHUNK_MAXSIZE)
                        {
                            // The factor is 5 seconds divided by the duration, truncated to a
                            // whole number: 1 second gives 5, 2 seconds gives 2, and 3 seconds
                            // gives 1, so no growth.
                            uint multi = (uint)Math.Min(5 / duration.TotalSeconds, DOWNLOAD_CHUNK_MAXSIZE);
                            // Multiplies as ulong so the product cannot wrap before the cap
                            // applies. For example, 716,800 × 5 = 3,584,000 bytes (3500 KB), while
                            // 716,800 × 100 would be capped at 52,428,800.
                            maxDownloadPerRequest = (uint)Math.Min((ulong)maxDownloadPerRequest * multi, DOWNLOAD_CHUNK_MAXSIZE);

                            Logger.Info(string.Format("Set new download transfer size to: {0} kb", maxDownloadPerRequest / 1024));
                        }
                    }
                    else if (duration.TotalSeconds > 10)
                    {
                        // A slow chunk shrinks the size in proportion: a 20 second chunk gives 2
                        // and halves the size, and 15 seconds divides it by 1.5.
                        double differenceTimes = duration.TotalSeconds / 10;
                        if (differenceTimes > 0)
                            maxDownloadPerRequest = (uint)(maxDownloadPerRequest / differenceTimes);

                        Logger.Info(string.Format("Set new download transfer size to: {0} kb", maxDownloadPerRequest / 1024));
                    }

                    // Raised once per chunk, after the progress and speed figures above are
                    // updated.
                    OnDataTransfered(download);
                }
            }

            // Completion is judged by the size of the temporary file on disk, not by
            // DownloadedLengh.
            Alphaleonis.Win32.Filesystem.FileInfo file = new Alphaleonis.Win32.Filesystem.FileInfo(download.TemporaryDownloadDestination);
            if (file.Length == download.Length)
            {
                Logger.Info(string.Format("Download of file {0} completed ", file.FullName));
                // Resets the chunk size so the next file starts again at 700 KB.
                maxDownloadPerRequest = DOWNLOAD_CHUNK_SIZE;

                // Checksums the whole temporary file to compare it with the expected value carried
                // by the download item.
                string checksum = IocContainer.Get<IChecksum>().ChecksumFromFile(download.TemporaryDownloadDestination, System.IO.FileAccess.Read);

                if (download.Checksum != checksum)
                {
                    if (Alphaleonis.Win32.Filesystem.File.Exists(download.TemporaryDownloadDestination))
                        Alphaleonis.Win32.Filesystem.File.Delete(download.TemporaryDownloadDestination);

                    // The exception leaves TransferData here; Download's catch clears the flag as
                    // well and reports the error.
                    isWorking = false;

                    string message = string.Format("Error downloading file {0}. The checksum of the downloaded file is different than the expected checksum.", download.TemporaryDownloadDestination);

                    Logger.Error(message);
                    throw new System.IO.InvalidDataException(message);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs one download step. It resolves destinations, then skips the transfer for virtual
        /// files or when a matching local copy exists; otherwise it transfers one chunk. Returns a
        /// DownloadFinished only when the file is finished; null means not yet finished or a
        /// failure already reported in the catch.
        /// </summary>
        private DownloadFinished Download(CyleVelDownloadItem download)
        {
            isWorking = true;
            DownloadFinished result = null;

            // Both lookups run before any path checks and find candidates by checksum only.
            CyleVelFile existingItem = ExistingItem(download);
            CyleVelDeletedItem existingTrashItem = ExistingTrashItem(download);

            string directoryPath = DirectoryManager.Instance.RemotePathToLocalPath(download.RootFolder, download.RemoteDirectoryPath);
            string fullDestination = directoryPath + download.RemoteFileName;

            // Rebuilds the shared downloadPath field for this account; it is the same folder that
            // GetDownloadPath creates.
            downloadPath = Path.Combine(download.RootFolder.Account.MainFolderPath, ".driveDownloads");
            if (!downloadPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                downloadPath += Path.DirectorySeparatorChar;

            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(downloadPath))
            {
                DirectoryInfo info = Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(downloadPath);
                // The staging folder is created hidden and system.
                info.Attributes = System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory;
            }

            // The temporary name appends the hash of the remote directory path in parentheses, so
            // same-named files from different remote folders get different temporary files. A
            // later step for the same item reuses the same partial file.
            download.TemporaryDownloadDestination = Path.Combine(downloadPath, string.Format("{0}({1})", download.RemoteFileName, download.RemoteDirectoryPath.GetHashCode()));

            // Rejects names that resolve outside their folder, such as a RemoteFileName containing
            // .. segments. This throw happens before the try block, so no DownloadError event or
            // error-manager entry is produced.
            if (!IsWithinFolder(directoryPath, fullDestination) || !IsWithinFolder(downloadPath, download.TemporaryDownloadDestination))
            {
                isWorking = false;
                string message = string.Format("The file name {0} does not resolve to a location inside {1}.", download.RemoteFileName, directoryPath);
                Logger.Error(message);
                throw new System.IO.InvalidDataException(message);
            }

            try
            {
                // Exposed through CurrentDownloads while this step runs; cleared again on every
                // path out of the try.
                currentDownload = download;

                OnDownloadStarted(download);
                bool transferDataNecessary = true;

                // Virtual files need no data. The handler set is still run with the final
                // destination, its result is ignored, and the finished download carries a null
                // FullLocalDestination.
                if (download.Virtual)
                {
                    Logger.Verbose(string.Format("No need to download file {0}; This file is marked as \"virtual\".", download.RemoteFileName));
                    FileTransferCompletedHandlerSetExtension.HandleDownloadCompleted(IocContainer.Get<IFileTransferCompletedHandlerSet>(), download, fullDestination);
                    result = FinishDownload(download, null);
                    currentDownload = null;
                    isWorking = false;
                    return result;
                }

                // When a local file with the checksum exists, the trash is not tried, even if that
                // copy fails. A failed copy falls through to a normal transfer.
                if (existingItem != null)
                {
                    bool hasCopiedExisting = CopyFromExistingSource(existingItem.FullName, directoryPath, download.RemoteFileName, download.Checksum);
                    if (hasCopiedExisting)
                    {
                        result = FinishDownload(download, fullDestination);
                        transferDataNecessary = false;
                    }
                }
                else if (existingTrashItem != null && CopyFromExistingSource(existingTrashItem.FullName, directoryPath, download.RemoteFileName, download.Checksum))
                {
                    result = FinishDownload(download, fullDestination);
                    transferDataNecessary = false;
                }

                // The copy path does not run the handler set, because the file was written
                // straight to its destination.
                if (transferDataNecessary)
                {
                    // A false result means only part of the file is present; control falls through
                    // with result still null.
                    if (TransferData(download))
                    {
                        bool downloadHandledResult = FileTransferCompletedHandlerSetExtension.HandleDownloadCompleted(IocContainer.Get<IFileTransferCompletedHandlerSet>(), download, fullDestination);
                        if (downloadHandledResult)
                        {
                            result = FinishDownload(download, fullDestination);
                            currentDownload = null;
                            isWorking = false;
                            return result;
                        }
                        // An unhandled completion becomes an exception and goes through the catch
                        // below like any other failure.
                        throw new Exception(string.Format("Download {0} was not handled by any download handler", download.FullLocalDestination));
                    }
                }

                currentDownload = null;
                isWorking = false;
            }
            catch (Exception ex)
            {
                // Failures are reported, not rethrown: after this handling the method returns
                // result, normally null.
                currentDownload = null;
                isWorking = false;

                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);

                OnDownloadError(download, ex);

                ITemporaryFilesystemItemHandler temporaryFilesystemItemHandler = IocContainer.Get<ITemporaryFilesystemItemHandler>();
                IFileSystemItemInAccessHandler fileSystemItemInAccessHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();

                // Files that could not be accessed are recorded as such and skip the
                // temporary-file, directory and error-manager handling.
                if (fileSystemItemInAccessHandler.IsNotAccessibleExecption(ex))
                {
                    fileSystemItemInAccessHandler.AddNotAccessibleFiles(new string[] { fullDestination });
                }
                else
                {
                    // Registers the final destination with the temporary-item handler.
                    temporaryFilesystemItemHandler.AddFile(fullDestination);

                    string filePath = new FileInfo(fullDestination).DirectoryName + Path.DirectorySeparatorChar;

                    using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
                    {
                        // The directory record is looked up by its local path with a trailing
                        // separator. Its ChecksumCreatedOn is set to DateTime.MinValue and saved.
                        CyleVelDirectory directory = unitOfWork.CyleVelDirectoryRepository.FindByName(filePath);
                        if (directory != null)
                        {
                            directory.ChecksumCreatedOn = DateTime.MinValue;
                            unitOfWork.CyleVelDirectoryRepository.Update(directory);
                            unitOfWork.SaveChanges("Download");
                        }
                    }

                    // Reports a synchronization error tied to the root folder, the local directory
                    // and the file name.
                    IocContainer.Get<IErrorManager>().AddError(
                        new LocalExceptionSynchronizationError(
                            download.RootFolder,
                            ex,
                            directoryPath,
                            download.RemoteFileName,
                            "client"),
                        true,
                        false);
                }
            }
            return result;
        }

        /// <summary>
        /// True only when path lies strictly inside folder once both are made absolute. The added
        /// separator stops C:\a\dir from matching C:\a\dirX, and the length check rejects folder
        /// itself. The comparison ignores case.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path)
        {
            string basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Moves the completed temporary file to its final name, deleting any file already there
        /// first. Throws if the destination still does not exist afterwards.
        /// </summary>
        private void FileTransferCompletedHandler(CyleVelDownloadItem download, string fullDestination)
        {
            if (Alphaleonis.Win32.Filesystem.File.Exists(fullDestination))
                Alphaleonis.Win32.Filesystem.File.Delete(fullDestination);

            Alphaleonis.Win32.Filesystem.File.Move(download.TemporaryDownloadDestination, fullDestination);

            if (!Alphaleonis.Win32.Filesystem.File.Exists(fullDestination))
                throw new System.IO.FileNotFoundException(string.Format("File {0} could not be created", fullDestination));
        }

        /// <summary>
        /// Moves a completed regular download into place; virtual files have no data to move.
        /// </summary>
        bool IFileTransferCompletedHandler.FileTransferCompleted(CyleVelDownloadItem download, string fullDestination)
        {
            if (download.Virtual)
            {
                return false;
            }

            FileTransferCompletedHandler(download, fullDestination);
            return true;
        }

        /// <summary>
        /// Sets FullLocalDestination (null for virtual files), raises DownloadCompleted, and wraps
        /// the single item in a DownloadFinished.
        /// </summary>
        private DownloadFinished FinishDownload(CyleVelDownloadItem download, string fullDestination)
        {
            download.FullLocalDestination = fullDestination;
            OnDownloadCompleted(download);

            return new DownloadFinished(new CyleVelDownloadItem[] { download });
        }

        /// <summary>
        /// Returns only the first repository match for the checksum, and only when that file still
        /// exists on disk; later matches are never tried.
        /// </summary>
        private CyleVelFile ExistingItem(CyleVelDownloadItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            ICyleVelFileRepository repository = IocContainer.Get<ICyleVelFileRepository>();
            CyleVelFile cyleVelFile = null;

            foreach (CyleVelFile existingItem in repository.FindByChecksum(item.Checksum))
            {
                cyleVelFile = existingItem;
                break;
            }

            if (cyleVelFile != null && Alphaleonis.Win32.Filesystem.File.Exists(cyleVelFile.FullName))
                return cyleVelFile;

            return null;
        }

        /// <summary>
        /// Same rule as ExistingItem, applied to deleted items: first checksum match only, and only
        /// if its file is still on disk.
        /// </summary>
        private CyleVelDeletedItem ExistingTrashItem(CyleVelDownloadItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            ICyleVelDeletedItemRepository repository = IocContainer.Get<ICyleVelDeletedItemRepository>();
            CyleVelDeletedItem oxTrashDriveItem = null;

            foreach (CyleVelDeletedItem existingItem in repository.FindByChecksum(item.Checksum))
            {
                oxTrashDriveItem = existingItem;
                break;
            }

            if (oxTrashDriveItem != null && Alphaleonis.Win32.Filesystem.File.Exists(oxTrashDriveItem.FullName))
                return oxTrashDriveItem;

            return null;
        }

        /// <summary>
        /// Copies a local file to the destination only after re-checksumming it against the
        /// expected value. Returns false, so a normal transfer follows, when the checksum differs,
        /// cannot be computed, or the source is the destination itself.
        /// </summary>
        private bool CopyFromExistingSource(string sourceFullName, string destinationPath, string destinationFileName, string destinationFileChecksum)
        {
            if (!destinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                destinationPath += Path.DirectorySeparatorChar;

            string fullDestination = destinationPath + destinationFileName;

            // Logged before the checks, so it appears even when no copy is made.
            Logger.Verbose(string.Format("No need to download file {0}; Copy it from existing source {1}", fullDestination, sourceFullName));

            try
            {
                if (IocContainer.Get<IChecksum>().ChecksumFromFile(sourceFullName, System.IO.FileAccess.Read) != destinationFileChecksum)
                    return false;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                return false;
            }

            // Paths are compared case-insensitively through ToUpper, so copying a file onto itself
            // is skipped.
            if (fullDestination.ToUpper() == sourceFullName.ToUpper())
                return false;

            // Overwrites any file already at the destination.
            Alphaleonis.Win32.Filesystem.File.Copy(sourceFullName, fullDestination, true);

            if (!Alphaleonis.Win32.Filesystem.File.Exists(fullDestination))
                throw new System.IO.FileNotFoundException(fullDestination + " could not be created");

            return true;
        }
        #endregion

        #region Events Methods
        protected virtual void OnDownloadStarted(CyleVelDownloadItem download)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot make it null; each raiser below follows the same
            // pattern.
            var handler = DownloadStarted;

            if (handler != null)
            {
                DownloadManagerEventArgs args = new DownloadManagerEventArgs();
                args.Download = download;

                handler(this, args);
            }
        }
        protected virtual void OnDataTransfered(CyleVelDownloadItem download)
        {
            Logger.Verbose("Chunk download finished: " + download.RemoteFileName);

            var handler = DataTransfered;

            if (handler != null)
            {
                DownloadManagerEventArgs args = new DownloadManagerEventArgs();
                args.Download = download;

                handler(this, args);
            }
        }
        protected virtual void OnDownloadCompleted(CyleVelDownloadItem download)
        {
            Logger.Verbose("Download completed: " + download.RemoteFileName);

            var handler = DownloadCompleted;

            if (handler != null)
            {
                DownloadManagerEventArgs args = new DownloadManagerEventArgs();
                args.Download = download;

                handler(this, args);
            }
        }
        /// <summary>
        /// The event args carry the exception alongside the download.
        /// </summary>
        protected virtual void OnDownloadError(CyleVelDownloadItem download, Exception exception)
        {
            var handler = DownloadError;

            if (handler != null)
            {
                DownloadManagerEventArgs args = new DownloadManagerEventArgs();
                args.Download = download;
                args.Exception = exception;

                handler(this, args);
            }
        }

        protected virtual void OnDownloadStopped(CyleVelDownloadItem download)
        {
            var handler = DownloadStopped;

            if (handler != null)
            {
                DownloadManagerEventArgs args = new DownloadManagerEventArgs();
                args.Download = download;

                handler(this, args);
            }
        }

        protected virtual void OnDownloadResumed(CyleVelDownloadItem download)
        {
            var handler = DownloadResumed;

            if (handler != null)
            {
                DownloadManagerEventArgs args = new DownloadManagerEventArgs();
                args.Download = download;

                handler(this, args);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Runs one Download step and returns a one-element array with the DownloadFinished.
        /// Returns null when the file is not yet complete or the step failed.
        /// </summary>
        public IRequest[] DownloadFile(CyleVelDownloadItem download)
        {
            StopWatch stopWatch = StopWatch.StartNew();
            DownloadFinished downloadFinished = Download(download);
            stopWatch.Stop();

            if (downloadFinished != null)
                return new IRequest[]{
                    downloadFinished
                };
            return null;
        }

        /// <summary>
        /// Puts the downloads in the order the registered download strategy hands them out.
        /// </summary>
        public IList<DownloadFileRequest> OrderDownloads(IEnumerable<DownloadFileRequest> downloads)
        {
            var strategy = IocContainer.Get<IDownloadStrategy>();
            // Each request becomes a new key carrying only its Length and Offset, so the strategy
            // chooses by those two values alone. Each pass removes one chosen request until none
            // remain; empty input gives an empty list.
            var pending = downloads.ToDictionary(d => new CyleVelDownloadItem { Length = d.Length, Offset = d.Offset });
            var ordered = new List<DownloadFileRequest>();
            while (pending.Count > 0)
            {
                // The strategy sees the keys still pending on every pass, never those already
                // ordered.
                var next = strategy.GetNextDownload(pending.Keys.ToArray());
                ordered.Add(pending[next]);
                pending.Remove(next);
            }
            return ordered;
        }
        #endregion

        #region Properties
        private string downloadPath;

        /// <summary>
        /// The setter appends a trailing separator when missing. Download and GetDownloadPath
        /// overwrite this value per account.
        /// </summary>
        public string DownloadPath
        {
            get { return downloadPath; }
            set
            {
                downloadPath = value;
                if (!downloadPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    downloadPath += Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Builds the account's .driveDownloads folder path with a trailing separator and stores it
        /// in downloadPath. Creates the folder as hidden and system when absent.
        /// </summary>
        public string GetDownloadPath(Account account)
        {
            downloadPath = Path.Combine(account.MainFolderPath, ".driveDownloads");
            if (!downloadPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                downloadPath += Path.DirectorySeparatorChar;

            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(downloadPath))
            {
                DirectoryInfo info = Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(downloadPath);
                info.Attributes = System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Directory;
            }

            return downloadPath;
        }

        /// <summary>
        /// Set true when Download begins; cleared on its return paths, in its catch, and when
        /// TransferData rejects a checksum.
        /// </summary>
        private bool isWorking;
        /// <summary>
        /// Gets a boolean value indicating whether the download manager is currently working
        /// </summary>
        public bool IsWorking { get { return isWorking; } }

        /// <summary>
        /// This number indicates how many downloads are currently processing
        /// in eachother.
        /// </summary>
        public int CurrentCount { get { return 1; } }

        /// <summary>
        /// This number indicates the number of downloads that are in queue to
        /// be processed
        /// </summary>
        public int QueueCount { get { return 1; } }

        /// <summary>
        /// Fixed at one; setting it throws NotSupportedException regardless of the value.
        /// </summary>
        public int SimultaneousDownloads
        {
            get { return 1; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Current adaptive chunk size in bytes. TransferData grows, shrinks and resets it, and an
        /// external set takes effect on the next chunk.
        /// </summary>
        private uint maxDownloadPerRequest;
        public uint MaxDownloadPerRequest
        {
            get
            {
                return maxDownloadPerRequest;
            }
            set
            {
                maxDownloadPerRequest = value;
            }
        }
        /// <summary>
        /// Bytes requested in the latest chunk; it is set only by TransferData.
        /// </summary>
        public long LastDownloadedLength { get; private set; }

        private CyleVelDownloadItem currentDownload;

        public IReadOnlyCollection<CyleVelDownloadItem> CurrentDownloads
        {
            get
            {
                // Always a one-element list; the element is null when no download is in progress.
                return new List<CyleVelDownloadItem>() { currentDownload }.AsReadOnly();
            }
        }

        /// <summary>
        /// Per-chunk rate from the latest request, while AverageBytesPerSecond divides lifetime
        /// bytes by lifetime request seconds. TransferData overwrites both after each chunk.
        /// </summary>
        public double BytesPerSecond { get; set; }
        public double AverageBytesPerSecond { get; set; }

        #endregion
    }
}
