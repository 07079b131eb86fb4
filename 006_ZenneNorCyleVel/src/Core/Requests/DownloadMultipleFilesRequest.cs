using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using System.Linq;
using ZenneNor.CyleVel.Core.Util.DateTime;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// Bundles one DownloadFileRequest per item of download data, all under the same root folder.
    /// When executed, it orders those downloads through the download manager and runs them as a
    /// nested batch on the shared AccumulatedRequestExecutor. It returns an empty list, so the
    /// executor that ran this request gets no follow-ups from it.
    /// </summary>
    public class DownloadMultipleFilesRequest : IRequest 
    {
        private readonly List<DownloadFileRequest> downloadRequests = new List<DownloadFileRequest>();
        public IReadOnlyCollection<DownloadFileRequest> DownloadRequests => downloadRequests.AsReadOnly();
       
        public DownloadMultipleFilesRequest(FolderMapping rootFolder, IEnumerable<DownloadFileRequest.DownloadFileData> downloadFileData)
        {
            RootFolder = rootFolder;
            foreach (var downloadFilData in downloadFileData)
            {
                downloadRequests.Add(new DownloadFileRequest(RootFolder, downloadFilData));
            }
        }

        public IList<IRequest> Execute() 
        {
            var stopWatch = StopWatch.StartNew();

            var executor = IocContainer.Get<ISynchronizationManager>().RequestExecutorContainer.GetExecutor<AccumulatedRequestExecutor>();
            var orderedRequests = IocContainer.Get<IDownloadManager>().OrderDownloads(downloadRequests).ToArray();
            // The batch runs synchronously here, so the downloads and any follow-ups they produce
            // finish before Execute returns.
            executor.Execute(orderedRequests);

            stopWatch.Stop();

            return new List<IRequest>();
        }

        public FolderMapping RootFolder { get; private set; }
        
        public bool Optimized { get; set; } = false;
    }
}
