/*
 * Uploads one local file per call by reading it from the item's Offset in chunks, each sent as a
 * DriveUploadRequest and answered before the next is read, then turns the last server answer's
 * actions into follow-up requests. The chunk size starts at UPLOAD_CHUNK_SIZE, is adapted after
 * each chunk by MeasureSpeed and returns to the start size after each successful file. Upload sets
 * isWorking and currentUpload and clears them in its finally block, and IsWorking, CurrentCount
 * and CurrentUploads report them. Failures inside the transfer are logged, raised as UploadError
 * and recorded either as an inaccessible file or as an error with the directory marked for
 * checksumming again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.Core.FileTransfer.MimeType;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// Uploads one file at a time in chunks (DriveUploadRequest) from the local file below the root
    /// folder, and turns the server's answer into the next requests.
    /// </summary>
    public class SimpleUploadManager : IUploadManager, ITransferSpeedMeasure
    {
        /// <summary>
        /// Starting chunk size, 716800 bytes (700 KiB), restored after each successful file and
        /// used as the floor when MeasureSpeed grows the chunk.
        /// </summary>
        private const uint UPLOAD_CHUNK_SIZE = 716800;
        /// <summary>
        /// Upper bound for growth, 52428800 bytes (50 MiB); the shrinking branch does not use it.
        /// </summary>
        private const uint UPLOAD_CHUNK_MAXSIZE = 52428800;

        /// <summary>
        /// Running totals over every chunk this instance has sent; nothing shown resets them, so
        /// AverageBytesPerSecond covers the instance's whole life.
        /// </summary>
        private long transferByteCounter;
        private double transferSecondCounter;

        #region Events

        /// <summary>
        /// This event fires when the upload of a file starts.
        /// </summary>
        public event UploadManagerEventHandler UploadStarted;

        /// <summary>
        /// This event fires when the upload of a file is complete.
        /// </summary>
        public event UploadManagerEventHandler UploadCompleted;

        /// <summary>
        /// This event fires when an error occurs during the upload.
        /// </summary>
        public event UploadManagerEventHandler UploadError;

        /// <summary>
        /// Occurs when an upload is stopped.
        /// </summary>
        public event UploadManagerEventHandler UploadStopped;

        /// <summary>
        /// Occurs when an upload was resumed.
        /// </summary>
        public event UploadManagerEventHandler UploadResumed;

        #endregion

        #region Constructor

        public SimpleUploadManager()
        {
            isWorking = false;
            maxUploadPerRequest = UPLOAD_CHUNK_SIZE;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Uploads the file from the item's offset on and returns the requests for the actions the
        /// server answered with. An error is reported to the error manager and gives no requests.
        /// </summary>
        public IList<IRequest> Upload(CyleVelUploadItem upload)
        {
            var rootFolder = upload.RootFolder;
            // The file name is appended without a separator, so the returned directory path must
            // already end in one.
            var directoryPath = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, upload.RemoteDirectoryPath);
            var fullName = directoryPath + upload.RemoteFileName;
            var result = new List<IRequest>();

            // Set before the try so the finally block clears them whether the upload succeeds or
            // fails.
            isWorking = true;
            currentUpload = upload;

            try
            {
                OnUploadStarted(upload);

                var executor = IocContainer.Get<IConnectionManager>().GetExecutor(rootFolder.Account, true);
                var device = IocContainer.Get<IDeviceInformation>().GetClientDeviceString();
                var pushToken = IocContainer.Get<IPushToken>().PushToken;
                var diagnostics = IocContainer.Get<IConfiguration>().ServerDiagnostic;
                var contentType = IocContainer.Get<IMimeTypeFactory>().GetMimeTypeForFile(fullName);
                // Only items marked VersionNecessary look up the acknowledged version; otherwise a
                // null original version goes with every chunk.
                var originalVersion = upload.VersionNecessary ? GetOriginalVersion(upload) : null;
                var newVersion = new FileVersion(upload.RemoteFileName, upload.Checksum);

                DriveUploadResponse response = null;
                // FileShare.ReadWrite lets other processes keep the file open for reading and
                // writing during the upload; if it shrinks meanwhile, the read loop below notices.
                using (var stream = Alphaleonis.Win32.Filesystem.File.Open(fullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    var totalLength = stream.Length;
                    // A negative stored offset is treated as 0, and Length is replaced by the real
                    // size taken from the stream.
                    var offset = Math.Max(upload.Offset, 0);
                    upload.Length = totalLength;

                    // The do-while runs at least once, so an empty file still sends one request
                    // with zero bytes.
                    do
                    {
                        var length = totalLength - offset;
                        // NoChunks true sends the whole rest in one request; null or false caps
                        // it. Example: 2000000 bytes from offset 0 with a cap of 716800 that stays
                        // unchanged gives chunks of 716800, 716800 and 566400.
                        if (upload.NoChunks != true && length > maxUploadPerRequest)
                        {
                            length = maxUploadPerRequest;
                        }

                        var buffer = new byte[length];
                        stream.Seek(offset, System.IO.SeekOrigin.Begin);
                        var read = 0;
                        // Read may return fewer bytes than asked, so it repeats until the buffer
                        // is full; a return of 0 means the file got shorter after its length was
                        // taken, and the exception ends the upload through the catch block.
                        while (read < length)
                        {
                            var count = stream.Read(buffer, read, (int)(length - read));
                            if (count <= 0)
                            {
                                throw new System.IO.EndOfStreamException(string.Format("File {0} got shorter while it was uploaded", fullName));
                            }
                            read += count;
                        }

                        // The measured time covers only the request and its response, not reading
                        // from disk.
                        var start = DateTime.Now;
                        using (var data = new System.IO.MemoryStream(buffer))
                        {
                            var request = new DriveUploadRequest(data, rootFolder.RemoteFolderId, upload.RemoteDirectoryPath, originalVersion, newVersion, contentType, offset, totalLength, device, pushToken)
                            {
                                Diagnostics = diagnostics
                            };
                            // Each response replaces the one before, so after the loop only the
                            // answer to the last chunk is used.
                            response = request.GetResponse(executor);
                        }
                        var duration = DateTime.Now - start;

                        offset += length;
                        // Written back after each chunk whose request returned, so after a failure
                        // the item shows how many bytes got through.
                        upload.Offset = offset;
                        LastUploadLength = length;
                        MeasureSpeed(length, duration, totalLength);
                    }
                    while (offset < totalLength);
                }

                if (response?.Result?.DiagnosticsLog != null)
                {
                    Logger.Info(response.Result.DiagnosticsLog);
                }

                if (response?.Result?.Actions != null)
                {
                    result.AddRange(IocContainer.Get<IRequestFactory>().CreateRequests(rootFolder, response.Result.Actions));
                }

                Logger.Info(string.Format("Upload of file {0} completed", fullName));
                // Only a successful file resets the chunk size; after a failure the adapted size
                // stays for the next upload.
                maxUploadPerRequest = UPLOAD_CHUNK_SIZE;
                OnUploadCompleted(upload);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);

                OnUploadError(upload, ex);

                var fileSystemItemInAccessHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();
                // A file that could not be accessed is only recorded as such and skips the
                // checksum reset and the error report below.
                if (fileSystemItemInAccessHandler.IsNotAccessibleExecption(ex))
                {
                    fileSystemItemInAccessHandler.AddNotAccessibleFiles(new[] { fullName });
                }
                else
                {
                    IocContainer.Get<ITemporaryFilesystemItemHandler>().AddFile(fullName);

                    // The directory is checksummed again in the next cycle, so the upload is retried.
                    using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                    {
                        var directory = unitOfWork.CyleVelDirectoryRepository.FindByName(directoryPath);
                        if (directory != null)
                        {
                            directory.ChecksumCreatedOn = DateTime.MinValue;
                            unitOfWork.CyleVelDirectoryRepository.Update(directory);
                            unitOfWork.SaveChanges("Upload");
                        }
                    }

                    // An OXException whose response has a code becomes a
                    // RemoteSynchronizationError marked "backend"; any other failure, or one
                    // without a code, becomes a local error marked "client".
                    var serverError = (ex as Public.OXException)?.Response;
                    IocContainer.Get<IErrorManager>().AddError(
                        string.IsNullOrEmpty(serverError?.Code)
                            ? new LocalExceptionSynchronizationError(rootFolder, ex, directoryPath, upload.RemoteFileName, "client")
                            : (AbstractSynchronizationError)new RemoteSynchronizationError(rootFolder, serverError, directoryPath, upload.RemoteFileName, "backend"),
                        true,
                        false);
                }
            }
            finally
            {
                currentUpload = null;
                isWorking = false;
            }

            return result;
        }

        /// <summary>
        /// Puts the uploads in the order the registered upload strategy hands them out.
        /// </summary>
        public IList<UploadFileRequest> OrderUploads(IEnumerable<UploadFileRequest> uploads)
        {
            var strategy = IocContainer.Get<IUploadStrategy>();
            // Each request gets a new key item holding only Length and Offset. The keys compare by
            // reference, so requests of equal size stay apart, and the strategy must return one of
            // the keys it was given or the lookup throws KeyNotFoundException.
            var pending = uploads.ToDictionary(u => new CyleVelUploadItem { Length = u.Length, Offset = u.Offset });
            var ordered = new List<UploadFileRequest>();
            // One request moves per pass, so the loop runs once per upload, and empty input gives
            // an empty list.
            while (pending.Count > 0)
            {
                var next = strategy.GetNextUpload(pending.Keys.ToArray());
                ordered.Add(pending[next]);
                pending.Remove(next);
            }
            return ordered;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The version the server knows of the file: its name and the acknowledged checksum in the
        /// database.
        /// </summary>
        private static FileVersion GetOriginalVersion(CyleVelUploadItem upload)
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The record is looked up with LocalFolderPath, including its trailing backslash;
                // a missing record or an empty acknowledged checksum gives null.
                var file = unitOfWork.CyleVelFileRepository.FindByRemoteName(upload.RootFolder.LocalFolderPath, upload.RemoteDirectoryPath, upload.RemoteFileName);
                return file != null && !string.IsNullOrEmpty(file.AcknowledgedChecksum)
                    ? new FileVersion(upload.RemoteFileName, file.AcknowledgedChecksum)
                    : null;
            }
        }

        /// <summary>
        /// Updates the speed counters and adapts the chunk size so a chunk takes about 5 to 10
        /// seconds, like the download manager.
        /// </summary>
        private void MeasureSpeed(long length, TimeSpan duration, long totalLength)
        {
            transferByteCounter += length;
            transferSecondCounter += duration.TotalSeconds;

            if (duration.TotalSeconds > 0)
            {
                // Speed of this chunk alone; a zero duration keeps the previous value.
                BytesPerSecond = length / duration.TotalSeconds;
            }
            if (transferSecondCounter > 0)
            {
                AverageBytesPerSecond = transferByteCounter / transferSecondCounter;
            }

            // The chunk grows only when it took under 5 s and was smaller than the whole file, so
            // a file sent in one request leaves the size as it is; a duration between 5 and 10 s
            // changes nothing.
            if (duration.TotalSeconds < 5 && length < totalLength)
            {
                if (maxUploadPerRequest < UPLOAD_CHUNK_MAXSIZE)
                {
                    // The factor is truncated: 1 s gives 5, 2 s gives 2 and 4 s gives 1, which
                    // means no change, while a zero duration is treated as 0.001 s. Example:
                    // 716800 bytes in 1 s gives 3584000. The product is computed as ulong so it
                    // cannot wrap before it is clamped between the two constants.
                    var multi = (uint)(5 / Math.Max(duration.TotalSeconds, 0.001));
                    maxUploadPerRequest = (uint)Math.Max(Math.Min((ulong)maxUploadPerRequest * multi, UPLOAD_CHUNK_MAXSIZE), UPLOAD_CHUNK_SIZE);

                    Logger.Info(string.Format("Set new upload transfer size to: {0} kb", maxUploadPerRequest / 1024));
                }
            }
            else if (duration.TotalSeconds > 10)
            {
                // Shrinks in proportion to the overrun, so a chunk that took 20 s halves the size;
                // the floor here is 1024 bytes, well below the starting size.
                maxUploadPerRequest = (uint)Math.Max(maxUploadPerRequest / (duration.TotalSeconds / 10), 1024);

                Logger.Info(string.Format("Set new upload transfer size to: {0} kb", maxUploadPerRequest / 1024));
            }
        }

        #endregion

        #region Events Methods

        /// <summary>
        /// Handlers run synchronously on the thread calling Upload, with event args naming the
        /// item.
        /// </summary>
        protected virtual void OnUploadStarted(CyleVelUploadItem upload)
        {
            UploadStarted?.Invoke(this, new UploadManagerEventArgs { Upload = upload });
        }

        protected virtual void OnUploadCompleted(CyleVelUploadItem upload)
        {
            Logger.Verbose("Upload completed: " + upload.RemoteFileName);
            UploadCompleted?.Invoke(this, new UploadManagerEventArgs { Upload = upload });
        }

        protected virtual void OnUploadError(CyleVelUploadItem upload, Exception exception)
        {
            UploadError?.Invoke(this, new UploadManagerEventArgs { Upload = upload, Exception = exception });
        }

        protected virtual void OnUploadStopped(CyleVelUploadItem upload)
        {
            UploadStopped?.Invoke(this, new UploadManagerEventArgs { Upload = upload });
        }

        protected virtual void OnUploadResumed(CyleVelUploadItem upload)
        {
            UploadResumed?.Invoke(this, new UploadManagerEventArgs { Upload = upload });
        }

        #endregion

        #region Properties

        private bool isWorking;

        /// <summary>
        /// Gets a boolean value indicating whether the upload manager is currently working
        /// </summary>
        public bool IsWorking { get { return isWorking; } }

        /// <summary>
        /// The number of uploads currently running (one at most).
        /// </summary>
        public int CurrentCount { get { return currentUpload != null ? 1 : 0; } }

        /// <summary>
        /// The number of uploads waiting; uploads are not queued here.
        /// </summary>
        public int QueueCount { get { return 0; } }

        /// <summary>
        /// Fixed at one because each Upload call handles a single file; setting it throws
        /// NotSupportedException.
        /// </summary>
        public int SimultaneousUploads
        {
            get { return 1; }
            set { throw new NotSupportedException(); }
        }

        private uint maxUploadPerRequest;

        /// <summary>
        /// Setting it changes only the next chunk; MeasureSpeed and each successful Upload replace
        /// the value.
        /// </summary>
        public uint MaxUploadPerRequest
        {
            get { return maxUploadPerRequest; }
            set { maxUploadPerRequest = value; }
        }

        /// <summary>
        /// Size of the last chunk sent, not of the whole file.
        /// </summary>
        public long LastUploadLength { get; private set; }

        private CyleVelUploadItem currentUpload;

        public IReadOnlyCollection<CyleVelUploadItem> CurrentUploads
        {
            get
            {
                // The field is read once into a local, so the null check and the list use the same
                // value even if Upload clears it in between.
                var upload = currentUpload;
                return (upload != null ? new List<CyleVelUploadItem> { upload } : new List<CyleVelUploadItem>()).AsReadOnly();
            }
        }

        public double BytesPerSecond { get; set; }

        public double AverageBytesPerSecond { get; set; }

        #endregion
    }
}
