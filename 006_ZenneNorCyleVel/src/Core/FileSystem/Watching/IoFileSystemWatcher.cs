/*
 * Collects file and folder changes from one or more FileSystemWatcher instances into a path-keyed
 * dictionary and reports them as one batch once no new change has arrived for five seconds. Each
 * raw event passes the regex filters and the ignore list under a shared lock before it is
 * recorded, and every recorded event restarts a one-shot timer. When the timer fires, the batch
 * loses items with no standard account, items in internal folders and items covered by the ignore
 * list, is copied and cleared, and the copy is raised through FilesystemChanged.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Watching
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    using ZenneNor.CyleVel.Core.Util.Folders;
    using ZenneNor.CyleVel.Logging.DotDriveLogging;

    public class IoFileSystemWatcher : IFileSystemWatcher
    {
        #region Private Fields

        /// <summary>
        /// Interval in milliseconds; it is measured from the most recent accepted change, not from
        /// the first one.
        /// </summary>
        private const double ConsolidationTime = 5000.0; // 5 seconds

        /// <summary>
        /// Pending batch keyed by full path, written by watcher threads and read by the timer
        /// thread, so every access goes through _locker.
        /// </summary>
        private readonly Dictionary<string, WatcherChangeTypes> _changedItems =
            new Dictionary<string, WatcherChangeTypes>();

        private readonly System.Timers.Timer _consolidationTimer;

        private readonly List<CyleVelFileFilter> _filters; // file filters

        private readonly object _locker = new object();

        #endregion

        #region Public Constructors and Destructors

        public IoFileSystemWatcher()
        {
            try
            {
                this._consolidationTimer = new System.Timers.Timer(ConsolidationTime);
                this._consolidationTimer.Elapsed += this.ConsolidationTimerElapsed;
                // One-shot timer: it fires once per quiet period and is started again by the next
                // accepted change.
                this._consolidationTimer.AutoReset = false;
                // Holds the shared global filter list itself, so later changes to
                // Globals.FileFilters take effect here too.
                this._filters = Globals.FileFilters;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Null entries are skipped, so a path lookup that found no watcher can be passed straight
        /// in.
        /// </summary>
        private void RemoveWatchers(params FileSystemWatcher[] watcherList)
        {
            foreach (var watcher in watcherList)
                if (watcher != null)
                {
                    watcher.Changed -= this.FilesystemChangedInternal;
                    watcher.Renamed -= this.FilesystemChangedInternal;
                    watcher.Created -= this.FilesystemChangedInternal;
                    watcher.Deleted -= this.FilesystemChangedInternal;
                    watcher.EnableRaisingEvents = false;
                    Globals.Watchers.Remove(watcher);
                }
        }

        ~IoFileSystemWatcher()
        {
        }

        #endregion

        #region Events

        public event FilesystemWatcherEventHandler FilesystemChanged;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Each path gets its own new watcher, and an already watched path is not checked for, so
        /// it can end up with two.
        /// </summary>
        public void AddWatchPaths(bool includeSubdirectories, params string[] paths)
        {
            foreach (var path in paths)
            {
                Globals.Watchers.Add(this.CreateWatcher(path, includeSubdirectories));
            }
        }

        public void RemoveWatchPaths(params string[] paths)
        {
            foreach (var path in paths)
            {
                // Path is compared as an exact string, so a different case or trailing separator
                // finds nothing.
                var watcher = Globals.Watchers.Find(x => x.Path == path);
                this.RemoveWatchers(watcher);
            }
        }

        public bool IsPathWatched(string path)
        {
            return Globals.Watchers.Find(w => w.Path == path) != null;
        }
        #endregion
        #region Methods

        private void ConsolidationTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dictionary<string, WatcherChangeTypes> changedItems;
            Account account = null;
            var toRemove = new List<string>();
            lock (this._locker)
            {
                // Refers to the same dictionary as _changedItems until the batch is copied
                // below, before the event is raised.
                changedItems = this._changedItems;

                if (changedItems.Count > 0)
                {
                    foreach (var item in changedItems)
                    {
                        // A trailing backslash is added so files and folders are looked up in the
                        // same backslash-terminated form.
                        var itemAccount = DirectoryManager.Instance.GetAccountForItem(
                            item.Key.EndsWith("\\") ? item.Key : item.Key + "\\");

                        if (itemAccount == null || !itemAccount.StandardAccount)
                        {
                            toRemove.Add(item.Key);
                            continue;
                        }

                        account = itemAccount;

                        if (Globals.IgnoreSyncFiles.Contains(item.Key) || item.Key.Contains(".driveDownloads") || item.Key.Contains(".driveTrash") || item.Key.Contains(".drive-meta"))
                        {
                            toRemove.Add(item.Key);
                            continue;
                        }

                        //WLA-Support for files with the same name need to have an additional check
                        // if the parent folder is in the synced files list  -> ignore the item
                        var baseFolderPath = TransformFolder.GetParentFolderPath(item.Key);
                        // Both the item and its parent are dropped, so the number of removals can
                        // exceed the number of items.
                        if (Globals.IgnoreSyncFiles.Contains(baseFolderPath))
                        {
                            // number of elements to remove can be different then items
                            toRemove.Add(item.Key);
                            toRemove.Add(baseFolderPath);
                            continue;
                        }

                        // WLA-Fix for the cases when the first event for folder deletion is for a subfolder, but other events are for the main folder
                        if (item.Value == WatcherChangeTypes.Deleted && !item.Key.Contains(".driveDownloads") && !item.Key.Contains(".driveTrash") && !item.Key.Contains(".drive-meta"))
                        {

                            // Each step replaces the path with the result of GetParentFolderPath,
                            // and the walk ends either on an ignored path or once the path no
                            // longer contains "My files".
                            while (!Globals.IgnoreSyncFiles.Contains(baseFolderPath))
                            {
                                baseFolderPath = TransformFolder.GetParentFolderPath(baseFolderPath);
                                if (!baseFolderPath.Contains("My files"))
                                    break;
                            }

                            // number of elements to remove can be different then items
                            if (Globals.IgnoreSyncFiles.Contains(baseFolderPath))
                            {
                                toRemove.Add(item.Key);
                                continue;
                            }
                        }
                    }
                }

                if (toRemove.Count > 0)
                {
                    foreach (var ignoreChangedItem in toRemove)
                    {
                        changedItems.Remove(ignoreChangedItem);
                        _changedItems?.Remove(ignoreChangedItem);
                    }
                }

                // During initial sync, or right after a path was added to the ignore list, the list is
                // kept for the next batch, and the flag is reset so it survives only once.
                if (Globals.IsInitialSync || Globals.PathAddedToIgnore)
                {
                    Globals.PathAddedToIgnore = false;
                }
                else
                {
                    Globals.IgnoreSyncFiles.Clear();
                }

                // Handlers receive their own copy of the batch, and the pending dictionary is
                // emptied here, so changes arriving while they run stay for the next batch.
                changedItems = new Dictionary<string, WatcherChangeTypes>(this._changedItems);
                this._changedItems?.Clear();
            }

            if (changedItems.Count > 0)
            {
                // Account is the standard account of the items kept; items of other accounts are dropped above.
                this.OnFilesystemChanged(new FilesystemWatcherEventArgs() { ChangedItems = changedItems, Account = account});
            }
        }

        protected virtual void OnFilesystemChanged(FilesystemWatcherEventArgs args)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list.
            var handler = this.FilesystemChanged;
            handler?.Invoke(this, args);
        }

        private FileSystemWatcher CreateWatcher(string path, bool includeSubdirectories)
        {
            var watcher = new FileSystemWatcher(path);

            watcher.Changed += this.FilesystemChangedInternal;
            watcher.Renamed += this.FilesystemChangedInternal;
            watcher.Created += this.FilesystemChangedInternal;
            watcher.Deleted += this.FilesystemChangedInternal;
            watcher.IncludeSubdirectories = includeSubdirectories;
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        private void FilesystemChangedInternal(object sender, FileSystemEventArgs e)
        {
            lock (this._locker)
            {
                // Paths matching a filter or containing a \.drive\ segment never enter the batch.
                if (!IsFileIgnored(e.FullPath) && !e.FullPath.Contains(@"\.drive\"))
                {
                    if (Globals.IgnoreSyncFiles.Contains(e.FullPath))
                    {
                        return;
                    }

                    // The first change type for a path is kept unless a delete arrives: Created
                    // then Changed stays Created, while Created then Deleted becomes Deleted.
                    if (this._changedItems.ContainsKey(e.FullPath))
                    {
                        if (e.ChangeType == WatcherChangeTypes.Deleted)
                        {
                            this._changedItems[e.FullPath] = e.ChangeType;
                        }
                    }
                    else
                    {
                        this._changedItems.Add(e.FullPath, e.ChangeType);
                    }

                    if (this._consolidationTimer.Enabled)
                    {
                        // Setting Interval on a running System.Timers.Timer restarts its
                        // countdown, so a change at 4.9 s pushes the batch to 9.9 s.
                        this._consolidationTimer.Interval = ConsolidationTime;
                    }
                    else
                    {
                        this._consolidationTimer.Start();
                    }
                }

                else
                {
                    // Only internal .drive paths are logged, so items dropped only by a filter
                    // leave no trace.
                    if (e.FullPath != null && e.FullPath.Contains(@"\.drive"))
                    {
                        DotDriveLogger.Info(string.Format("{0} --> {1} is {2}",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, e.FullPath, e.ChangeType));
                    }
                }
            }
        }

        private bool IsFileIgnored(string fileName)
        {
            // The full path is tested against each filter's pattern as a regular expression, and
            // an empty filter list ignores nothing.
            return this._filters.Any(cyleVelFileFilter => Regex.IsMatch(fileName, cyleVelFileFilter.Pattern));
        }

        #endregion

    }
}
