/*
 * Uploads a batch of files by wrapping each entry in its own upload request under the same root
 * folder. Execute lets the upload manager order these requests and runs them in that order through
 * the accumulated executor, which it takes from the synchronization manager's executor container.
 */
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.Util.DateTime;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class UploadMultipleFilesRequest : IRequest
    {
        private readonly List<UploadFileRequest> uploadRequests = new List<UploadFileRequest>();

        public UploadMultipleFilesRequest(FolderMapping rootFolder, IEnumerable<UploadFileRequest.UploadFileData> uploadFileData)
        {
            this.RootFolder = rootFolder;
            foreach (var uploadData in uploadFileData)
            {
                this.uploadRequests.Add(new UploadFileRequest(this.RootFolder, uploadData));
            }
        }

        /// <summary>
        /// A read-only view over the internal list built from the constructor's data.
        /// </summary>
        public IReadOnlyCollection<UploadFileRequest> UploadRequests
        {
            get { return this.uploadRequests.AsReadOnly(); }
        }

        public IList<IRequest> Execute()
        {
            var sw = StopWatch.StartNew();

            var synchronizationManager = IocContainer.Get<ISynchronizationManager>();
            // The accumulated executor is fetched explicitly rather than the container's default.
            var accumulatedExecutor =synchronizationManager.RequestExecutorContainer.GetExecutor<AccumulatedRequestExecutor>();
            var orderedRequests = IocContainer.Get<IUploadManager>().OrderUploads(this.uploadRequests).ToArray();
            accumulatedExecutor.Execute(orderedRequests);

            sw.Stop();

            // Returns an empty list; nothing returned by the executor is passed on.
            return new List<IRequest>();
        }

        public FolderMapping RootFolder { get; private set; }


        public bool Optimized
        {
            get; 
            set;
        }
    }
}
