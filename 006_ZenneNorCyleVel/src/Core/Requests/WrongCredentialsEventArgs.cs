using System;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Requests {
    /// <summary>
    ///     Event args for a wrong credentials event
    /// </summary>
    public class WrongCredentialsEventArgs : EventArgs {
        public Account Account {
            get;
            set;
        }
    }
}
