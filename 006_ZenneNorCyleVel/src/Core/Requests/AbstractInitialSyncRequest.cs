/*
 * Base for requests that produce the first batch of synchronization requests for a folder mapping.
 * The public method times the subclass's CreateInitialSynchronizationRequestInternal, logs the
 * elapsed seconds and hands its array back unchanged. Subclasses also report whether a version is
 * available and which drive actions apply.
 */
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.DateTime;

namespace ZenneNor.CyleVel.Core.Requests
{
    public abstract class AbstractInitialSyncRequest
    {
        /// <summary>
        /// Each constructor fills only the members it takes, so RemoteId and FolderPath stay null
        /// unless they are passed here or set later through their setters.
        /// </summary>
        protected AbstractInitialSyncRequest(FolderMapping rootFolder)
        {
            RootFolder = rootFolder;
        }

        protected AbstractInitialSyncRequest(FolderMapping rootFolder, string folderPath)
        {
            RootFolder = rootFolder;
            FolderPath = folderPath;
        }

        protected AbstractInitialSyncRequest(FolderMapping rootFolder, string remoteId, string folderPath)
        {
            RootFolder = rootFolder;
            RemoteId = remoteId;
            FolderPath = folderPath;
        }

        public FolderMapping RootFolder { get; set; }
        public string RemoteId { get; set; }
        public string FolderPath { get; set; }

        public IRequest[] CreateInitialSynchronizationRequests()
        {
            var stopWatch = StopWatch.StartNew();

            var requests = CreateInitialSynchronizationRequestInternal();

            var duration = stopWatch.Stop();
            Logger.Info(string.Format("Created initial synchronization requests in {0} seconds", duration.TotalSeconds));

            return requests;
        }

        protected abstract IRequest[] CreateInitialSynchronizationRequestInternal();

        public abstract bool IsVersionAvailable();
        public abstract DriveAction<DirectoryVersion>[] GetActions();
    }
}
