/*
 * Upload counterpart of IDownloadManager, also extending ITransferSpeedMeasure. It covers counts,
 * limits, the active CyleVelUploadItem set and five lifecycle events, with no data-transferred
 * event. It also has methods that turn an upload into requests and order a batch.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.Core.Requests;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public interface IUploadManager : ITransferSpeedMeasure
    {
        bool IsWorking { get; }

        int CurrentCount { get; }

        int QueueCount { get; }

        int SimultaneousUploads { get; set; }

        uint MaxUploadPerRequest { get; set; }

        long LastUploadLength { get; }

        IReadOnlyCollection<CyleVelUploadItem> CurrentUploads { get; }

        event UploadManagerEventHandler UploadStarted;

        event UploadManagerEventHandler UploadCompleted;

        event UploadManagerEventHandler UploadError;

        event UploadManagerEventHandler UploadStopped;

        event UploadManagerEventHandler UploadResumed;

        /// <summary>
        /// Returns an IList, whereas IDownloadManager.DownloadFile returns an array.
        /// </summary>
        IList<IRequest> Upload(CyleVelUploadItem upload);

        IList<UploadFileRequest> OrderUploads(IEnumerable<UploadFileRequest> uploads);
    }
}
