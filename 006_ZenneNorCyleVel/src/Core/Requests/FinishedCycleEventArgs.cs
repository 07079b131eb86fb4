using ZenneNor.CyleVel.Core.FileSystem;
using System;

namespace ZenneNor.CyleVel.Core.Requests {
    /// <summary>
    ///     Event args for a finishing a synchronization cycle
    /// </summary>
    public class FinishedCycleEventArgs : EventArgs {
        public bool Synchronized {
            get;
            set;
        }
        
        public FolderMapping RootFolder {
            get;
            set;
        }
        
        public Account Account {
            get;
            set;
        }
    }
}
