using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using HarmonyLib;
using Xunit;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNorPublicAjax.Tests;
using AlphaFs = Alphaleonis.Win32.Filesystem;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The start of the synchronization against the stand-in server, for an account set up as the wizard's
    /// finish does. The Win32 file API (AlphaFS) does not run under Mono, so its members used here work on
    /// System.IO; DirectoryManager.CheckRootFolder, a WPF message box over the re-creation LockAll does
    /// as well, and the message box telling that an account was paused are left out. Long polling (held
    /// requests that outlive a test) is not started, and errors are only recorded, so no error rule stops or
    /// retries the sync after a test.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class SyncStartTests : IClassFixture<GroupwareFixture>, IDisposable
    {
        private static readonly FieldInfo DirectoryManagerInstance = typeof(DirectoryManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly GroupwareFixture server;

        private readonly string databaseName;

        private readonly string main;

        private readonly Harmony harmony = new Harmony("CyleVel.Tests.SyncStartTests");

        public SyncStartTests(GroupwareFixture server)
        {
            this.server = server;
            ConfigurationCollection.StartClean();
            IocContainer.Clear();
            IocContainer.Register(new CyleVelDefaultIoCContracts().Contracts
                .Select(c => c.Contract == typeof(IErrorManager) ? IoCContract.Create<IErrorManager, RecordingErrorManager>(true) : c).ToList());
            MonoDefinedTypes.MakeEager();
            databaseName = IocContainer.Get<IConnectionString>().DatabaseName;
            Directory.CreateDirectory(Path.GetDirectoryName(databaseName));
            IocContainer.Get<IDbCreator>().CreateDatabaseIfNotExists();
            // the program's own DirectoryManager, made from the configuration (other tests seed one)
            DirectoryManagerInstance.SetValue(null, null);
            main = Path.Combine(server.DataFolder, "client-" + Guid.NewGuid().ToString("N"));

            harmony.Patch(typeof(DirectoryManager).GetMethod("LockAll"), transpiler: new HarmonyMethod(typeof(SyncStartTests), nameof(WithoutCheckRootFolder)));
            Patch(typeof(SynchronizationManager).GetMethod("StartLongPolling"), nameof(GroupwareDriveTests.Skip), typeof(GroupwareDriveTests));
            Patch(typeof(AlphaFs.Path).GetMethod("GetFullPath", new[] { typeof(string) }), nameof(GroupwareDriveTests.FullPath), typeof(GroupwareDriveTests));
            Patch(typeof(AlphaFs.Directory).GetMethod("Exists", new[] { typeof(string) }), nameof(Exists));
            Patch(typeof(AlphaFs.Directory).GetMethod("CreateDirectory", new[] { typeof(string) }), nameof(CreateDirectory));
            Patch(typeof(AlphaFs.Directory).GetMethod("GetFiles", new[] { typeof(string), typeof(string), typeof(SearchOption) }), nameof(GetFiles));
            Patch(typeof(AlphaFs.DriveInfo).GetMethod("GetDrives"), nameof(GetDrives));
            Patch(typeof(AlphaFs.DirectoryInfo).GetConstructor(new[] { typeof(string) }), nameof(GroupwareDriveTests.Skip), typeof(GroupwareDriveTests));
            Patch(typeof(AlphaFs.FileInfo).GetConstructor(new[] { typeof(string) }), nameof(GroupwareDriveTests.Skip), typeof(GroupwareDriveTests));
            Patch(typeof(AlphaFs.FileSystemInfo).GetProperty("Attributes").GetSetMethod(), nameof(GroupwareDriveTests.Skip), typeof(GroupwareDriveTests));
        }

        public void Dispose()
        {
            StartStopFacade.Stop();
            IocContainer.Get<ISynchronizationManager>().WaitForStop();
            harmony.UnpatchAll(harmony.Id);
            DirectoryManagerInstance.SetValue(null, null);
            IocContainer.Clear();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(databaseName);
        }

        [Fact]
        public void StartReCreatesAMissingRootFolderAndStartsTheSync()
        {
            // the root folder was never made, as if deleted while the client was off
            string root = AddAccount("secret", false);

            var start = StartStopFacade.StartAsync();

            Assert.True(start.Wait(TimeSpan.FromSeconds(30)), "no start in time");
            Assert.True(start.Result.SynchronizationStarted);
            Assert.True(Directory.Exists(root));
            Assert.True(IocContainer.Get<IFileSystemWatcher>().IsPathWatched(root));
        }

        [Fact]
        public void StartPausesAnAccountOnAMissingDriveAndSyncsTheOthers()
        {
            string root = AddAccount("secret", false);
            var lost = new Account("account-lost", null, "nav-lost", int.MinValue, false,
                new CredentialAuthenticationHandler(server.Url, "ann", "secret"), @"Q:\Sync", false, server.Url, null, false);
            lost.AddFolderMappings(new FolderMapping("mapping-lost", lost, null, "40", "/", "My files", @"Q:\Sync\My files"));
            IocContainer.Get<IConfiguration>().AddAccounts(lost);
            var cycle = new ManualResetEventSlim();
            IocContainer.Get<ISynchronizationManager>().FinishedCycle += (s, e) => cycle.Set();

            var start = StartStopFacade.StartAsync();

            Assert.True(start.Wait(TimeSpan.FromSeconds(30)), "no start in time");
            Assert.True(start.Result.SynchronizationStarted);
            Assert.True(IocContainer.Get<IConfiguration>().GetAccount("account-lost").IsPaused);
            Assert.False(IocContainer.Get<IFileSystemWatcher>().IsPathWatched(DirectoryManager.Instance.Folders.Single(f => f.Id == "mapping-lost").LocalFolderPath));
            Assert.True(IocContainer.Get<IFileSystemWatcher>().IsPathWatched(root));
            Assert.True(cycle.Wait(TimeSpan.FromSeconds(30)), "no cycle of the other account");
        }

        [Fact]
        public void PasswordSavedAfterTheFailedRetryResumesTheAccountAndItsSync()
        {
            var configuration = IocContainer.Get<IConfiguration>();
            // the refused password paused the account and stopped the sync; the error rule's one retry
            // logged in with it again and failed
            AddAccount("wrong", true);
            Assert.False(IocContainer.Get<ILoginManager>().Login(configuration.GetAccount("account-sync")));
            // the password dialog, answered after that retry, saves its copy of the account, paused, with the new password
            var account = configuration.GetAccount("account-sync");
            account.AuthenticationHandler = new CredentialAuthenticationHandler(server.Url, "ann", "secret");
            configuration.UpdateAccounts(account);
            var cycle = new ManualResetEventSlim();
            IocContainer.Get<ISynchronizationManager>().FinishedCycle += (s, e) => cycle.Set();

            StartStopFacade.Resume(account);

            Assert.False(configuration.GetAccount("account-sync").IsPaused);
            Assert.True(cycle.Wait(TimeSpan.FromSeconds(30)), "no cycle after the resume");
        }

        /// <returns>The local folder path of the account's mapping, as the client keeps it.</returns>
        private string AddAccount(string password, bool isPaused)
        {
            var account = new Account("account-sync", null, "nav-sync", int.MinValue, true,
                new CredentialAuthenticationHandler(server.Url, "ann", password), main, isPaused, server.Url, null, false);
            account.AddFolderMappings(new FolderMapping("mapping-sync", account, null, "40", "/", "My files", Path.Combine(main, "My files")));
            IocContainer.Get<IConfiguration>().AddAccounts(account);
            DirectoryManager.Instance.ConsolidateFolders();
            return DirectoryManager.Instance.Folders.Single(f => f.Id == "mapping-sync").LocalFolderPath;
        }

        private void Patch(MethodBase original, string prefix, Type owner = null)
        {
            harmony.Patch(original, prefix: new HarmonyMethod(owner ?? typeof(SyncStartTests), prefix));
        }

        // LockAll's calls of CheckRootFolder and ShowAccountPausedMessage (message boxes Mono cannot compile) take
        // the instance or the two arguments off the stack instead.
        private static IEnumerable<CodeInstruction> WithoutCheckRootFolder(IEnumerable<CodeInstruction> instructions) =>
            instructions.SelectMany(i => i.Calls(typeof(DirectoryManager).GetMethod("CheckRootFolder")) ? new[] { new CodeInstruction(OpCodes.Pop) }
                : i.Calls(AccessTools.Method(typeof(DirectoryManager), "ShowAccountPausedMessage")) ? new[] { new CodeInstruction(OpCodes.Pop), new CodeInstruction(OpCodes.Pop) }
                : new[] { i });

        // Harmony prefixes: returning false skips the AlphaFS member, whose result is then __result.
        internal static bool Exists(string __0, ref bool __result)
        {
            __result = Directory.Exists(__0);
            return false;
        }

        private static bool CreateDirectory(string __0)
        {
            Directory.CreateDirectory(__0);
            return false;
        }

        private static bool GetFiles(string __0, string __1, SearchOption __2, ref string[] __result)
        {
            __result = Directory.GetFiles(__0, __1, __2);
            return false;
        }

        private static bool GetDrives(ref AlphaFs.DriveInfo[] __result)
        {
            __result = new[] { new AlphaFs.DriveInfo("/") };
            return false;
        }
    }
}
