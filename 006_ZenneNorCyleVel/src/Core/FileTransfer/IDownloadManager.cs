/*
 * Contract for a download manager that also reports speed through ITransferSpeedMeasure. It
 * exposes counts, limits and the active CyleVelDownloadItem set, and raises six lifecycle events.
 * It also turns one download into IRequest objects and orders a batch of DownloadFileRequest.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.Core.Requests;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public interface IDownloadManager : ITransferSpeedMeasure
    {
        string DownloadPath { get; }

        string GetDownloadPath(Account account);

        bool IsWorking { get; }

        int CurrentCount { get; }

        int QueueCount { get; }

        int SimultaneousDownloads { get; set; }

        /// <summary>
        /// As a uint, the per-request limit cannot be negative.
        /// </summary>
        uint MaxDownloadPerRequest { get; set; }

        long LastDownloadedLength { get; }

        IReadOnlyCollection<CyleVelDownloadItem> CurrentDownloads { get; }

        event DownloadManagerEventHandler DownloadStarted;

        event DownloadManagerEventHandler DataTransfered;

        event DownloadManagerEventHandler DownloadCompleted;

        event DownloadManagerEventHandler DownloadError;

        event DownloadManagerEventHandler DownloadStopped;

        event DownloadManagerEventHandler DownloadResumed;

        bool TransferData(CyleVelDownloadItem download);

        IRequest[] DownloadFile(CyleVelDownloadItem download);

        IList<DownloadFileRequest> OrderDownloads(IEnumerable<DownloadFileRequest> downloads);
    }
}
