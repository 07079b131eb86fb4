/*
 * Estimates how long the transfers produced by the latest folder sync will take. A sync result
 * resets the upload and download lists and sums their outstanding bytes. Each completion event
 * removes its request and subtracts its bytes. After each of these updates, the remaining byte
 * totals are divided by the managers' average speeds. Unit words for the display string come from
 * the translation manager and are reloaded on language change.
 */
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.i18n;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZenneNor.CyleVel.Core.FileTransfer.Measurement
{
    public class RemainingTimeMeasurement : IRemainingTimeMeasurement, IWeakEventListener
    {
        private readonly IDownloadManager downloadManager;
        /// <summary>
        /// These lists hold only the requests from the most recent sync that have not yet
        /// completed; they are matched against completion events by remote directory and file name.
        /// </summary>
        private readonly List<DownloadFileRequest> downloads = new List<DownloadFileRequest>(); 
        private readonly List<UploadFileRequest> uploads = new List<UploadFileRequest>(); 
        private readonly ITranslationManager translationManager;
        private readonly IUploadManager uploadManager;

        private string hoursString;
        private string minutesString;
        private string secondsString;

        public RemainingTimeMeasurement(ISynchronizationManager synchronizationManager, IUploadManager uploadManager, IDownloadManager downloadManager, ITranslationManager translationManager)
        {
            try
            {
                this.uploadManager = uploadManager;
                this.downloadManager = downloadManager;
                this.translationManager = translationManager;
                // The listener is registered weakly, which is why the finalizer can still run and
                // remove it.
                LanguageChangedEventManager.AddListener(translationManager, this);

                // The unit strings must be loaded before AppropriatedString is read, so they are
                // fetched once here.
                UpdateTimeStrings();

                // Subscribing happens last, so no handler can fire before the managers and strings
                // are set.
                synchronizationManager.RequestExecuted += synchronizationManager_RequestExecuted;
                uploadManager.UploadCompleted += UploadCompleted;
                downloadManager.DownloadCompleted += DownloadCompleted;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                throw;
            }
        }

        private long TotalLength { get; set; }
        private long DownloadLength { get; set; }
        private long UploadLength { get; set; }

        ~RemainingTimeMeasurement()
        {
            LanguageChangedEventManager.RemoveListener(translationManager, this);
        }

        private void UpdateTimeStrings()
        {
            secondsString = (string)translationManager.Translate("Time_Seconds");
            minutesString = (string)translationManager.Translate("Time_Minutes");
            hoursString = (string)translationManager.Translate("Time_Hours");           
        }

        /// <summary>
        /// Only a SyncFilesInFolderRequest resets the estimate; any other executed request leaves
        /// the current lists and totals untouched.
        /// </summary>
        private void synchronizationManager_RequestExecuted(object sender, RequestEventArgs e)
        {
            var request = e.Request as SyncFilesInFolderRequest;
            if (request == null) 
                return;

            downloads.Clear();
            uploads.Clear();

            // Zeroing is required because Create adds onto these totals rather than assigning
            // them.
            UploadLength = 0;
            DownloadLength = 0;
            TotalLength = 0;

            // A null result set leaves everything at zero, so the estimate becomes zero seconds.
            if (e.ResultingRequests != null)
                foreach (var result in e.ResultingRequests)
                {
                    var downloadFileRequest = result as DownloadFileRequest;
                    if (downloadFileRequest != null)
                    {
                        downloads.Add(downloadFileRequest);
                    }
                    else
                    {
                        var downloadMultipleFilesRequest = result as DownloadMultipleFilesRequest;
                        if (downloadMultipleFilesRequest != null)
                        {
                            // Multi-file requests are flattened into their single-file requests,
                            // so completions can be matched one file at a time.
                            downloads.AddRange(downloadMultipleFilesRequest.DownloadRequests);
                        }
                        else
                        {
                            var uploadFileRequest = result as UploadFileRequest;
                            if (uploadFileRequest != null)
                            {
                                uploads.Add(uploadFileRequest);
                            }
                            else
                            {
                                var uploadMultipleFilesRequest = result as UploadMultipleFilesRequest;
                                if (uploadMultipleFilesRequest != null)
                                {
                                    uploads.AddRange(uploadMultipleFilesRequest.UploadRequests);
                                }
                            }
                        }
                    }
                }

            Create();
            Measure();
        }

        private void DownloadCompleted(object sender, DownloadManagerEventArgs e)
        {
            // The first request with the same remote directory and file name is taken. A
            // completion not from the latest sync is ignored.
            var download = downloads.Find(d => d.RemoteDirectoryPath == e.Download.RemoteDirectoryPath && d.RemoteFilename == e.Download.RemoteFileName);

            if (download == null) 
                return;

            downloads.Remove(download);

            // Only the bytes past the offset were counted in Create, so the same amount is
            // subtracted here.
            var length = download.Length - download.Offset;
            DownloadLength -= length;
            TotalLength -= length;

            Measure();
        }

        private void UploadCompleted(object sender, UploadManagerEventArgs e)
        {
            var upload = uploads.Find(u => u.RemoteDirectoryPath == e.Upload.RemoteDirectoryPath && u.RemoteFilename == e.Upload.RemoteFileName);

            if (upload == null) 
                return;

            uploads.Remove(upload);

            var length = upload.Length - upload.Offset;
            UploadLength -= length;
            TotalLength -= length;

            Measure();
        }

        /// <summary>
        /// Each direction's time is its remaining bytes over its average speed. A speed of zero or
        /// less yields zero for that direction. The two times are added, not overlapped. For
        /// example, 10,000,000 bytes down at 500,000 bytes/s plus 2,000,000 bytes up at 100,000
        /// bytes/s gives 20 + 20 = 40 seconds.
        /// </summary>
        private void Measure()
        {
            var downloadSpeed = downloadManager.AverageBytesPerSecond;
            var uploadSpeed = uploadManager.AverageBytesPerSecond;


            int uploadTime = 0;
            // The int cast drops any fractional second.
            if (uploadSpeed > 0) uploadTime = (int)(UploadLength / uploadSpeed);

            int downloadTime = 0;
            if (downloadSpeed > 0) downloadTime = (int)(DownloadLength / downloadSpeed);

            TimeRemaining = new TimeSpan(0, 0, 0, downloadTime + uploadTime);
        }

        /// <summary>
        /// Counts each request as Length minus Offset, the part not yet transferred.
        /// </summary>
        private void Create()
        {
            foreach (var u in uploads)
            {
                UploadLength += u.Length - u.Offset;
            }

            foreach (var d in downloads)
            {
                DownloadLength += d.Length - d.Offset;
            }

            TotalLength = UploadLength + DownloadLength;
        }      

        /// <summary>
        /// Picks the largest unit that keeps the value below 60, then rounds half away from zero.
        /// For example, 90 seconds is 1.5 minutes, which shows as 2 minutes, while 59.6 seconds
        /// stays in seconds and shows as 60.
        /// </summary>
        public string AppropriatedString
        {
            get
            {
                if (TimeRemaining.TotalSeconds < 60)
                    return Math.Round(TimeRemaining.TotalSeconds, MidpointRounding.AwayFromZero) + " " + secondsString;

                if (TimeRemaining.TotalMinutes < 60)
                    return Math.Round(TimeRemaining.TotalMinutes, MidpointRounding.AwayFromZero) + " " + minutesString;

                return Math.Round(TimeRemaining.TotalHours, MidpointRounding.AwayFromZero) + "  " + hoursString;
            }
        }

        public TimeSpan TimeRemaining { get; set; }

        /// <summary>
        /// Only language-change notifications are handled, refreshing the unit words; returning
        /// false tells the weak event manager any other event was not handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                UpdateTimeStrings();
                return true;
            }
            return false;
        }
    }
}
