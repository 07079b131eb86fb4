/*
 * Produces the initial synchronization step for one mapped root folder as a single SyncFolders
 * request. The request is built from the directories DirectoryManager reports for the root and the
 * directories already acknowledged for its local path. This request reports no version and
 * supplies no drive actions.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// This request covers the entire initial change sets art
    /// </summary>
    class CreateSyncFoldersRequest : AbstractInitialSyncRequest
    {
        #region Constructor(s)

        public CreateSyncFoldersRequest(FolderMapping rootFolder) : base(rootFolder)
        {
        }

        #endregion

        #region Methods

        protected override IRequest[] CreateInitialSynchronizationRequestInternal()
        {
            // The same two list instances go first to GetDirectoriesToSync and then to
            // SyncFolders, so any patterns the scan adds to them reach the request.
            var disablePatterns = new List<DirectoryPattern>();
            var filePatterns = new List<FilePattern>();
            var directoriesWithError = DirectoryManager.Instance.GetDirectoriesToSync(
                RootFolder, disablePatterns, filePatterns, null);

            return new IRequest[]
            {
                new SyncFolders(RootFolder, "/",
                                directoriesWithError,
                                new List<CyleVelDirectory>(IocContainer.Get<DAL.ICyleVelDirectoryRepository>().FindAcknowledgedForRoot(RootFolder.LocalFolderPath)),
                                disablePatterns,
                                filePatterns)
            };
        }

        public override bool IsVersionAvailable()
        {
            return false;
        }

        public override DriveAction<DirectoryVersion>[] GetActions()
        {
            return null;
        }

        #endregion
    }
}
