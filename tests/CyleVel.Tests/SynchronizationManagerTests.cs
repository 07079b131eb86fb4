/*
 * Drives SynchronizationManager through TestSynchronizationManager, which returns settable cycle
 * requests and active folders. FakeExecutorContainer runs requests in order,
 * FakeIgnoreDefinitionSet logs the prepare calls, and FakeWatcher keeps watched paths and raises
 * changes on demand. Every event and prepare call goes into one shared log under a lock, since the
 * worker raises them from its own thread, and the tests compare that log with expected orders.
 * Tests that start the worker stop it and wait in finally blocks so no thread outlives a test.
 * RecordingErrorManager, also used by the other test classes, only keeps the errors it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The synchronization manager's cycle, worker and watcher, run with a fake request executor
    /// container and fake requests.
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class SynchronizationManagerTests
    {
        /// <summary>
        /// Upper bound for each wait on the worker or a task, so a hang fails the test instead of
        /// blocking the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Written by the manager's event handlers and by FakeIgnoreDefinitionSet, both of which
        /// lock on the list itself before adding.
        /// </summary>
        private readonly List<string> log = new List<string>();

        private readonly RecordingErrorManager errorManager = new RecordingErrorManager();

        private readonly FakeWatcher watcher = new FakeWatcher();

        private readonly FolderMapping rootFolder = CoreErrorHandlingTests.CreateRootFolder();

        private TestSynchronizationManager CreateManager(params IRequest[] requests)
        {
            // Each manager shares this test object's log, error manager and watcher; xUnit makes a
            // new test class instance for each test, so these start empty in every test.
            var manager = new TestSynchronizationManager(new FakeExecutorContainer(), errorManager,
                new FakeIgnoreDefinitionSet(log), watcher)
            {
                ActiveFolders = new List<FolderMapping> { rootFolder },
                CycleRequests = requests
            };

            manager.BeginCycle += (s, e) => Log("BeginCycle");
            manager.RequestExecuting += (s, e) => Log("Executing " + e.Request);
            manager.RequestExecuted += (s, e) => Log("Executed " + e.Request);
            manager.RequestError += (s, e) => Log("RequestError " + e.Request);
            // Logged as "FinishedCycle", then the mapping id, the account id and True or False for
            // whether the cycle synchronized, which the tests compare against rootFolder's ids.
            manager.FinishedCycle += (s, e) => Log(string.Format("FinishedCycle {0} {1} {2}", e.RootFolder.Id, e.Account.Id, e.Synchronized));
            return manager;
        }

        private void Log(string entry)
        {
            lock (log)
            {
                log.Add(entry);
            }
        }

        [Fact]
        public void CycleRaisesItsEventsInOrderAndFinishedCycleCarriesTheMapping()
        {
            var manager = CreateManager(new FakeRequest("r1"), new FakeRequest("r2"));

            // Runs one cycle and returns its result, so the log is complete when it is read:
            // PrepareSync comes before BeginCycle, PrepareSyncCycle after it, then an Executing
            // and Executed pair for each request in order.
            var synchronized = manager.SynchronizeFolders(rootFolder);

            Assert.True(synchronized);
            Assert.Equal(new[]
            {
                "PrepareSync", "BeginCycle", "PrepareSyncCycle",
                "Executing r1", "Executed r1", "Executing r2", "Executed r2",
                "FinishedCycle " + rootFolder.Id + " " + rootFolder.Account.Id + " True"
            }, log);
            Assert.Empty(errorManager.Errors);
        }

        [Theory]
        [InlineData(false, typeof(LocalExceptionSynchronizationError))]
        [InlineData(true, typeof(HttpProtocolSynchronizationWithoutResponseError))]
        public void FailedRequestReachesTheErrorManagerAndEndsTheCycle(bool webError, Type expectedErrorType)
        {
            // The cases expect a WebException with ConnectFailure to become
            // HttpProtocolSynchronizationWithoutResponseError and any other exception
            // LocalExceptionSynchronizationError; either way FakeExecutor first wraps it in
            // ErrorRequestExecutedException.
            var exception = webError
                ? (Exception)new WebException("no connection", WebExceptionStatus.ConnectFailure)
                : new InvalidOperationException("broken");
            var manager = CreateManager(new FakeRequest("r1", exception), new FakeRequest("r2"));

            var synchronized = manager.SynchronizeFolders(rootFolder);

            Assert.False(synchronized);
            var error = Assert.Single(errorManager.Errors);
            Assert.IsType(expectedErrorType, error);
            Assert.Same(rootFolder, error.RootFolder);
            Assert.Equal(exception.Message, error.ErrorData.Message);
            // r2 never runs because the failure ends the cycle; the last two log entries must be
            // the error event for r1 and a FinishedCycle with False.
            Assert.DoesNotContain("Executing r2", log);
            Assert.Equal("RequestError r1", log[log.Count - 2]);
            Assert.Equal("FinishedCycle " + rootFolder.Id + " " + rootFolder.Account.Id + " False", log.Last());
        }

        [Fact]
        public void LockThenStartWorkTwiceDoesNotDeadlockAndTheWorkerRunsACycle()
        {
            var manager = CreateManager(new FakeRequest("r1"));
            var cycleFinished = new ManualResetEventSlim();
            // Incremented with Interlocked because Started may be raised on a thread other than
            // the test's.
            var started = 0;
            manager.Started += (s, e) => Interlocked.Increment(ref started);
            manager.FinishedCycle += (s, e) => cycleFinished.Set();

            try
            {
                // Lock then StartWork twice on one thread, then once more on another thread; each
                // call must return within Timeout, and Started must fire only once, so repeated
                // starts while running change nothing.
                var starts = Task.Run(() =>
                {
                    manager.Lock();
                    manager.StartWork();
                    manager.Lock();
                    manager.StartWork();
                });
                Assert.True(starts.Wait(Timeout), "a second Lock/StartWork blocked");
                Assert.True(Task.Run(() => { manager.Lock(); manager.StartWork(); }).Wait(Timeout), "Lock/StartWork on another thread blocked");

                Assert.True(manager.IsRunning);
                Assert.Equal(1, started);
                // After three starts, the active folder's path is watched exactly once.
                Assert.Equal(new[] { rootFolder.LocalFolderPath }, watcher.WatchedPaths);
                Assert.True(cycleFinished.Wait(Timeout), "the worker ran no cycle");
            }
            finally
            {
                // Runs even after a failed assertion, so the worker thread ends before the next
                // test; once stopped, the watched path must be gone again.
                manager.StopWork();
                manager.WaitForStop();
            }

            Assert.False(manager.IsRunning);
            Assert.Empty(watcher.WatchedPaths);
        }

        [Theory]
        [InlineData(@"C:\Sync\folder\changed.txt", true)]
        [InlineData(@"C:\Elsewhere\changed.txt", false)]
        public void LocalChangeQueuesASyncOfItsMapping(string changedPath, bool expectedCycle)
        {
            var manager = CreateManager(new FakeRequest("r1"));
            var cycles = new SemaphoreSlim(0);
            manager.FinishedCycle += (s, e) => cycles.Release();

            try
            {
                manager.StartWork();
                // Waits for the cycle that the start runs first, so the next cycle counted can
                // only come from the change.
                Assert.True(cycles.Wait(Timeout), "the start ran no cycle");

                watcher.Change(changedPath);

                // A path inside the mapping's local folder must bring a cycle within Timeout; a
                // path outside gets one second, and no cycle in that second passes the case.
                Assert.Equal(expectedCycle, cycles.Wait(expectedCycle ? Timeout : TimeSpan.FromSeconds(1)));
            }
            finally
            {
                manager.StopWork();
                manager.WaitForStop();
            }
        }

        [Fact]
        public void PushForAPausedMappingRunsNoCycle()
        {
            var manager = CreateManager(new FakeRequest("r1"));
            // the account of the mapping is paused: none of its mappings is active
            manager.ActiveFolders.Clear();
            // the handler the long polling raises a push on
            var push = typeof(SynchronizationManager).GetMethod("LongPollingPushNotification", BindingFlags.NonPublic | BindingFlags.Instance);

            try
            {
                manager.StartWork();
                // Invoked by reflection as the long polling would, with a null sender and no
                // actions for rootFolder; since no folder is active, the log must stay empty,
                // which also shows that StartWork ran no cycle.
                push.Invoke(manager, new object[] { null, new LongPollingEventArgs(rootFolder) { Actions = new DriveAction<DirectoryVersion>[0] } });

                Assert.Empty(log);
            }
            finally
            {
                manager.StopWork();
                manager.WaitForStop();
            }
        }

        [Fact]
        public void RootFolderMovedOnTheServerMovesItsMappingAndTheWatchedPath()
        {
            // Unlike the other tests here, this one uses the real default contracts, configuration
            // and database, with only the watcher replaced by a singleton FakeWatcher so the test
            // can read the paths it holds.
            ConfigurationCollection.StartClean();
            IocContainer.Clear();
            IocContainer.Register(new CyleVelDefaultIoCContracts().Contracts.Select(c => c.Contract == typeof(IFileSystemWatcher)
                ? IoCContract.Create<IFileSystemWatcher, FakeWatcher>(true) : c).ToList());
            var account = new Account("account-1", null, "nav-1", 1, true, null, @"C:\CyleVel\", false, "https://server.example", "remote-0", false);
            account.AddFolderMappings(new FolderMapping("mapping-1", account, null, "remote-7", "/Old", "Old", @"C:\CyleVel\Old"));
            IocContainer.Get<IConfiguration>().AddAccounts(account);
            DirectoryManager.Instance.ConsolidateFolders();
            var registeredWatcher = (FakeWatcher)IocContainer.Get<IFileSystemWatcher>();
            // Registered with a trailing backslash, the same form the new path is expected in
            // below.
            registeredWatcher.AddWatchPaths(true, @"C:\CyleVel\Old\");
            // the database knows a file in the root and one in a subfolder, and the subfolder's metadata
            MonoDefinedTypes.MakeEager();
            Directory.CreateDirectory(Path.GetDirectoryName(IocContainer.Get<IConnectionString>().DatabaseName));
            IocContainer.Get<IDbCreator>().CreateDatabaseIfNotExists();
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                unitOfWork.CyleVelDirectoryRepository.Create(new CyleVelDirectory { DirectoryName = @"C:\CyleVel\Old\" });
                unitOfWork.CyleVelDirectoryRepository.Create(new CyleVelDirectory { DirectoryName = @"C:\CyleVel\Old\sub\" });
                unitOfWork.CyleVelFileRepository.Create(new CyleVelFile { FileName = "a.txt", DirectoryName = @"C:\CyleVel\Old\", Checksum = "c1" });
                unitOfWork.CyleVelFileRepository.Create(new CyleVelFile { FileName = "b.txt", DirectoryName = @"C:\CyleVel\Old\sub\", Checksum = "c2" });
                unitOfWork.CyleVelDirectoryMetadataRepository.Create(new CyleVelDirectoryMetaData { DirectoryName = @"C:\CyleVel\Old\sub\" });
                unitOfWork.SaveChanges();
            }
            // the metadata lookup of each old file builds an AlphaFS DirectoryInfo, whose Win32 calls Mono lacks
            var alphaFs = new HarmonyLib.Harmony("CyleVel.Tests.RootFolderMoved");
            // KeepPath from GuardTests runs as a prefix on the DirectoryInfo constructor while the
            // root folder is moved, and the patch is removed right after, before the asserts.
            alphaFs.Patch(typeof(Alphaleonis.Win32.Filesystem.DirectoryInfo).GetConstructor(new[] { typeof(string) }), new HarmonyLib.HarmonyMethod(typeof(GuardTests), nameof(GuardTests.KeepPath)));

            // Moves the mapping from remote /Old to /New; the expected results rename the last
            // local segment from C:\CyleVel\Old\ to C:\CyleVel\New\ in the mapping, the watcher
            // and the configuration, and drop the stored directory metadata.
            var moved = RootFolderPathHandling.HandleChangedRootFolderPath(DirectoryManager.Instance.Folders.Single(), "/New");

            alphaFs.UnpatchAll(alphaFs.Id);
            Assert.Equal(@"C:\CyleVel\New\", moved.LocalFolderPath);
            Assert.Equal(new[] { @"C:\CyleVel\New\" }, registeredWatcher.WatchedPaths);
            Assert.Equal(@"C:\CyleVel\New\", IocContainer.Get<IConfiguration>().GetAccount("account-1").FolderMappings.Single().LocalFolderPath);
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // b.txt keeps its sub folder under the new root, so stored file paths are moved by
                // replacing their prefix, not just renamed in the root.
                Assert.Equal(new[] { @"C:\CyleVel\New\a.txt", @"C:\CyleVel\New\sub\b.txt" }, unitOfWork.CyleVelFileRepository.GetAll().Select(f => f.DirectoryName + f.FileName).OrderBy(n => n));
                Assert.Empty(unitOfWork.CyleVelDirectoryMetadataRepository.GetAll());
            }
            IocContainer.Clear();
        }

        /// <summary>
        /// Replaces creation of cycle requests and lookup of active folders with settable
        /// properties; the consolidate flag is ignored, and every mapping gets the same
        /// CycleRequests.
        /// </summary>
        private class TestSynchronizationManager : SynchronizationManager
        {
            public TestSynchronizationManager(IRequestExecutorContainer requestExecutorContainer, IErrorManager errorManager,
                IIgnoreDefinitionSet ignoreDefinitionSet, IFileSystemWatcher fileSystemWatcher)
                : base(requestExecutorContainer, errorManager, ignoreDefinitionSet, fileSystemWatcher)
            {
            }

            public List<FolderMapping> ActiveFolders { get; set; }

            public IRequest[] CycleRequests { get; set; }

            protected override IRequest[] CreateCycleRequests(FolderMapping rootFolder)
            {
                return CycleRequests;
            }

            protected override IList<FolderMapping> GetActiveFolders(bool consolidate)
            {
                return ActiveFolders;
            }
        }

        private class FakeRequest : IRequest
        {
            private readonly string name;

            private readonly Exception exception;

            public FakeRequest(string name, Exception exception = null)
            {
                this.name = name;
                this.exception = exception;
            }

            /// <summary>
            /// Has no root folder; the manager and the executor only use its name through ToString,
            /// e.g. "Executing r1".
            /// </summary>
            public FolderMapping RootFolder => null;

            public bool Optimized { get; set; }

            /// <summary>
            /// Throws the exception given to the constructor, or else returns null as its list of
            /// resulting requests.
            /// </summary>
            public IList<IRequest> Execute()
            {
                if (exception != null)
                {
                    throw exception;
                }

                return null;
            }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// Executes the requests in order, raising the executor events, and wraps a failure as the
        /// real executors do.
        /// </summary>
        private class FakeExecutor : IRequestExecutor
        {
            public event RequestQueueEventHandler RequestExecuting;

            public event RequestQueueEventHandler RequestExecuted;

            public event RequestQueueEventHandler RequestExecutedAll;

            /// <summary>
            /// Raises Executing, then Executed and ExecutedAll around each request. A failure is
            /// thrown as ErrorRequestExecutedException carrying the request and its cause, so later
            /// requests never run. The method returns false even when every request succeeds.
            /// </summary>
            public bool Execute(params IRequest[] requests)
            {
                foreach (var request in requests)
                {
                    try
                    {
                        RequestExecuting?.Invoke(this, new RequestEventArgs { Request = request });
                        var results = request.Execute();
                        RequestExecuted?.Invoke(this, new RequestEventArgs { Request = request, ResultingRequests = results });
                        RequestExecutedAll?.Invoke(this, new RequestEventArgs { Request = request, ResultingRequests = results });
                    }
                    catch (Exception ex)
                    {
                        throw new ErrorRequestExecutedException(request, ex);
                    }
                }

                return false;
            }
        }

        private class FakeExecutorContainer : IRequestExecutorContainer
        {
            private readonly FakeExecutor executor = new FakeExecutor();

            /// <summary>
            /// Every lookup, whatever the type asked for, returns the one executor, so whichever
            /// executor the manager uses raises the events the tests log.
            /// </summary>
            public IRequestExecutor Default => executor;

            public IEnumerable<IRequestExecutor> Executors => new[] { executor };

            public IRequestExecutor GetExecutor<T>() where T : IRequestExecutor
            {
                return executor;
            }
        }

        private class FakeIgnoreDefinitionSet : IIgnoreDefinitionSet, IIgnoreDefinition
        {
            private readonly List<string> log;

            public FakeIgnoreDefinitionSet(List<string> log)
            {
                this.log = log;
            }

            /// <summary>
            /// The set lists itself as its only definition; every ignore query answers NotIgnored,
            /// a null pattern or an empty list, so no request is filtered.
            /// </summary>
            public IIgnoreDefinition[] IgnoreDefinitions => new IIgnoreDefinition[] { this };

            public void PrepareSync()
            {
                lock (log)
                {
                    log.Add("PrepareSync");
                }
            }

            public void PrepareSyncCycle()
            {
                lock (log)
                {
                    log.Add("PrepareSyncCycle");
                }
            }

            public IgnoreState IsFileIgnored(string fileName) => IgnoreState.NotIgnored;

            public FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName) => null;

            public IgnoreState IsDirectoryIgnored(string path) => IgnoreState.NotIgnored;

            public DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path) => null;

            public IEnumerable<DirectoryPattern> GetAllIKnownIgnoredDirectories(FolderMapping rootFolder) => new DirectoryPattern[0];

            public IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder) => new FilePattern[0];
        }

        private class FakeWatcher : IFileSystemWatcher
        {
            /// <summary>
            /// Locked on itself, since the worker adds and removes paths while the test thread
            /// reads them.
            /// </summary>
            private readonly List<string> paths = new List<string>();

            public event FilesystemWatcherEventHandler FilesystemChanged;

            public string[] WatchedPaths
            {
                get
                {
                    lock (paths)
                    {
                        return paths.ToArray();
                    }
                }
            }

            public void AddWatchPaths(bool includeSubdirectories, params string[] newPaths)
            {
                lock (paths)
                {
                    paths.AddRange(newPaths);
                }
            }

            public void RemoveWatchPaths(params string[] oldPaths)
            {
                lock (paths)
                {
                    // Removes every copy of each given path, including a path that was added
                    // twice.
                    paths.RemoveAll(oldPaths.Contains);
                }
            }

            public bool IsPathWatched(string path)
            {
                lock (paths)
                {
                    return paths.Contains(path);
                }
            }

            /// <summary>
            /// Raises FilesystemChanged on the caller's thread with one Changed entry for the path;
            /// with no subscriber it does nothing.
            /// </summary>
            public void Change(string path)
            {
                FilesystemChanged?.Invoke(this, new FilesystemWatcherEventArgs
                {
                    ChangedItems = new Dictionary<string, WatcherChangeTypes> { { path, WatcherChangeTypes.Changed } }
                });
            }
        }
    }

    /// <summary>
    /// Records the errors it is given.
    /// </summary>
    internal class RecordingErrorManager : IErrorManager
    {
        /// <summary>
        /// AddError keeps every error whatever savePersistent and stopSynchronisation say, so no
        /// error stops the sync; the ClearErrors and RemoveErrorsOfLoginForAccount methods do
        /// nothing, and NewError is never raised.
        /// </summary>
        private readonly List<AbstractSynchronizationError> errors = new List<AbstractSynchronizationError>();

        public IReadOnlyCollection<AbstractSynchronizationError> Errors
        {
            get
            {
                lock (errors)
                {
                    // Returns a copy taken under the lock, so a test can enumerate it while the
                    // worker is still adding.
                    return errors.ToList();
                }
            }
        }

        public event ErrorManagerEventHandler NewError;

        public void AddError(AbstractSynchronizationError error, bool savePersistent = true, bool stopSynchronisation = true)
        {
            lock (errors)
            {
                errors.Add(error);
            }
        }

        public void ClearErrors()
        {
        }

        public void ClearErrors(params FolderMapping[] folderMapping)
        {
        }

        public void ClearErrors(string path)
        {
        }

        public void ClearErrors(params Account[] accounts)
        {
        }

        public void RemoveErrorsOfLoginForAccount(Account account, Type errorType)
        {
        }
    }
}
