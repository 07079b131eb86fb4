/*
 * Defines an initial-sync request that expands into exactly one request to sync files in its
 * folder, always reports a version as available, and returns no drive actions.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    class CreateSyncFileRequest : AbstractInitialSyncRequest
    {
        public CreateSyncFileRequest(FolderMapping rootFolder, string folderPath): base(rootFolder, folderPath)
        {

        }

        protected override IRequest[] CreateInitialSynchronizationRequestInternal()
        {
            return new IRequest[]
            {
                new SyncFilesInFolderRequest(RootFolder,FolderPath,null, @"")
            };
        }

        public override bool IsVersionAvailable()
        {
            return true;
        }

        public override DriveAction<DirectoryVersion>[] GetActions()
        {
            // Callers get null rather than an empty array, so they must check for null before
            // iterating.
            return null;
        }
    }
}
