using System;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Requests {
    /// <summary>
    ///     Event args for a session expiry event
    /// </summary>
    public class SessionExpiredEventArgs : EventArgs {
        public Account Account {
            get;
            set;
        }

        public FolderMapping RootFolderMapping {
            get;
            set;
        }
    }
}
