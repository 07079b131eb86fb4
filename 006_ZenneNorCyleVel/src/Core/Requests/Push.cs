/*
 * Carries the actions of one push notification for a root folder and turns them into
 * synchronization requests. When any action carries a version, it produces one SyncFolder over
 * those actions. Otherwise it falls back to a full SyncFolders pass from the root path, over the
 * directories DirectoryManager selects plus the directories acknowledged for that root. Equals
 * treats two pushes as equal when they share the root's remote folder id and hold the same actions
 * in the same order.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    using System.Collections.Generic;
    using System.Linq;

    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.FileSystem.Checksum;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.Public.Ajax.Drive;

    public class Push : AbstractInitialSyncRequest
    {
        public DriveAction<DirectoryVersion>[] Actions;

        public Push(FolderMapping rootFolder, DriveAction<DirectoryVersion>[] actions)
            : base(rootFolder)
        {
            this.Actions = actions;
        }

        /// <summary>
        /// Order matters: actions (a, delete) then (b, create) differ from the same two reversed,
        /// and only Path and Action are compared, not versions.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Push))
            {
                return false;
            }

            var push = obj as Push;

            if (push.RootFolder.RemoteFolderId != this.RootFolder.RemoteFolderId)
            {
                return false;
            }

            if (this.Actions.Length != push.Actions.Length)
            {
                return false;
            }

            for (var i = 0; i < this.Actions.Length; i++)
            {
                if (push.Actions[i].Path != this.Actions[i].Path || push.Actions[i].Action != this.Actions[i].Action)
                {
                    return false;
                }
            }

            return true;
        }

        protected override IRequest[] CreateInitialSynchronizationRequestInternal()
        {
            var isVersionAvailable = this.IsVersionAvailable();
            if (isVersionAvailable)
            {
                return new IRequest[] { new SyncFolder(this.RootFolder, this.Actions) };
            }

            // These lists start empty, and the same instances go to both GetDirectoriesToSync and
            // SyncFolders.
            var ignoredDirectories = new List<Public.Ajax.Drive.DirectoryPattern>();
            var ignoredFiles = new List<Public.Ajax.Drive.FilePattern>();

            var directoriesToSync = DirectoryManager.Instance.GetDirectoriesToSync(this.RootFolder, ignoredDirectories, ignoredFiles, null);
            return new IRequest[] { new SyncFolders(this.RootFolder, "/", directoriesToSync, new List<CyleVelDirectory>(IocContainer.Get<ICyleVelDirectoryRepository>().FindAcknowledgedForRoot(this.RootFolder.LocalFolderPath)), ignoredDirectories, ignoredFiles) };
        }

        public override bool IsVersionAvailable()
        {
            // True if at least one action has a version; false for an empty array.
            return this.Actions.Any(a => a.Version != null);
        }

        public override DriveAction<DirectoryVersion>[] GetActions()
        {
            return Actions;
        }
    }
}
