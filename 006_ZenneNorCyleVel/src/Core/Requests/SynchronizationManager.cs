using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// Runs the synchronization: a worker thread takes the queued folder mappings and runs one
    /// cycle per mapping (quota check and the initial synchronization requests, executed by the
    /// default request executor). Local changes seen by the file system watcher, the polling timer
    /// and the long polling push notifications queue or run more cycles. The request executors'
    /// events are raised again as the manager's own.
    /// </summary>
    public class SynchronizationManager : ISynchronizationManager
    {
        #region Fields

        private readonly object startLocker = new object();

        private readonly object queueLocker = new object();

        private readonly object cycleLocker = new object();

        private readonly object pollingLocker = new object();

        private readonly List<FolderMapping> queue = new List<FolderMapping>();

        private readonly List<string> watchedPaths = new List<string>();

        private readonly IErrorManager errorManager;

        private readonly IIgnoreDefinitionSet ignoreDefinitionSet;

        private readonly IFileSystemWatcher fileSystemWatcher;

        private Thread worker;

        private volatile bool isRunning;

        private volatile bool isStopping;

        private volatile bool isSyncing;

        private System.Timers.Timer pollingTimer;

        private MultiLongPolling multiLongPolling;

        #endregion

        #region Constructor

        public SynchronizationManager(IRequestExecutorContainer requestExecutorContainer, IErrorManager errorManager,
            IIgnoreDefinitionSet ignoreDefinitionSet, IFileSystemWatcher fileSystemWatcher)
        {
            RequestExecutorContainer = requestExecutorContainer;
            this.errorManager = errorManager;
            this.ignoreDefinitionSet = ignoreDefinitionSet;
            this.fileSystemWatcher = fileSystemWatcher;

            // Requests that run further requests (UploadMultipleFilesRequest...) use the other
            // executors of this container, so all of them are listened to.
            foreach (var executor in requestExecutorContainer.Executors)
            {
                executor.RequestExecuting += (sender, e) => RequestExecuting?.Invoke(this, e);
                executor.RequestExecuted += (sender, e) => RequestExecuted?.Invoke(this, e);
                executor.RequestExecutedAll += (sender, e) => RequestExecutedAll?.Invoke(this, e);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True from StartWork until the worker has ended after StopWork.
        /// </summary>
        public bool IsRunning => isRunning;

        /// <summary>
        /// True from StopWork until the worker has ended; the executors stop between requests.
        /// </summary>
        public bool IsStopping => isStopping;

        /// <summary>
        /// True while a cycle runs.
        /// </summary>
        public bool IsSyncing => isSyncing;

        /// <summary>
        /// True while the polling timer runs.
        /// </summary>
        public bool IsPolling
        {
            get
            {
                lock (pollingLocker)
                {
                    return pollingTimer != null;
                }
            }
        }

        /// <summary>
        /// True while the long polling of every active mapping runs.
        /// </summary>
        public bool IsLongPolling
        {
            get
            {
                lock (pollingLocker)
                {
                    return multiLongPolling != null && multiLongPolling.IsLongPolling;
                }
            }
        }

        /// <summary>
        /// The most mappings the worker takes from the queue at once; 0 takes all.
        /// </summary>
        public uint MaxSyncsPerCycle { get; set; }

        public IRequestExecutorContainer RequestExecutorContainer { get; }

        #endregion

        #region Events

        public event RequestQueueEventHandler BeginCycle;

        public event FinishedCycleEventHandler FinishedCycle;

        public event RequestQueueEventHandler RequestError;

        public event RequestQueueEventHandler RequestExecuting;

        public event RequestQueueEventHandler RequestExecuted;

        public event RequestQueueEventHandler RequestExecutedAll;

        public event RequestQueueEventHandler Started;

        public event RequestQueueEventHandler Stopping;

        public event RequestQueueEventHandler Stopped;

        public event SessionExpiredEventHandler SessionExpired;

        public event WrongCredentialsEventHandler WrongCredentials;

        public event LongPollingEventHandler LongPollingStarted;

        public event LongPollingEventHandler LongPollingFinished;

        public event LongPollingEventHandler PushNotifciationHandled;

        #endregion

        #region Work

        /// <summary>
        /// Starts the worker, watches the active mappings and queues a cycle for each of them.
        /// Does nothing while running; waits for a stop in progress first.
        /// </summary>
        public void StartWork()
        {
            WaitForStop();

            IList<FolderMapping> folders;
            lock (startLocker)
            {
                if (isRunning)
                {
                    return;
                }

                folders = GetActiveFolders(true);
                WatchFolders(folders);

                lock (queueLocker)
                {
                    queue.Clear();
                    isStopping = false;
                    isRunning = true;
                }

                worker = new Thread(Work) { IsBackground = true, Name = "SynchronizationManager" };
                worker.Start();
            }

            // Raised outside the lock, so a handler waiting for another thread's Lock() cannot
            // block the start.
            Logger.Info("Synchronization started");
            OnStarted();

            SynchronizeFoldersAsync(folders.ToArray());
        }

        /// <summary>
        /// Asks the worker to end after the running request; the executors stop too. Returns at
        /// once: WaitForStop waits for the end.
        /// </summary>
        public void StopWork()
        {
            lock (queueLocker)
            {
                if (!isRunning || isStopping)
                {
                    return;
                }

                isStopping = true;
                queue.Clear();
                Monitor.PulseAll(queueLocker);
            }

            Logger.Info("Stopping synchronization");
            OnStopping();
            UnwatchFolders();
        }

        /// <summary>
        /// Takes up changed mappings while running: watches the active ones and queues a cycle for
        /// each; a running long polling is restarted for them.
        /// </summary>
        public void ContinueWork()
        {
            if (!isRunning || isStopping)
            {
                return;
            }

            var folders = GetActiveFolders(true);
            WatchFolders(folders);

            if (IsLongPolling)
            {
                StartLongPolling();
            }

            SynchronizeFoldersAsync(folders.ToArray());
        }

        /// <summary>
        /// Blocks while a stop is in progress, until the worker has ended.
        /// </summary>
        public void WaitForStop()
        {
            if (Thread.CurrentThread == worker)
            {
                return;
            }

            lock (queueLocker)
            {
                while (isRunning && isStopping)
                {
                    Monitor.Wait(queueLocker);
                }
            }
        }

        /// <summary>
        /// Waits for a start in progress on another thread. StartWork checks the state again under
        /// its lock and StartPolling/StartLongPolling replace what runs, so two starts cannot run
        /// the work twice; the lock is not held afterwards and needs no Unlock (StartStopFacade
        /// calls none).
        /// </summary>
        public void Lock()
        {
            lock (startLocker)
            {
            }
        }

        /// <summary>
        /// Nothing to release: Lock holds nothing once it returns.
        /// </summary>
        public void Unlock()
        {
        }

        private void Work()
        {
            try
            {
                while (true)
                {
                    FolderMapping[] mappings;
                    lock (queueLocker)
                    {
                        while (!isStopping && queue.Count == 0)
                        {
                            Monitor.Wait(queueLocker);
                        }

                        if (isStopping)
                        {
                            break;
                        }

                        var count = MaxSyncsPerCycle > 0 ? Math.Min((int)MaxSyncsPerCycle, queue.Count) : queue.Count;
                        mappings = queue.GetRange(0, count).ToArray();
                        queue.RemoveRange(0, count);
                    }

                    SynchronizeFolders(mappings);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Synchronization worker failed: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
            finally
            {
                lock (queueLocker)
                {
                    queue.Clear();
                    isRunning = false;
                    isStopping = false;
                    Monitor.PulseAll(queueLocker);
                }

                Logger.Info("Synchronization stopped");
                OnStopped();
            }
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Runs a cycle for every active mapping on the calling thread.
        /// </summary>
        /// <returns>True if every cycle synchronized without error.</returns>
        public bool SynchronizeAll()
        {
            return SynchronizeFolders(GetActiveFolders(false).ToArray());
        }

        /// <summary>
        /// Runs a cycle for each mapping on the calling thread, one cycle at a time.
        /// </summary>
        /// <returns>True if every cycle synchronized without error.</returns>
        public bool SynchronizeFolders(params FolderMapping[] rootFolders)
        {
            var synchronized = true;

            PrepareSync();
            foreach (var rootFolder in rootFolders)
            {
                if (isStopping)
                {
                    return false;
                }

                var mapping = rootFolder;
                synchronized &= RunCycle(mapping, () => CreateCycleRequests(mapping));
            }

            return synchronized;
        }

        /// <summary>
        /// Queues a cycle for every active mapping.
        /// </summary>
        public void SynchronizeAllAsync()
        {
            SynchronizeFoldersAsync(GetActiveFolders(false).ToArray());
        }

        /// <summary>
        /// Queues a cycle for each mapping not queued yet; the worker runs them. Without a running
        /// worker nothing is queued.
        /// </summary>
        public void SynchronizeFoldersAsync(params FolderMapping[] rootFolders)
        {
            lock (queueLocker)
            {
                if (!isRunning || isStopping)
                {
                    Logger.Verbose("Synchronization is not running; no cycle queued.");
                    return;
                }

                foreach (var rootFolder in rootFolders)
                {
                    if (rootFolder != null && !queue.Any(q => q.Id == rootFolder.Id))
                    {
                        queue.Add(rootFolder);
                    }
                }

                Monitor.PulseAll(queueLocker);
            }
        }

        /// <summary>
        /// The requests of one cycle: the quota check, then the initial synchronization of the whole
        /// mapping.
        /// </summary>
        protected virtual IRequest[] CreateCycleRequests(FolderMapping rootFolder)
        {
            var requests = new List<IRequest> { new CheckQuotaRequest(rootFolder) };
            requests.AddRange(new CreateSyncFoldersRequest(rootFolder).CreateInitialSynchronizationRequests());
            return requests.ToArray();
        }

        /// <summary>
        /// The active mappings of all accounts; with consolidate the configuration is read again
        /// first and the root folders are checked and locked, a missing one re-created, before
        /// they are watched.
        /// </summary>
        protected virtual IList<FolderMapping> GetActiveFolders(bool consolidate)
        {
            if (consolidate)
            {
                DirectoryManager.Instance.ConsolidateFolders();
                DirectoryManager.Instance.LockAll();
            }

            return DirectoryManager.Instance.ActiveFolders.ToList();
        }

        private void PrepareSync()
        {
            foreach (var definition in ignoreDefinitionSet.IgnoreDefinitions)
            {
                definition.PrepareSync();
            }
        }

        /// <summary>
        /// One cycle of a mapping: BeginCycle, the requests executed by the default executor, errors
        /// to the error manager, FinishedCycle.
        /// </summary>
        private bool RunCycle(FolderMapping rootFolder, Func<IRequest[]> createRequests)
        {
            lock (cycleLocker)
            {
                var synchronized = false;
                Account account = null;
                isSyncing = true;

                try
                {
                    account = rootFolder.Account;

                    lock (Globals.MappingsInSync)
                    {
                        if (!Globals.MappingsInSync.Contains(rootFolder))
                        {
                            Globals.MappingsInSync.Add(rootFolder);
                        }
                    }

                    OnBeginCycle();

                    foreach (var definition in ignoreDefinitionSet.IgnoreDefinitions)
                    {
                        definition.PrepareSyncCycle();
                    }

                    RequestExecutorContainer.Default.Execute(createRequests());

                    synchronized = !isStopping;
                }
                catch (ErrorRequestExecutedException ex)
                {
                    HandleError(rootFolder, ex.Request, ex.InnerException ?? ex);
                }
                catch (Exception ex)
                {
                    HandleError(rootFolder, null, ex);
                }
                finally
                {
                    isSyncing = false;

                    // The client's own changes of this cycle need no longer be kept from the watcher.
                    Globals.IsInitialSync = false;
                }

                OnFinishedCycle(new FinishedCycleEventArgs { Synchronized = synchronized, RootFolder = rootFolder, Account = account });

                return synchronized;
            }
        }

        private void HandleError(FolderMapping rootFolder, IRequest request, Exception exception)
        {
            Logger.Error(string.Format("Synchronization of {0} failed: {1}", rootFolder.ShortDescription, exception.Message));
            Logger.Verbose(exception.StackTrace);

            OnRequestError(request, exception);

            AbstractSynchronizationError error;
            var webException = exception as WebException;
            if (webException != null && webException.Response is HttpWebResponse)
            {
                error = new HttpProtocolSynchronizationError(rootFolder, webException, "\\", string.Empty, "client");
            }
            else if (webException != null)
            {
                error = new HttpProtocolSynchronizationWithoutResponseError(rootFolder, webException, "\\", string.Empty, "client");
            }
            else
            {
                error = new LocalExceptionSynchronizationError(rootFolder, exception, "\\", string.Empty, "client");
            }

            errorManager.AddError(error);
        }

        #endregion

        #region Polling

        /// <summary>
        /// Queues a cycle of every active mapping each interval (milliseconds) while online.
        /// </summary>
        public void StartPolling(int interval)
        {
            lock (pollingLocker)
            {
                StopPollingInternal();

                if (interval <= 0)
                {
                    return;
                }

                pollingTimer = new System.Timers.Timer(interval) { AutoReset = true };
                pollingTimer.Elapsed += PollingTimerElapsed;
                pollingTimer.Start();
            }
        }

        public void StopPolling()
        {
            lock (pollingLocker)
            {
                StopPollingInternal();
            }
        }

        private void StopPollingInternal()
        {
            if (pollingTimer != null)
            {
                pollingTimer.Elapsed -= PollingTimerElapsed;
                pollingTimer.Stop();
                pollingTimer.Dispose();
                pollingTimer = null;
            }
        }

        private void PollingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (!isRunning || isStopping || !IocContainer.Get<IConnectionCheck>().IsConnected())
                {
                    return;
                }

                SynchronizeAllAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("Polling failed: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts (or starts again) the long polling of the active mappings.
        /// </summary>
        public void StartLongPolling()
        {
            lock (pollingLocker)
            {
                StopLongPollingInternal();

                multiLongPolling = new MultiLongPolling(GetActiveFolders(false));
                multiLongPolling.PushNotification += LongPollingPushNotification;
                multiLongPolling.Started += LongPollingStartedHandler;
                multiLongPolling.Finished += LongPollingFinishedHandler;
                multiLongPolling.Start();
            }
        }

        public void StopLongPolling()
        {
            lock (pollingLocker)
            {
                StopLongPollingInternal();
            }
        }

        public void UpdateLongPolling(FolderMapping mapping)
        {
            lock (pollingLocker)
            {
                multiLongPolling?.UpdateLongPolling(mapping);
            }
        }

        private void StopLongPollingInternal()
        {
            if (multiLongPolling != null)
            {
                multiLongPolling.Stop();
                multiLongPolling.PushNotification -= LongPollingPushNotification;
                multiLongPolling.Started -= LongPollingStartedHandler;
                multiLongPolling.Finished -= LongPollingFinishedHandler;
                multiLongPolling = null;
            }
        }

        private void LongPollingStartedHandler(LongPolling sender, LongPollingEventArgs args)
        {
            LongPollingStarted?.Invoke(sender, args);
        }

        private void LongPollingFinishedHandler(LongPolling sender, LongPollingEventArgs args)
        {
            LongPollingFinished?.Invoke(sender, args);
        }

        /// <summary>
        /// Runs the changes the server pushed for an active mapping as a cycle of their own; a
        /// paused one syncs nothing until it is resumed.
        /// </summary>
        private void LongPollingPushNotification(LongPolling sender, LongPollingEventArgs args)
        {
            if (!isRunning || isStopping || args.RootFolder == null || args.Actions == null ||
                !GetActiveFolders(false).Any(f => f.Id == args.RootFolder.Id))
            {
                return;
            }

            try
            {
                PrepareSync();
                RunCycle(args.RootFolder, () => new Push(args.RootFolder, args.Actions).CreateInitialSynchronizationRequests());
            }
            catch (Exception ex)
            {
                Logger.Error("Handling the push notification failed: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
            }

            PushNotifciationHandled?.Invoke(sender, args);
        }

        #endregion

        #region Watcher

        private void WatchFolders(IEnumerable<FolderMapping> folders)
        {
            lock (watchedPaths)
            {
                fileSystemWatcher.FilesystemChanged -= FileSystemChanged;
                fileSystemWatcher.FilesystemChanged += FileSystemChanged;

                foreach (var folder in folders)
                {
                    var path = folder.LocalFolderPath;
                    if (!string.IsNullOrEmpty(path) && !fileSystemWatcher.IsPathWatched(path))
                    {
                        fileSystemWatcher.AddWatchPaths(true, path);
                        watchedPaths.Add(path);
                    }
                }
            }
        }

        private void UnwatchFolders()
        {
            lock (watchedPaths)
            {
                fileSystemWatcher.FilesystemChanged -= FileSystemChanged;
                fileSystemWatcher.RemoveWatchPaths(watchedPaths.ToArray());
                watchedPaths.Clear();
            }
        }

        /// <summary>
        /// Queues a cycle for each active mapping a changed item lies in.
        /// </summary>
        private void FileSystemChanged(object sender, FilesystemWatcherEventArgs e)
        {
            try
            {
                if (!isRunning || isStopping || e.ChangedItems == null)
                {
                    return;
                }

                var changedPaths = e.ChangedItems.Keys.Select(p => p.EndsWith("\\") ? p : p + "\\").ToList();
                var changedFolders = GetActiveFolders(false)
                    .Where(f => !string.IsNullOrEmpty(f.LocalFolderPath) &&
                                changedPaths.Any(p => p.StartsWith(f.LocalFolderPath, StringComparison.OrdinalIgnoreCase)))
                    .ToArray();

                if (changedFolders.Length > 0)
                {
                    Logger.Info(string.Format("Local changes in {0} folder(s): synchronizing", changedFolders.Length));
                    SynchronizeFoldersAsync(changedFolders);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Handling local changes failed: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        #endregion

        #region Signals

        public void SignalSessionExpired(Account account, FolderMapping rootFolderMapping)
        {
            SessionExpired?.Invoke(this, new SessionExpiredEventArgs { Account = account, RootFolderMapping = rootFolderMapping });
        }

        public void SignalWrongCredentials(Account account)
        {
            WrongCredentials?.Invoke(this, new WrongCredentialsEventArgs { Account = account });
        }

        #endregion

        #region Event Methods

        protected virtual void OnStarted()
        {
            Started?.Invoke(this, new RequestEventArgs());
        }

        protected virtual void OnStopping()
        {
            Stopping?.Invoke(this, new RequestEventArgs());
        }

        protected virtual void OnStopped()
        {
            Stopped?.Invoke(this, new RequestEventArgs());
        }

        protected virtual void OnBeginCycle()
        {
            BeginCycle?.Invoke(this, new RequestEventArgs());
        }

        protected virtual void OnRequestError(IRequest request, Exception exception)
        {
            RequestError?.Invoke(this, new RequestEventArgs { Request = request, Exception = exception });
        }

        protected virtual void OnFinishedCycle(FinishedCycleEventArgs args)
        {
            FinishedCycle?.Invoke(this, args);
        }

        #endregion
    }
}
