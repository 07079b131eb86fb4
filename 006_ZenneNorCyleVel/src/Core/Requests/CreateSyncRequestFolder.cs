/*
 * Builds the initial request for a full folder synchronization: it asks DirectoryManager for the
 * directories to sync under RootFolder and wraps them, with RemoteId and FolderPath, into a single
 * SyncFolder request.
 */
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.DateTime;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// Request to start the complete folder synchronization.
    /// </summary>
    internal class CreateSyncRequestFolder : AbstractInitialSyncRequest
    {
        public CreateSyncRequestFolder(FolderMapping rootFolder, string remoteId, string folderPath)
            : base(rootFolder, remoteId, folderPath)
        {
        }

        protected override IRequest[] CreateInitialSynchronizationRequestInternal()
        {
            // Both pattern lists are passed to GetDirectoriesToSync while empty, and nothing here
            // reads them after the call.
            IList<DirectoryPattern> directoryPatterns = new List<DirectoryPattern>();
            IList<FilePattern> filePatterns = new List<FilePattern>();

            // add all local files
            var directories = DirectoryManager.Instance.GetDirectoriesToSync(RootFolder, directoryPatterns, filePatterns);

            return new IRequest[]
                       {
                           new SyncFolder(RootFolder, RemoteId, FolderPath, directories)
                       };
        }

        /// <summary>
        /// This request has no version and no drive actions: IsVersionAvailable is false and
        /// GetActions yields null, not an empty array.
        /// </summary>
        public override bool IsVersionAvailable() { return false; }
        public override DriveAction<DirectoryVersion>[] GetActions() { return null; }
    }
}
