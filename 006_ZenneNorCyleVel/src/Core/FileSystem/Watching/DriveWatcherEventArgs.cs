/*
 * Carries the paused accounts whose drive root was found again.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem.Watching {
    public class DriveWatcherEventArgs : EventArgs {
        public List<Account> AccountsAgainAvailable { get; set; }
    }
}
