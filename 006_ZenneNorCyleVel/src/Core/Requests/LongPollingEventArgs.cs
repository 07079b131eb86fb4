/*
 * Carries the drive actions from a long-polling result for one root folder mapping. Only code in
 * the same assembly can construct it, which fixes the mapping, while Actions stays settable.
 */
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Core.FileSystem;
using System;

namespace ZenneNor.CyleVel.Core.Requests {
    /// <summary>
    ///     Event args for a long polling result
    /// </summary>
    public class LongPollingEventArgs : EventArgs {
        internal LongPollingEventArgs(FolderMapping rootFolder) {
            RootFolder = rootFolder;
        }

        public ZenneNor.Public.Ajax.Drive.DriveAction<DirectoryVersion>[] Actions {
            get;
            set;
        }

        public FolderMapping RootFolder {
            get;
        }
    }
}
