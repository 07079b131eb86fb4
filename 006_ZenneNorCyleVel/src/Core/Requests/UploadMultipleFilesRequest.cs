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

        public IReadOnlyCollection<UploadFileRequest> UploadRequests
        {
            get { return this.uploadRequests.AsReadOnly(); }
        }

        public IList<IRequest> Execute()
        {
            var sw = StopWatch.StartNew();

            var movementManager = IocContainer.Get<ISynchronizationManager>();
            var accumulatedExecutor =movementManager.RequestExecutorContainer.GetExecutor<AccumulatedRequestExecutor>();
            var executors = IocContainer.Get<IUploadManager>().OrderUploads(this.uploadRequests).ToArray();
            accumulatedExecutor.Execute(executors);

            sw.Stop();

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
