/*
 * Keeps a live in-memory list of folder and file entries for the sync run in progress. Handlers
 * subscribed to the synchronization, upload and download managers add, mark and remove entries,
 * and every change raises CacheChanged with the added and removed entries and refreshes the shell
 * icons for those paths. In a run, BeginCycle decides whether the run counts as an initial sync.
 * RequestExecuted then turns produced requests into entries, RequestExecuting marks the current
 * file, folder and progress, and completions and RequestExecutedAll drop finished entries.
 * FinishedCycle clears everything and, unless the run was an initial sync, merges the collected
 * activity records into moves, renames and stacked groups, resolves user names and stores them.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IPC;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.User;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ZenneNor.CyleVel.Core.Cache
{
    public class ItemCache : IItemCache, IDisposable
    {
        /// <summary>
        /// Entries for the current cycle. Folder entries have a null or empty FileName and file
        /// entries carry a name. Lookups concatenate Path and FileName directly, so they only match
        /// when Path carries its own trailing separator.
        /// </summary>
        private readonly List<CacheItem> cache;

        private readonly DirectoryManager dm;

        /// <summary>
        /// One notifier reused for every icon refresh this class triggers from its handlers.
        /// </summary>
        private readonly ShellNotification shellNotifier;

        private readonly ISynchronizationManager synchronizationManager;

        private readonly IUploadManager uploadManager;

        private readonly IDownloadManager downloadManager;

        /// <summary>
        /// Reset to zero each time a folder's file totals are captured in OnRequestExecuted.
        /// </summary>
        private double bytesTransferedForFolder;
        /// <summary>
        /// Folder entry whose SyncFilesInFolderRequest is executing; set back to null when the
        /// cycle finishes.
        /// </summary>
        private CacheItem currenFolder;
        /// <summary>
        /// File entry whose upload or download is executing; its Progress is updated from the
        /// request.
        /// </summary>
        private CacheItem currentItem;

        private bool disposed;

        /// <summary>
        /// Cache size captured the first time a SyncFolders request adds entries. Zero means not
        /// captured yet, and FinishedCycle resets it.
        /// </summary>
        private int initialCycleFolderCount;

        /// <summary>
        /// File entry count captured when a folder's file list is first filled. Zero means not
        /// captured, so the next folder can capture it again after RequestExecutedAll resets it.
        /// </summary>
        private int initialFolderFileCount;

        /// <summary>
        /// Sum of the file lengths in the folder whose totals were last captured.
        /// </summary>
        private long initialFolderLength;

        /// <summary>
        /// Set by the first executing request of a cycle and cleared only in FinishedCycle.
        /// </summary>
        private bool isSynchronizing;

        /// <summary>
        /// Wires the cache to the managers' events. Any failure is logged and rethrown, so the
        /// caller never gets a half-subscribed instance.
        /// </summary>
        public ItemCache(ISynchronizationManager synchronizationManager, IUploadManager uploadManager, IDownloadManager downloadManager)
        {
            try
            {
                this.dm = DirectoryManager.Instance;
                this.synchronizationManager = synchronizationManager;
                this.uploadManager = uploadManager;
                this.downloadManager = downloadManager;
                this.cache = new List<CacheItem>();
                this.shellNotifier = new ShellNotification();

                this.disposed = false;
                this.isSynchronizing = false;
                this.initialCycleFolderCount = 0;
                this.initialFolderFileCount = 0;

                this.synchronizationManager.RequestExecuting += this.RequestExecuting;
                this.synchronizationManager.RequestExecuted += this.OnRequestExecuted;
                this.synchronizationManager.RequestExecutedAll += this.RequestExecutedAll;
                this.synchronizationManager.BeginCycle += this.BeginCycle;
                this.synchronizationManager.FinishedCycle += this.FinishedCycle;
                downloadManager.DownloadCompleted += this.downloadManager_DownloadCompleted;
                uploadManager.UploadCompleted += this.uploadManager_UploadCompleted;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                Logger.Verbose(exception.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Maps the finished upload's remote folder to its local path and removes every entry whose
        /// Path plus FileName equals it. CacheChanged is raised only when something was removed,
        /// and the icon refresh happens inside RemoveCacheItemForRequest.
        /// </summary>
        void uploadManager_UploadCompleted(object sender, UploadManagerEventArgs e)
        {
            string filePath = DirectoryManager.Instance.RemotePathToLocalPath(e.Upload.RootFolder, e.Upload.RemoteDirectoryPath);
            string fileName = e.Upload.RemoteFileName;

            List<CacheItem> removedItems = this.RemoveCacheItemForRequest(filePath, fileName);
            if (removedItems.Count > 0)
            {
                this.OnCacheChaged(null, removedItems);
            }
        }

        /// <summary>
        /// Same removal as for uploads, keyed by the finished download's local folder and remote
        /// file name.
        /// </summary>
        void downloadManager_DownloadCompleted(object sender, DownloadManagerEventArgs e)
        {
            string filePath = DirectoryManager.Instance.RemotePathToLocalPath(e.Download.RootFolder, e.Download.RemoteDirectoryPath);
            string fileName = e.Download.RemoteFileName;

            List<CacheItem> removedItems = this.RemoveCacheItemForRequest(filePath, fileName);
            if (removedItems.Count > 0)
            {
                this.OnCacheChaged(null, removedItems);
            }
        }

        public event StateCacheEventHandler CacheChanged;

        #region ReadOnly

        /// <summary>
        /// Wraps the live list, so later additions and removals show through this view without
        /// calling again.
        /// </summary>
        public ReadOnlyCollection<CacheItem> Items
        {
            get
            {
                return this.cache.AsReadOnly();
            }
        }

        /// <summary>
        /// Folder entries are the ones without a FileName. This is a filtered copy taken at call
        /// time, not a live view.
        /// </summary>
        public ReadOnlyCollection<CacheItem> SynchronizingFolders
        {
            get
            {
                return new ReadOnlyCollection<CacheItem>(this.cache.FindAll(x => string.IsNullOrEmpty(x.FileName)));
            }
        }

        public ReadOnlyCollection<CacheItem> SynchronizingFiles
        {
            get
            {
                // Entries named ".drive-meta" are left out, so they never count toward
                // InitialFolderFileCount or SyncedFilesCount.
                return new ReadOnlyCollection<CacheItem>(this.cache.FindAll(x => !string.IsNullOrEmpty(x.FileName) && x.FileName != ".drive-meta"));
            }
        }

        public CacheItem CurrenFolder
        {
            get { return this.currenFolder; }
        }

        public CacheItem CurrentItem
        {
            get { return this.currentItem; }
        }

        public bool IsSynchronizing
        {
            get { return this.isSynchronizing; }
        }

        public int InitialCycleFolderCount
        {
            get { return this.initialCycleFolderCount; }
        }

        public int InitialFolderFileCount
        {
            get { return this.initialFolderFileCount; }
        }

        public long InitialFolderLength 
        {
            get { return this.initialFolderLength; } 
        }

        public double BytesTransferedForFolder
        {
            get { return this.bytesTransferedForFolder; }
        }

        /// <summary>
        /// An existing directory gets a trailing separator so it can match a folder entry's Path
        /// plus empty FileName. For example, "C:\S\Docs" becomes "C:\S\Docs\" and matches Path
        /// "C:\S\Docs\". A file "C:\S\Docs\a.txt" matches Path "C:\S\Docs\" with FileName "a.txt".
        /// </summary>
        public Boolean IsItemSynchronizing(string itemName)
        {
            if(Directory.Exists(itemName))
                if (!itemName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    itemName += Path.DirectorySeparatorChar.ToString();

            return (this.cache.Find(x => (x.Path + x.FileName == itemName)) != null );
        }


        #endregion

        /// <summary>
        /// The first request of a cycle flips isSynchronizing and raises an empty change so
        /// listeners pick up the new state. Upload and download requests then mark the current item
        /// with the request's progress. Folder sync requests mark the current folder.
        /// </summary>
        private void RequestExecuting(object sender, RequestEventArgs e)
        {
            var wasIdle = !isSynchronizing;
            isSynchronizing = true;
            if (wasIdle)
            {
                this.OnCacheChaged(null, null);
            }

            // caching currently synchronizing (UP/DOWN)files
            var downloadRequest = e.Request as DownloadFileRequest;

            string path = null;
            string fileName = null;
            double progress = 0;
            if (downloadRequest != null)
            {
                path = this.dm.RemotePathToLocalPath(downloadRequest.RootFolder, downloadRequest.RemoteDirectoryPath);
                fileName = downloadRequest.RemoteFilename;
                progress = downloadRequest.Progress;
            }

            var downloadMultipleRequest = e.Request as DownloadMultipleFilesRequest;
            if (downloadMultipleRequest != null)
            {
                // A batch is handled by recursing once per contained download. The batch itself
                // leaves path null, so only the nested calls touch currentItem.
                foreach (var downloadFileRequest in downloadMultipleRequest.DownloadRequests)
                {
                    this.RequestExecuting(
                        sender, new RequestEventArgs { Request = downloadFileRequest });
                }
            }

            var uploadRequest = e.Request as UploadFileRequest;
            if (uploadRequest != null)
            {
                path = this.dm.RemotePathToLocalPath(uploadRequest.RootFolder, uploadRequest.RemoteDirectoryPath);
                fileName = uploadRequest.RemoteFilename;
                progress = uploadRequest.Progress;
            }

            // Relies on the entry having been added by AddCacheItemForReqeuest when the request
            // was produced in OnRequestExecuted.
            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(fileName))
            {
                this.currentItem = this.cache.Find(x => x.FileName == fileName && x.Path == path);
                if (this.currentItem != null)
                {
                    this.currentItem.Progress = progress;
                }
                this.OnCacheChaged(null, null); 
            }


            // caching currently precessing folder
            var syncFolderRequest = e.Request as SyncFilesInFolderRequest;
            // Matches the folder entry only: it needs an empty FileName and the same local path.
            if (syncFolderRequest != null)
            {
                string folderPath = this.dm.RemotePathToLocalPath(syncFolderRequest.RootFolder, syncFolderRequest.RemotePath);
                this.currenFolder = this.cache.Find(x => string.IsNullOrEmpty(x.FileName) && x.Path == folderPath);
                this.OnCacheChaged(null, null);
            }
        }

        /// <summary>
        /// Every request produced by the executed one becomes cache entries, including the parent
        /// folder entries they need.
        /// </summary>
        private void OnRequestExecuted(object sender, RequestEventArgs e)
        {

            var retVal = new List<CacheItem>();

            if (e.ResultingRequests != null)
            {
                foreach (IRequest request in e.ResultingRequests)
                {
                    retVal.AddRange(this.AddCacheItemForReqeuest(request));
                }
            }

            // Only the first SyncFolders result that adds entries sets the count. The zero check
            // keeps later results from overwriting it until FinishedCycle resets it.
            if (e.Request is SyncFolders && retVal.Count > 0 && this.initialCycleFolderCount == 0)
            {
                this.initialCycleFolderCount = this.cache.Count;
            }

            if (retVal.Count > 0)
            {
                this.OnCacheChaged(retVal, null);
            }

            // On the first folder sync that adds entries, it sums the lengths of the file entries
            // directly in that folder. For example, files of 100 and 250 bytes give the folder
            // entry a Length of 350, and initialFolderLength also becomes 350. The file count
            // captured afterwards covers all file entries in the cache, not only this folder.
            if (e.Request is SyncFilesInFolderRequest && retVal.Count > 0 && this.initialFolderFileCount == 0)
            {
                var request = e.Request as SyncFilesInFolderRequest;
                string path = this.dm.RemotePathToLocalPath(request.RootFolder, request.RemotePath);

                long totalLength = 0;
                foreach (CacheItem item in this.cache)
                {
                    if (item.Path == path && !string.IsNullOrEmpty(item.FileName))
                    {
                        totalLength += item.Length;
                    }
                }
                var folder = this.cache.Find(i => i.Path == path && string.IsNullOrEmpty(i.FileName));
                if (folder != null) { folder.Length = totalLength; }

                this.initialFolderLength = totalLength;
                this.bytesTransferedForFolder = 0;

                this.initialFolderFileCount = this.SynchronizingFiles.Count;
                this.OnCacheChaged(null, null);
            }
        }

        /// <summary>
        /// Runs once every request produced by a folder sync has finished. It takes the first entry
        /// whose Path equals the folder's local path and prunes empty folders upward from it. It
        /// then resets initialFolderFileCount and raises CacheChanged, with removedItems still null
        /// if no entry was found.
        /// </summary>
        private void RequestExecutedAll(object sender, RequestEventArgs e)
        {
            var request = e.Request as SyncFilesInFolderRequest;
            if (request != null)
            {
                List<CacheItem> removedItems = null;

                string path = this.dm.RemotePathToLocalPath(request.RootFolder, request.RemotePath);

                CacheItem cacheItem = this.cache.Find(x => x.Path == path);
                if (cacheItem != null)
                {
                    removedItems = this.TryCleanFoldersInCache(cacheItem);
                    if (removedItems.Count > 0)
                    {
                        this.UpdateShell(removedItems);
                    }
                }

                initialFolderFileCount = 0;

                this.OnCacheChaged(null, removedItems);
            }
        }

        /// <summary>
        /// Removes a folder entry only when it is the sole entry whose Path contains its path,
        /// meaning no file or subfolder entry remains under it. It then retries each ancestor. For
        /// example, with only "C:\S\A\B\" and "C:\S\A\" left, removing B also removes A. An
        /// ancestor already removed by a deeper recursive call is no longer found, so it is never
        /// returned twice.
        /// </summary>
        private List<CacheItem> TryCleanFoldersInCache(CacheItem cacheItem)
        {
            var result = new List<CacheItem>();
            List<CacheItem> children = this.cache.FindAll(x => x.Path.Contains(cacheItem.Path));
            if (children.Count == 1)
            {
                this.cache.Remove(cacheItem);
                result.Add(cacheItem);
                List<string> parents = this.dm.GetParentPathsUpToRoot(cacheItem.RootFolder, cacheItem.Path);
                foreach (string parent in parents)
                {
                    CacheItem p = this.cache.Find(x => string.IsNullOrEmpty(x.FileName) && x.Path == parent);
                    if (p != null) { result.AddRange(this.TryCleanFoldersInCache(p)); }
                }
            }
            return result;
        }    

        /// <summary>
        /// Checks the database for directory and file records under the main folder. Having neither
        /// marks the run as an initial sync, which makes FinishedCycle discard the collected
        /// activities instead of storing them. The unit of work is disposed as soon as the check is
        /// done.
        /// </summary>
        private void BeginCycle(object sender, RequestEventArgs e)
        {
            string rootFolder = DirectoryManager.Instance.StandardAccount.MainFolderPath;
            using (IUnitOfWork unitOfWork =
                         IocContainer.Get<IUnitOfWork>())
            {
               if (unitOfWork.CyleVelDirectoryRepository.FindForDirectory(rootFolder).ToList().Count == 0 
                  && unitOfWork.CyleVelFileRepository.GetAll(rootFolder).ToList().Count == 0)
               {
                  Globals.InitialSyncActivityLog = true;
               }
               else
               {
                  Globals.InitialSyncActivityLog = false;
               }              
            }
        }

        /// <summary>
        /// Copies the entries before clearing them, so both the listeners and the shell receive
        /// every removed entry. All counters and markers go back to their idle values, and the root
        /// mapping leaves the in-sync set before the flags below are read.
        /// </summary>
        private void FinishedCycle(object sender, FinishedCycleEventArgs e)
        {
            List<CacheItem> removedItems = new List<CacheItem>(this.cache);
            this.cache.Clear();
            this.initialCycleFolderCount = 0;
            this.initialFolderFileCount = 0;
            this.currentItem = null;
            this.currenFolder = null;
            this.isSynchronizing = false;
            this.OnCacheChaged(null, removedItems);
            this.UpdateShell(removedItems);
            Globals.MappingsInSync.Remove(e.RootFolder);

            //Merge Activities
            if (!Globals.InitialSyncActivityLog && !Globals.IsInitialSyncAfterFolderSelection)
            {
                //Merge Activities
                this.MergeActivities();
            }
            else
            {
               Globals.CollectedActivities.Clear();
            }
            // The after-selection flag is cleared only once the last mapping in sync has finished.
            if(Globals.IsInitialSyncAfterFolderSelection)
            {
               if (Globals.MappingsInSync.Count == 0)
               {
                  Globals.IsInitialSyncAfterFolderSelection = false;
               }
            }
        }

        /// <summary>
        /// Runs as async void, so FinishedCycle returns at the first await and does not wait for
        /// the lookups or the save. It pairs up records in the shared collection into moves and
        /// renames, collapses repeated adds, deletes and moves into one stacked record, then stores
        /// what is left.
        /// </summary>
        private async void MergeActivities()
        {
            if (Globals.CollectedActivities.Count > 0)
            {
               // Folder candidates: one record, the first of its group, for each DirectoryId that
               // appears more than once. File candidates are grouped by CreatedBy in the same way.
               List<CyleVelActivityLogData> distinctFoldersLogList =
               Globals.CollectedActivities.Where(x => x.IsDirectory).GroupBy(x => x.DirectoryId)
                  .Where(g => g.Count() > 1).Select(g => g.First()).ToList();

               List<CyleVelActivityLogData> distinctFilesLogList =
                  Globals.CollectedActivities.Where(x => !x.IsDirectory).GroupBy(x => x.CreatedBy)
                     .Where(g => g.Count() > 1).Select(g => g.First()).ToList();

               if (distinctFoldersLogList.Count > 0)
               {
                  foreach (CyleVelActivityLogData logData in distinctFoldersLogList)
                  {
                     // Pairs the candidate with another record for the same directory but a
                     // different activity type. If their parent paths differ, the other record
                     // becomes a Moved record. If the parents match but the folder names differ,
                     // it becomes a Renamed record. In both cases the candidate is dropped.
                     var logToCompare =
                        Globals.CollectedActivities.Where(x =>
                           x.DirectoryId == logData.DirectoryId && x.ActivityType != logData.ActivityType).ToList().FirstOrDefault();

                     if (logToCompare != null)
                     {
                        var logToCompareFolderPath = TransformFolder.GetFolderName(logToCompare.Directory);
                        var logDataFolderPath = TransformFolder.GetFolderName(logData.Directory);
                        var logToCompareFolderPathString = TransformFolder.GetParentFolderPath(logToCompare.Directory);
                        var logDataFolderPathString = TransformFolder.GetParentFolderPath(logData.Directory);

                        if (logToCompareFolderPathString != logDataFolderPathString)
                        {
                           logToCompare.ActivityType = ActivityType.Moved;
                           logToCompare.OriginDestination = logData.Directory;
                           logToCompare.FileName = logDataFolderPath;

                           if (Globals.CollectedActivities.Contains(logData))
                           {
                              Globals.CollectedActivities.Remove(logData);
                           }

                           // Drops the records nested under the moved folder, other than the
                           // folder's own record, so the move appears once instead of once per
                           // child.
                           foreach (var invalidChildLog in Globals.CollectedActivities.Where(x => x.FullName != logToCompare.FullName && x.FullName.Contains(logToCompare.Directory)).ToList())
                           {
                              Globals.CollectedActivities.Remove(invalidChildLog);
                           }

                        }
                        else if (logToCompareFolderPathString == logDataFolderPathString && logToCompareFolderPath != logDataFolderPath)
                        {
                           logToCompare.ActivityType = ActivityType.Renamed;
                           logToCompare.OriginDestination = logData.Directory;
                           logToCompare.CreatedBy = logData.CreatedBy;
                           logToCompare.FileName = logToCompareFolderPath;
                           logToCompare.OldName = logDataFolderPath;

                           if (Globals.CollectedActivities.Contains(logData))
                           {
                              Globals.CollectedActivities.Remove(logData);
                           }

                           foreach (var invalidChildLog in Globals.CollectedActivities.Where(x => x.FullName != logToCompare.FullName && x.FullName.Contains(logToCompare.Directory)).ToList())
                           {
                              Globals.CollectedActivities.Remove(invalidChildLog);
                           }

                        }

                     }

                  }
               }
               // File records are paired by CreatedBy and a different activity type. A different
               // folder with the same file name counts as a move. The same folder with a different
               // name counts as a rename.
               if (distinctFilesLogList.Count > 0)
               {
                  foreach (CyleVelActivityLogData logData in distinctFilesLogList)
                  {
                     CyleVelActivityLogData logToCompare =
                        Globals.CollectedActivities.Where(
                           x => x.CreatedBy.HasValue && x.CreatedBy == logData.CreatedBy && x.ActivityType != logData.ActivityType).ToList().FirstOrDefault();
                     if (logToCompare != null)
                     {
                        if (logToCompare.DirectoryId != logData.DirectoryId && logToCompare.FileName == logData.FileName)
                        {
                           logToCompare.ActivityType = ActivityType.Moved;
                           logToCompare.OriginDestination = logData.Directory;

                           if (Globals.CollectedActivities.Contains(logData))
                           {
                              Globals.CollectedActivities.Remove(logData);
                           }
                        }
                        else if (logToCompare.DirectoryId == logData.DirectoryId && logToCompare.FileName != logData.FileName)
                        {
                           // OldName is taken from the paired record only when that record is not
                           // itself an addition.
                           if (logToCompare.ActivityType != ActivityType.Added)
                           {
                              logToCompare.OldName = logToCompare.FileName;
                              logToCompare.FileName = logData.FileName;
                           }
                           logToCompare.ActivityType = ActivityType.Renamed;
                           logToCompare.OriginDestination = logData.Directory;
                           if (Globals.CollectedActivities.Contains(logData))
                           {
                              Globals.CollectedActivities.Remove(logData);
                           }
                        }
                     }
                  }
               }
               // Groups added file records by folder and ModifiedBy, newest first. The newest
               // keeps a StackCount of group size minus one, and the rest are removed. For
               // example, four files added to one folder by one user leave the newest record with
               // StackCount 3. GroupBy buffers its source on first iteration, so removing from the
               // list inside the loop does not disturb it.
               foreach (var stackedGroup in Globals.CollectedActivities.OrderByDescending(a => a.CreatedOn).Where(x => !x.IsDirectory && x.ActivityType == ActivityType.Added).GroupBy(a => new {a.DirectoryId, a.ModifiedBy}).Where(g => g.Count() > 1))
               {
                  var stackedActivities = stackedGroup.ToList();
                  foreach (var stackedActivity in stackedActivities)
                  {
                     if (stackedActivities.First() == stackedActivity)
                     {
                        // Finds the kept record in the list by folder, file name, creation time
                        // and type.
                        int updateActivityToIndex =
                           Globals.CollectedActivities.FindIndex(
                              a => a.DirectoryId == stackedActivity.DirectoryId && a.FileName == stackedActivity.FileName && a.CreatedOn == stackedActivity.CreatedOn && a.ActivityType == stackedActivity.ActivityType);
                        Globals.CollectedActivities[updateActivityToIndex].StackCount = stackedActivities.Count - 1;
                     }
                     else
                     {
                        Globals.CollectedActivities.Remove(stackedActivity);
                     }
                  }
               }

               // Same stacking as for additions, applied to deleted file records.
               foreach (var stackedGroup in Globals.CollectedActivities.OrderByDescending(a => a.CreatedOn).Where(x => !x.IsDirectory && x.ActivityType == ActivityType.Deleted).GroupBy(a => new { a.DirectoryId, a.ModifiedBy }).Where(g => g.Count() > 1))
               {
                  var stackedActivities = stackedGroup.ToList();
                  foreach (var stackedActivity in stackedActivities)
                  {
                     if (stackedActivities.First() == stackedActivity)
                     {
                        int updateActivityToIndex =
                           Globals.CollectedActivities.FindIndex(
                              a => a.DirectoryId == stackedActivity.DirectoryId && a.FileName == stackedActivity.FileName && a.CreatedOn == stackedActivity.CreatedOn && a.ActivityType == stackedActivity.ActivityType);
                        Globals.CollectedActivities[updateActivityToIndex].StackCount = stackedActivities.Count - 1;
                     }
                     else
                     {
                        Globals.CollectedActivities.Remove(stackedActivity);
                     }
                  }
               }

               // Same stacking again for moved file records, including those produced by the
               // pairing above.
               foreach (var stackedGroup in Globals.CollectedActivities.OrderByDescending(a => a.CreatedOn).Where(x => !x.IsDirectory && x.ActivityType == ActivityType.Moved).GroupBy(a => new { a.DirectoryId, a.ModifiedBy }).Where(g => g.Count() > 1))
               {
                  var stackedActivities = stackedGroup.ToList();
                  foreach (var stackedActivity in stackedActivities)
                  {
                     if (stackedActivities.First() == stackedActivity)
                     {
                        int updateActivityToIndex =
                           Globals.CollectedActivities.FindIndex(
                              a => a.DirectoryId == stackedActivity.DirectoryId && a.FileName == stackedActivity.FileName && a.CreatedOn == stackedActivity.CreatedOn && a.ActivityType == stackedActivity.ActivityType);
                        Globals.CollectedActivities[updateActivityToIndex].StackCount = stackedActivities.Count - 1;
                     }
                     else
                     {
                        Globals.CollectedActivities.Remove(stackedActivity);
                     }
                  }
               }

               // Each remaining record gets a display name and is created in one unit of work with
               // a single SaveChanges. If anything throws, the error is logged, nothing is saved,
               // and the collection is not cleared, so its records are still there at the next
               // merge.
               try
               {
                  List<CyleVelActivityLogData> activitiesToStore = Globals.CollectedActivities.ToList();
                  using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
                  {
                     Public.Ajax.Executor executor =
                        IocContainer.Get<IConnectionManager>().GetExecutor(DirectoryManager.Instance.StandardAccount, true);

                     foreach (CyleVelActivityLogData cyleVelActivityLogData in activitiesToStore)
                     {
                        // Folder records resolve the user through the folder's ModifiedBy. File
                        // records use their own ModifiedBy. A failed lookup leaves DisplayName
                        // unset, but the record is still stored.
                        if (cyleVelActivityLogData.IsDirectory)
                        {
                           string directoryId = cyleVelActivityLogData.DirectoryId;
                           if (!string.IsNullOrEmpty(directoryId))
                           {
                              var request = new FolderGetRequest(directoryId, "0", "");

                              // Each request runs on the thread pool and is awaited one at a time,
                              // so lookups run strictly in sequence.
                              FolderGetResponse response = await Task.Run(() => request.GetResponse(executor));
                              if (response != null && !response.HasErrors)
                              {
                                 var userGetRequest = new UserGETRequest(Convert.ToInt32(response.Folder.ModifiedBy));
                                 UserGETResponse userGetResponse = await Task.Run(() => userGetRequest.GetResponse(executor));
                                 if (userGetResponse != null && !userGetResponse.HasErrors)
                                 {
                                    cyleVelActivityLogData.DisplayName = userGetResponse.Data.DisplayName;
                                 }
                              }
                           }
                        }
                        else
                        {
                           if(cyleVelActivityLogData.ModifiedBy != null)
                           {
                              var request = new UserGETRequest(cyleVelActivityLogData.ModifiedBy.Value);
                              UserGETResponse response = await Task.Run(() => request.GetResponse(executor));
                              if (response != null && !response.HasErrors)
                              {
                                 cyleVelActivityLogData.DisplayName = response.Data.DisplayName;
                              }
                           }
                        }
                        unitOfWork.CyleVelActivityLogRepository.Create(cyleVelActivityLogData);
                     }

                     unitOfWork.SaveChanges("MergeActivities");
                  }
                  // Stored records are removed only after a successful save, then a broadcast tells
                  // other parts of the app that stored activities changed.
                  Globals.CollectedActivities.RemoveAll(x => activitiesToStore.Contains(x));
                  CommunicationAggregator.BroadCast("UpdatedActivities");
               }
               catch (Exception exception)
               {
                  Logger.Error("Error merging activities: " + exception.Message);
                  Logger.Verbose(exception.StackTrace);
               }
            }
        }

        /// <summary>
        /// Builds entries for one request. A folder sync gives a folder entry with null FileName in
        /// state Synchronizing. A download or upload gives a file entry with its length and a
        /// Downloading or Uploading state. Batches recurse per contained request. An acknowledge
        /// request only refreshes the shell and adds no entry, since path stays null.
        /// </summary>
        private List<CacheItem> AddCacheItemForReqeuest(IRequest request)
        {
            List<CacheItem> retVal = new List<CacheItem>();

            string filename = null;
            string path = null;
            var length = 0L;

            CacheState cacheState = CacheState.Synchronizing;

            FolderMapping folderMapping = null;

            var syncFolderRequest = request as SyncFilesInFolderRequest;
            if (syncFolderRequest != null)
            {
                folderMapping = syncFolderRequest.RootFolder;
                path = this.dm.RemotePathToLocalPath(folderMapping, syncFolderRequest.RemotePath);
            }

            var downloadRequest = request as DownloadFileRequest;
            if (downloadRequest != null)
            {
                folderMapping = downloadRequest.RootFolder;
                length = downloadRequest.Length;
                filename = downloadRequest.RemoteFilename;
                path = this.dm.RemotePathToLocalPath(folderMapping, downloadRequest.RemoteDirectoryPath);
                cacheState = CacheState.Downloading;
            }

            var downloadMultipleRequest = request as DownloadMultipleFilesRequest;
            if (downloadMultipleRequest != null)
            {
                foreach (var downloadFileRequest in downloadMultipleRequest.DownloadRequests)
                {
                    retVal.AddRange(this.AddCacheItemForReqeuest(downloadFileRequest));
                }
            }

            var uploadRequest = request as UploadFileRequest;
            if (uploadRequest != null)
            {
                folderMapping = uploadRequest.RootFolder;
                length = uploadRequest.Length;
                filename = uploadRequest.RemoteFilename;
                path = this.dm.RemotePathToLocalPath(folderMapping, uploadRequest.RemoteDirectoryPath);
                cacheState = CacheState.Uploading;
            }

            var uploadMultipleRequest = request as UploadMultipleFilesRequest;
            if (uploadMultipleRequest != null)
            {
                foreach (var uploadFileRequest in uploadMultipleRequest.UploadRequests)
                {
                    retVal.AddRange(this.AddCacheItemForReqeuest(uploadFileRequest));
                }
            }

            var acknowledgeFileCreated = request as AcknowledgeFileCreatedRequest;
            if (acknowledgeFileCreated != null)
            {
                // Refreshes the icons for the first acknowledged file and its folder. Errors here
                // are logged and swallowed so the remaining requests still get their entries.
                try
                {
                    ShellNotification notification = new ShellNotification();

                    var absoluteDbpathSplitted = this.dm.RemotePathToLocalPath(acknowledgeFileCreated.RootFolder, acknowledgeFileCreated.AcknowledgeData[0].RemoteDirectoryPath);
                    var dbNameSplitted = acknowledgeFileCreated.AcknowledgeData[0].RemoteFileName;
                    var filePath = Path.Combine(absoluteDbpathSplitted, dbNameSplitted);
                    notification.UpdateShellFiles(filePath);
                    notification.UpdateShellDirectories(absoluteDbpathSplitted);
                }
                catch (Exception exception)
                {
                    Logger.Error("Error update shell for acknowledge file created request: " + exception.Message);
                    Logger.Verbose(exception.StackTrace);
                }
            }

            // Adds an entry only when none exists with the same FileName and Path. Its parent
            // folder entries come after it, and the shell is refreshed for each addition.
            if (!string.IsNullOrEmpty(path))
            {
                CacheItem item = new CacheItem(folderMapping) { FileName = filename, Path = path, State = cacheState, Length = length };
                if (this.cache.Find(x => x.FileName == filename && x.Path == path) == null)
                {
                    this.cache.Add(item);
                    retVal.Add(item);
                    this.UpdateShell(item);
                    var addedItems = this.AddParentFoldersForFile(item);
                    this.UpdateShell(addedItems);
                    retVal.AddRange(addedItems);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Compares the concatenated Path plus FileName, so a folder entry, whose name is empty,
        /// matches a call with an empty fileName. The shell is refreshed only when something was
        /// actually removed.
        /// </summary>
        private List<CacheItem> RemoveCacheItemForRequest(string path, string fileName)
        {
            List<CacheItem> removed = new List<CacheItem>();
            removed = this.cache.FindAll(x => (x.Path + x.FileName == path + fileName));

            if (this.cache.RemoveAll(x => removed.Contains(x)) > 0)
            {
                this.UpdateShell(removed);
            }

            return removed;
        }

        private void UpdateShell(CacheItem itemToUpdate)
        {
            this.UpdateShell(new List<CacheItem> { itemToUpdate });
        }

        /// <summary>
        /// Folder entries refresh the directory icon. File entries refresh the file at Path plus
        /// FileName.
        /// </summary>
        private void UpdateShell(IEnumerable<CacheItem> itemsToUpdate)
        {
            foreach (CacheItem item in itemsToUpdate)
            {
                if (string.IsNullOrEmpty(item.FileName))
                {
                    this.shellNotifier.UpdateShellDirectories(item.Path);
                }
                else
                {
                    this.shellNotifier.UpdateShellFiles(item.Path + item.FileName);
                }
            }
        }

        /// <summary>
        /// Walks from the root down to the entry's own folder and adds a Synchronizing folder entry
        /// for each one missing. For a folder entry, its own path already exists from the caller,
        /// so only ancestors are added. A too-long path is rethrown as OxPathTooLongException
        /// carrying both the local and the remote path.
        /// </summary>
        private List<CacheItem> AddParentFoldersForFile(CacheItem fileItem)
        {
            try
            {
                var addedItems = new List<CacheItem>();
                var parentDirs = this.dm.GetParentPathsUpToRoot(fileItem.RootFolder, fileItem.Path);
                parentDirs.Add(fileItem.Path);

                foreach (string parent in parentDirs)
                {
                    if (!this.cache.Exists(x => x.Path == parent && string.IsNullOrEmpty(x.FileName)))
                    {
                        CacheItem parentCacheItem = new CacheItem(fileItem.RootFolder) { Path = parent, State = CacheState.Synchronizing };
                        this.cache.Add(parentCacheItem);
                        addedItems.Add(parentCacheItem);
                    }
                }

                return addedItems;
            }
            catch (System.IO.PathTooLongException pathEx)
            {
                string remotePath = DirectoryManager.Instance.LocalPathToRemotePath(fileItem.RootFolder, fileItem.ToString());
                throw new OxPathTooLongException(fileItem.Path, fileItem.FileName, remotePath, pathEx);
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation. A null list means no change in that direction,
        /// and null for both is a plain state refresh.
        /// </summary>
        protected virtual void OnCacheChaged(List<CacheItem> addedItems, List<CacheItem> removedItems)
        {
            StateCacheEventHandler cacheChanged = this.CacheChanged;
            if (cacheChanged != null)
            {
                cacheChanged(this, new ItemCacheEventArgs { AddedItems = addedItems, RemovedItems = removedItems });
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern: releases once and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Initial file count minus the files still pending, clamped at zero. For example, 10
        /// captured with 4 still pending gives 6. If files added after the capture push the pending
        /// count to 12, the result is 0.
        /// </summary>
        public Int32 SyncedFilesCount
        {
           get
           {
              var number = InitialFolderFileCount - SynchronizingFiles.Count;
              if (number >= 0)
                 return number;
              else
                 return 0;
           }
        } 

        /// <summary>
        /// Runs its body only once. When disposing, it detaches the handlers from the
        /// synchronization, upload and download managers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.synchronizationManager.RequestExecuting -= this.RequestExecuting;
                    this.synchronizationManager.RequestExecuted -= this.OnRequestExecuted;
                    this.synchronizationManager.RequestExecutedAll -= this.RequestExecutedAll;
                    this.synchronizationManager.FinishedCycle -= this.FinishedCycle;
                    this.synchronizationManager.BeginCycle -= this.BeginCycle;
                    this.downloadManager.DownloadCompleted -= this.downloadManager_DownloadCompleted;
                    this.uploadManager.UploadCompleted -= this.uploadManager_UploadCompleted;
                }

                this.disposed = true;
            }
        }
    }
}
