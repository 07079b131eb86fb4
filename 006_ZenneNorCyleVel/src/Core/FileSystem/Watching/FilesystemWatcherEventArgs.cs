/*
 * Pairs one account with string keys, each mapped to its WatcherChangeTypes change kind.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenneNor.CyleVel.Core.FileSystem.Watching {
    public class FilesystemWatcherEventArgs : EventArgs {
        public Dictionary<string, WatcherChangeTypes> ChangedItems { get; set; }
        public Account Account { get; set; }
    }
}
