/*
 * Tests the client's registry configuration, IoC contracts, SQLite database, translations, update
 * timing and start. They all run in one xUnit collection that is never parallelised, because they
 * share the current user's registry key and the process-wide container. Most test classes call
 * StartClean in their constructor and clear the container in Dispose. The database classes also
 * create the schema first, and afterwards clear SQLite's connection pools before deleting the
 * file. Under Mono, two helpers use Harmony to patch the runtime: Assembly.GetTypes returns the
 * loadable types instead of throwing, and the language weak-event listeners are skipped from
 * module load onward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Update;
using ZenneNor.CyleVel.Update.Check;
using ZenneNor.CyleVel.Update.Download;
using ZenneNorPublicAjax.Tests;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Tests that use the registry (HKCU\Software\ZenneNor\CyleVel) and the process-wide IoC container run
    /// one after another. HOME points at a folder of the test output (CyleVel.Tests.runsettings), so Mono's
    /// registry, key store and application data stay there.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ConfigurationCollection
    {
        /// <summary>
        /// Each class joins the collection through [Collection] with this exact string. A class
        /// naming another string would fall outside the collection and lose its one-after-another
        /// run.
        /// </summary>
        public const string Name = "Configuration registry and IoC container";

        /// <summary>
        /// A subkey of HKEY_CURRENT_USER. The update strategy tests also write their
        /// LastUpdateCheck value under this same path directly.
        /// </summary>
        internal const string RegistryPath = @"Software\ZenneNor\CyleVel";

        /// <summary>
        /// Empties the client's registry key and fills the container with the client's contracts; the
        /// database gets a new file name, so each caller works on a database of its own.
        /// </summary>
        internal static void StartClean()
        {
            // With throwOnMissingSubKey false, the delete does nothing when the key is absent, as
            // on a first run, instead of throwing.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
            // The name is set through a fresh RegistryConfiguration before any contract is
            // registered, so the IConnectionString resolved later ends with this file name. The
            // GUID keeps each caller from reusing a file an earlier test left behind.
            new RegistryConfiguration(new DPCrypt()).DatabaseFileName = "test-" + Guid.NewGuid() + ".db";
            // Clear comes before Register, so no contract or kept instance of an earlier test
            // survives into this one.
            IocContainer.Clear();
            IocContainer.Register(new CyleVelDefaultIoCContracts());
        }
    }

    /// <summary>
    /// The client's contracts, the registry configuration and its encryption.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class ConfigurationTests : IDisposable
    {
        public ConfigurationTests()
        {
            // xUnit builds a new instance for each test, so every test starts on an empty key, a
            // new database name and freshly registered contracts.
            ConfigurationCollection.StartClean();
        }

        public void Dispose()
        {
            // Clearing drops instances kept by the container, such as the shared connection
            // factory, before the next test registers again.
            IocContainer.Clear();
        }

        [Fact]
        public void ContractsResolveConfigurationDatabaseAndUpdate()
        {
            Assert.IsType<RegistryConfiguration>(IocContainer.Get<IConfiguration>());
            Assert.IsType<DPCrypt>(IocContainer.Get<ICrypt>());
            // Assert.EndsWith takes the expected end first: the connection string's database name
            // is a path ending in the configured file name.
            Assert.EndsWith(IocContainer.Get<IConfiguration>().DatabaseFileName, IocContainer.Get<IConnectionString>().DatabaseName);
            // Disposing at once checks only that the unit of work can be built from the contracts,
            // and leaves no connection open.
            IocContainer.Get<IUnitOfWork>().Dispose();
            // Two resolves give the very same object, so within one container the connection
            // factory is shared.
            Assert.Same(IocContainer.Get<System.Data.Entity.Infrastructure.IDbConnectionFactory>(), IocContainer.Get<System.Data.Entity.Infrastructure.IDbConnectionFactory>());
            Assert.IsType<TimeSpanUpdateStrategy>(IocContainer.Get<IUpdateStrategy>());
            // With the registry key just emptied, automatic updates count as enabled.
            Assert.True(IocContainer.Get<IAutoUpdateEnabled>().IsAutoUpdateEnabled);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AccountWithFolderMappingAndEncryptedPasswordIsReadBackByANewInstance(bool dpMode)
        {
            // Both DPMode values run. The read-back instance sets no DPMode, so each case checks
            // that what this instance writes can be read by a default one.
            var configuration = new RegistryConfiguration(new DPCrypt()) { DPMode = dpMode };
            var account = new Account("account-1", null, "nav-1", 42, true,
                new CredentialAuthenticationHandler("https://server.example/ajax", "anna", "secret"),
                @"C:\CyleVel\", false, "https://server.example", "remote-0", false);
            // The local folder path is given without a trailing separator.
            account.AddFolderMappings(new FolderMapping("mapping-1", account, null, "remote-7", "My files", "My files", @"C:\CyleVel\My files"));
            configuration.AddAccounts(account);
            configuration.SetActiveAccount(account.Id);

            // A second instance with its own DPCrypt, so nothing the first one holds in memory can
            // answer for the registry.
            var readBack = new RegistryConfiguration(new DPCrypt());
            var stored = readBack.GetAccount("account-1");

            Assert.Equal(42, stored.UserId);
            Assert.True(stored.StandardAccount);
            Assert.Equal("https://server.example", stored.RemoteServer);
            var handler = Assert.IsType<CredentialAuthenticationHandler>(stored.AuthenticationHandler);
            Assert.Equal("https://server.example/ajax", handler.AuthenticationServiceUrl);
            Assert.Equal("anna", handler.Username);
            Assert.Equal("secret", handler.Password);
            var mapping = Assert.Single(stored.FolderMappings);
            Assert.Equal("mapping-1", mapping.Id);
            // A mapping's LinkID is the id of the account that owns it.
            Assert.Equal("account-1", mapping.LinkID);
            Assert.Equal("remote-7", mapping.RemoteFolderId);
            // The path comes back with a trailing backslash, though it was stored without one.
            Assert.Equal(@"C:\CyleVel\My files\", mapping.LocalFolderPath);
            // The mapping is also found through the configuration-wide list, not only through its
            // account.
            Assert.Equal("mapping-1", Assert.Single(readBack.GetAllFolderMappings(true)).Id);

            // The password is stored encrypted only.
            var encrypted = ((CredentialAuthenticationHandler)readBack.GetAuthenticationHandlerOfAccount("account-1", false)).Password;
            // Passing false yields the stored form of the password, which must be present but must
            // differ from the plain text.
            Assert.False(string.IsNullOrEmpty(encrypted));
            Assert.NotEqual("secret", encrypted);
        }

        [Fact]
        public void TrayListsTheAccountMappingAfterTheFlatListMovedIntoTheAccount()
        {
            // Starts from the freshly registered configuration, with no accounts yet.
            var configuration = IocContainer.Get<IConfiguration>();
            // a mapping of the flat list, as versions before accounts wrote it
            configuration.UpdateFolderMappings(new FolderMapping("mapping-1", "https://server.example", "remote-7", "My files", @"C:\CyleVel\My files",
                new CredentialAuthenticationHandler("https://server.example/ajax", "anna", "secret"), false, 42, null, "nav-1", @"C:\CyleVel\"));
            // The update for 2.6.0 returns true here, which the test name reads as having moved
            // the flat-list mapping into an account.
            Assert.True(new RegistryUpdate260().UpdateConfiguration(configuration, "2.6.0"));

            // the tray's pause writes back the mappings it has read
            configuration.UpdateFolderMappings(configuration.GetFolderMappings(false).ToArray());

            // After the write-back there is still exactly one mapping, and it carries the id of
            // the account's single mapping, so no second copy was created.
            var mapping = Assert.Single(configuration.GetFolderMappings(false));
            Assert.Equal(Assert.Single(Assert.Single(configuration.GetAllAccounts()).FolderMappings).Id, mapping.Id);
            // The server, main folder and user name reach the mapping from its account.
            Assert.Equal(new[] { "https://server.example", @"C:\CyleVel\", "anna" },
                new[] { mapping.RemoteServer, mapping.MainFolderPath, ((CredentialAuthenticationHandler)mapping.AuthenticationHandler).Username });
        }

        [Fact]
        public void PausedAccountLeavesItsFoldersOutOfTheActiveFolders()
        {
            var configuration = IocContainer.Get<IConfiguration>();
            foreach (var id in new[] { "account-1", "account-2" })
            {
                // Each account gets its own main folder and one mapping in it.
                var account = new Account(id, null, "nav", 1, false, null, @"C:\" + id + @"\", false, "https://server.example", "remote-0", false);
                account.AddFolderMappings(new FolderMapping("mapping-" + id, account, null, "remote-" + id, "My files", "My files", @"C:\" + id + @"\My files"));
                configuration.AddAccounts(account);
            }

            // As the preferences pause a profile.
            var paused = configuration.GetAccount("account-1");
            // Toggling rather than setting true pauses the account whatever its stored state was.
            paused.IsPaused = !paused.IsPaused;
            // Writes the changed account back, so the folder consolidation that follows reads the
            // pause from the configuration.
            configuration.UpdateAccounts(paused);
            // Rebuilds DirectoryManager's folder lists from the configuration.
            DirectoryManager.Instance.ConsolidateFolders();

            // The paused account's folder stays in Folders but is left out of ActiveFolders.
            Assert.Equal(2, DirectoryManager.Instance.Folders.Count);
            Assert.Equal("mapping-account-2", Assert.Single(DirectoryManager.Instance.ActiveFolders).Id);
        }

        [Fact]
        public void ItemBelongsToTheAccountWhoseFolderHoldsIt()
        {
            var configuration = IocContainer.Get<IConfiguration>();
            foreach (var id in new[] { "account-1", "account-2" })
            {
                // Both accounts share the main folder and, at first, the same mapping path.
                var account = new Account(id, null, "nav", 1, false, null, @"C:\Drive\", false, "https://server.example", "remote-0", false);
                account.AddFolderMappings(new FolderMapping("mapping-" + id, account, null, "remote-" + id, "My files", "My files", @"C:\Drive\My files"));
                configuration.AddAccounts(account);
            }
            DirectoryManager.Instance.ConsolidateFolders();
            // The account read first gets the folder whose name starts the other's.
            var folders = DirectoryManager.Instance.Folders;
            // Now the first folder's path is a plain string prefix of the second's: "C:\Drive\My
            // files 2\report.txt" starts with "C:\Drive\My files". The lookup must still give that
            // item to folders[1].
            folders[1].LocalFolderPath = @"C:\Drive\My files 2";

            // An item directly under "My files" belongs to the first folder's account.
            Assert.Equal(folders[0].Account.Id, DirectoryManager.Instance.GetAccountForItem(@"C:\Drive\My files\report.txt").Id);
            Assert.Equal(folders[1].Account.Id, DirectoryManager.Instance.GetAccountForItem(@"C:\Drive\My files 2\report.txt").Id);
        }
    }

    /// <summary>
    /// The database: the schema the client creates, its update and a repository of the unit of work.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The full path of this test's database file, kept so Dispose can delete it.
        /// </summary>
        private readonly string databaseName;

        public DatabaseTests()
        {
            ConfigurationCollection.StartClean();
            databaseName = IocContainer.Get<IConnectionString>().DatabaseName;
            // The file's folder may not exist yet in a fresh test output, and the database file
            // can only be created inside an existing folder.
            Directory.CreateDirectory(Path.GetDirectoryName(databaseName));
            // True here because the file name is new to this test.
            Assert.True(IocContainer.Get<IDbCreator>().CreateDatabaseIfNotExists());
        }

        public void Dispose()
        {
            IocContainer.Clear();
            // Pooled SQLite connections can keep the file open; closing them first lets the delete
            // that follows succeed.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(databaseName);
        }

        [Fact]
        public void CreatedSchemaIsUpToDateAndUpdatesApplyNothingTwice()
        {
            // The factory is asked with an empty string; the test relies on it connecting to the
            // configured database file.
            using (var connection = IocContainer.Get<System.Data.Entity.Infrastructure.IDbConnectionFactory>().CreateConnection(string.Empty))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // sqlite_master lists the schema's objects, filtered here to tables.
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                var tables = new System.Collections.Generic.List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.GetString(0));
                    }
                }
                // Assert.Subset takes the superset first: every listed table must exist, and
                // further tables are allowed.
                Assert.Subset(new System.Collections.Generic.HashSet<string>(tables), new System.Collections.Generic.HashSet<string>
                {
                    "TABLEVERSION", "FILEINFOS", "SYNCDIRECTORIES", "DIRECTORY_METADATA", "DIRECTORY_METADATA_JUMPACTIONS", "FILE_METADATA",
                    "FILE_METADATA_JUMPACTIONS", "DELETEDITEMS", "FILEFILTERS", "QUARANTINEITEMS", "SYNCERRORS", "ACTIVITYLOG"
                });
                command.CommandText = "SELECT COUNT(*) FROM FILEFILTERS";
                // The created schema comes with eight filter rows; COUNT(*) is read as a long.
                Assert.Equal(8L, (long)command.ExecuteScalar());
            }

            var creator = IocContainer.Get<IDbCreator>();
            // A fresh schema returns null from UpdateDatabase, and so does a second call, so no
            // update step runs again.
            Assert.Null(creator.UpdateDatabase());
            Assert.Null(creator.UpdateDatabase());
        }

        [Fact]
        public void FileFilterIsStoredAndReadBack()
        {
            // Must run before Entity Framework builds its model from the assembly's types in the
            // unit of work below.
            MonoDefinedTypes.MakeEager();
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The schema comes with the default filters.
                Assert.Contains(unitOfWork.CyleVelFileFilterRepository.GetAll(), f => f.GlobPattern == @"\desktop.ini");
                unitOfWork.CyleVelFileFilterRepository.Create(new CyleVelFileFilter
                {
                    Pattern = @"\.bak$",
                    GlobPattern = "*.bak",
                    CreatedOn = DateTime.Now,
                    CreatedBy = "test",
                    Description = "Backup files"
                });
                // SaveChanges writes the new filter before the unit of work is disposed.
                unitOfWork.SaveChanges();
            }

            // A second unit of work reads from the database, not from what the first one tracked.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // Single fails if the pattern was stored twice or not at all.
                var filter = unitOfWork.CyleVelFileFilterRepository.GetAll().Single(f => f.Pattern == @"\.bak$");
                Assert.Equal("*.bak", filter.GlobPattern);
                Assert.Equal("Backup files", filter.Description);
            }
        }

        [Fact]
        public void ErrorEntriesOfTheExplorerMenuShowForAFolderHoldingAStoredError()
        {
            MonoDefinedTypes.MakeEager();
            // The folder ends with the separator, matching the Directory value stored for the
            // error below.
            string folder = Path.Combine(Path.GetDirectoryName(databaseName), "folder-with-error") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The stored error's Directory is the folder path exactly as the menu commands
                // receive it.
                unitOfWork.CyleVelSynchronizationErrorRepository.Create(new Core.Error.CyleVelSynchronizationErrorData { Directory = folder, FileName = "a.txt", Message = "refused", CreatedBy = "test" });
                unitOfWork.SaveChanges();
            }

            // One Harmony instance per test, so the finally block removes only this test's
            // patches.
            var alphaFs = new HarmonyLib.Harmony("CyleVel.Tests.ErrorEntries");
            // AlphaFS's Directory.Exists is answered by the Exists prefix of SyncStartTests.
            Patch(alphaFs, typeof(Alphaleonis.Win32.Filesystem.Directory).GetMethod("Exists", new[] { typeof(string) }), nameof(SyncStartTests.Exists), typeof(SyncStartTests));
            try
            {
                // GetMenuCommandsCommand hands a folder on with its trailing separator.
                Assert.True(new Core.IPC.Commands.ShowErrorContextMenuCommand().IsVisible(new[] { folder }));
                Assert.True(new Core.IPC.Commands.ResolveErrorContextMenuCommand().IsVisible(new[] { folder }));
            }
            finally
            {
                // UnpatchAll with this instance's id removes only its own patches, even when an
                // assertion failed.
                alphaFs.UnpatchAll(alphaFs.Id);
            }
        }

        [Fact]
        public void SyncStateOfASyncedFileAndFolderComesThroughThePipe()
        {
            MonoDefinedTypes.MakeEager();
            // a mapping's root as the client keeps it (with "\"), a folder in it and the folder's file; under Mono
            // the separator of AlphaFS, and so of the command, is "/", the database's "\" is a character of a name
            string root = Path.Combine(Path.GetDirectoryName(databaseName), "synced-" + Guid.NewGuid().ToString("N")) + @"\";
            // FullName gives the folder's full path, without a trailing separator.
            string folder = Directory.CreateDirectory(root + "docs").FullName;
            string file = Path.Combine(folder, "readme.txt");
            File.WriteAllText(file, "hello");
            // A file without an extension, for the last assertion.
            string noExtension = Path.Combine(folder, "LIESMICH");
            File.WriteAllText(noExtension, "hallo");
            // The command reads these globals: no files are ignored, and the filters come from the
            // seeded table.
            Globals.IgnoreSyncFiles = new List<string>();
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                Globals.FileFilters = unitOfWork.CyleVelFileFilterRepository.GetAll().ToList();
                // the folder as the command asks for it, and as the file repository names a file's folder
                unitOfWork.CyleVelDirectoryRepository.Create(new CyleVelDirectory { DirectoryName = folder + "/", RemoteDirectoryName = "/docs/" });
                // The same folder again, named with a backslash, as the file rows refer to it.
                var directory = new CyleVelDirectory { DirectoryName = folder + @"\", RemoteDirectoryName = "/docs/" };
                unitOfWork.CyleVelDirectoryRepository.Create(directory);
                // Each file is linked to the backslash-named directory row, with a checksum of its
                // own.
                unitOfWork.CyleVelFileRepository.Create(new CyleVelFile { FileName = "readme.txt", DirectoryName = directory.DirectoryName, Directory = directory, Checksum = "c1" });
                unitOfWork.CyleVelFileRepository.Create(new CyleVelFile { FileName = "LIESMICH", DirectoryName = directory.DirectoryName, Directory = directory, Checksum = "c2" });
                unitOfWork.SaveChanges();
            }
            // The directory manager's folder list that the command looks paths up in.
            var folders = CoreErrorHandlingTests.SeededDirectoryManager().Folders;
            // The mapping whose local root is the folder created above.
            var mapping = new FolderMapping("synced", "40", "My files", root, null);
            var alphaFs = new HarmonyLib.Harmony("CyleVel.Tests.SyncState");
            foreach (Type info in new[] { typeof(Alphaleonis.Win32.Filesystem.FileInfo), typeof(Alphaleonis.Win32.Filesystem.DirectoryInfo) })
                Patch(alphaFs, info.GetConstructor(new[] { typeof(string) }), nameof(GuardTests.KeepPath), typeof(GuardTests));
            Patch(alphaFs, typeof(Alphaleonis.Win32.Filesystem.Directory).GetMethod("Exists", new[] { typeof(string) }), nameof(SyncStartTests.Exists), typeof(SyncStartTests));
            Patch(alphaFs, typeof(Alphaleonis.Win32.Filesystem.File).GetMethod("Exists", new[] { typeof(string) }), nameof(FileExists));
            // Directory listings come from System.IO through the prefixes below.
            Patch(alphaFs, typeof(Alphaleonis.Win32.Filesystem.DirectoryInfo).GetMethod("GetFiles", Type.EmptyTypes), nameof(GetFiles));
            Patch(alphaFs, typeof(Alphaleonis.Win32.Filesystem.DirectoryInfo).GetMethod("GetDirectories", Type.EmptyTypes), nameof(GetDirectories));
            Patch(alphaFs, typeof(Core.Requests.NetworkInformationConnectionCheck).GetMethod("IsConnectedToInternet"), nameof(Connected));
            try
            {
                // The mapping is added under a lock on the list itself, and removed the same way
                // in the finally block.
                lock (folders)
                    folders.Add(mapping);
                // the command the pipe server makes from the name the shell extension sends
                var command = (Core.IPC.Commands.AbstractIPCCommand)typeof(Core.IPC.NamedPipeServer).GetMethod("CreateCommand", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new Core.IPC.NamedPipeServer(), new object[] { "GetSyncStateCommand", null });

                // Each answer is the path, a colon and a state; the file, the folder and the file
                // without an extension all answer NOT_SYNCHRONIZING.
                Assert.Equal(file + ":NOT_SYNCHRONIZING", command.Execute(new[] { file }));
                Assert.Equal(folder + ":NOT_SYNCHRONIZING", command.Execute(new[] { folder }));
                // a file without an extension is no folder: the partial-sync check lists folders only
                Assert.Equal(noExtension + ":NOT_SYNCHRONIZING", command.Execute(new[] { noExtension }));
            }
            finally
            {
                // Removing the mapping keeps the shared folder list from carrying it into later
                // tests.
                lock (folders)
                    folders.Remove(mapping);
                alphaFs.UnpatchAll(alphaFs.Id);
            }
        }

        // AlphaFS's Win32 calls and wininet do not run under Mono: Harmony prefixes answer in their place.
        private static void Patch(HarmonyLib.Harmony harmony, MethodBase original, string prefix, Type owner = null)
        {
            // The prefix is looked up by name on owner, which defaults to this class. A Harmony
            // prefix that returns false skips the original method, and the value set in __result
            // becomes its return value.
            harmony.Patch(original, prefix: new HarmonyLib.HarmonyMethod(owner ?? typeof(DatabaseTests), prefix));
        }

        /// <summary>
        /// Harmony passes the patched DirectoryInfo as __instance; its directory is listed through
        /// System.IO and each path is wrapped in an AlphaFS FileInfo.
        /// </summary>
        private static bool GetFiles(Alphaleonis.Win32.Filesystem.DirectoryInfo __instance, ref Alphaleonis.Win32.Filesystem.FileInfo[] __result)
        {
            __result = Directory.GetFiles(__instance.FullName).Select(f => new Alphaleonis.Win32.Filesystem.FileInfo(f)).ToArray();
            return false;
        }

        private static bool GetDirectories(Alphaleonis.Win32.Filesystem.DirectoryInfo __instance, ref Alphaleonis.Win32.Filesystem.DirectoryInfo[] __result)
        {
            // The same for subdirectories, wrapped as AlphaFS DirectoryInfo objects.
            __result = Directory.GetDirectories(__instance.FullName).Select(d => new Alphaleonis.Win32.Filesystem.DirectoryInfo(d)).ToArray();
            return false;
        }

        private static bool FileExists(string path, ref bool __result)
        {
            // The path is checked with System.IO, and the AlphaFS original is skipped.
            __result = File.Exists(path);
            return false;
        }

        // wininet.dll is Windows': the connection check finds the network up.
        private static bool Connected(ref bool __result)
        {
            // Always reports a connection, so the check never reaches the original.
            __result = true;
            return false;
        }
    }

    /// <summary>
    /// Entity Framework builds its model from all types of the CyleVel assembly (Assembly.DefinedTypes), and
    /// the pipe server finds its commands among them (Assembly.GetTypes). On the .NET Framework they all load;
    /// under Mono the WPF types do not (there is no PresentationFramework) and GetTypes throws. This makes
    /// GetTypes answer with the types that load, leaving out those Mono cannot lay out (fields of WPF types).
    /// </summary>
    internal static class MonoDefinedTypes
    {
        /// <summary>
        /// Guards the patched flag, so that concurrent callers apply the patch only once.
        /// </summary>
        private static readonly object Lock = new object();

        private static bool patched;

        internal static void MakeEager()
        {
            lock (Lock)
            {
                // Type.GetType("Mono.Runtime") is null on the .NET Framework, so nothing is
                // patched there. A second call after patching returns at once.
                if (patched || Type.GetType("Mono.Runtime") == null)
                {
                    return;
                }
                // A Harmony finalizer runs after GetTypes whether or not it threw, and is handed
                // any exception it threw.
                new HarmonyLib.Harmony("CyleVel.Tests.MonoDefinedTypes").Patch(
                    typeof(Assembly).GetMethod(nameof(Assembly.GetTypes), Type.EmptyTypes),
                    finalizer: new HarmonyLib.HarmonyMethod(typeof(MonoDefinedTypes), nameof(LoadedTypes)));
                // Set only after the patch succeeds; if Patch throws, a later call tries again.
                patched = true;
            }
        }

        private static Exception LoadedTypes(Exception __exception, ref Type[] __result)
        {
            // ReflectionTypeLoadException.Types holds the types that did load, with null in place
            // of each type that failed.
            if (__exception is ReflectionTypeLoadException e)
            {
                __result = e.Types.Where(t => t != null && LaysOut(t)).ToArray();
                // Returning null swallows the exception, so callers get __result as GetTypes'
                // answer. Any other exception is returned and so rethrown.
                return null;
            }
            return __exception;
        }

        /// <summary>
        /// A type counts when checking a cast to it throws no TypeLoadException.
        /// </summary>
        private static bool LaysOut(Type type)
        {
            try
            {
                // Mono lays out a type's fields when it first checks a cast to it.
                typeof(IDisposable).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Mono's WindowsBase leaves WeakEventManager unimplemented (it throws), so under Mono the client's
    /// language listeners, added and removed through LanguageChangedEventManager, are left out.
    /// </summary>
    internal static class MonoWeakEvents
    {
        /// <summary>
        /// The compiler runs the method once when the test assembly's module loads, before any
        /// test; the attribute is declared at the end of this code.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void LeaveOut()
        {
            // On the .NET Framework, WeakEventManager works and nothing is patched.
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }
            var harmony = new HarmonyLib.Harmony("CyleVel.Tests.MonoWeakEvents");
            // Both public methods get the same prefix.
            foreach (string name in new[] { "AddListener", "RemoveListener" })
                harmony.Patch(typeof(LanguageChangedEventManager).GetMethod(name), prefix: new HarmonyLib.HarmonyMethod(typeof(MonoWeakEvents), nameof(Skip)));
        }

        /// <summary>
        /// Returning false makes Harmony skip the original, so no listener is ever added or removed
        /// under Mono.
        /// </summary>
        private static bool Skip() => false;
    }

    /// <summary>
    /// The English texts of the client.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class TranslationTests : IDisposable
    {
        public TranslationTests()
        {
            // Registers the contracts, so the container can resolve the translation manager.
            ConfigurationCollection.StartClean();
        }

        public void Dispose()
        {
            IocContainer.Clear();
        }

        /// <summary>
        /// The three cases are a plain text, a text formatted with its arguments, and an unknown
        /// key that gives a marked key with success false.
        /// </summary>
        [Theory]
        [InlineData("Wizard_Btn_Next", new object[0], "Next", true)]
        [InlineData("Virtual_PathTooLong", new object[] { "a.txt", 260, 5 }, "The path of a.txt is longer than 260 characters by 5.", true)]
        [InlineData("No_Such_Key", new object[0], "!i81n!:No_Such_Key", false)]
        public void TranslateGivesTheEnglishTextWithItsArguments(string key, object[] args, string expected, bool expectedSuccess)
        {
            var translationManager = IocContainer.Get<ITranslationManager>();
            // Sets English explicitly, so the result does not depend on the machine's culture.
            translationManager.CurrentLanguage = new CultureInfo("en");

            bool success;
            var text = translationManager.Translate(key, out success, args);

            // Translate returns an object, compared here through its ToString.
            Assert.Equal(expected, text.ToString());
            Assert.Equal(expectedSuccess, success);
        }

        [Fact]
        public void StartLanguageIsInTheLanguageList()
        {
            // The thread's UI culture is saved, to be restored in the finally block.
            var uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // The manager is resolved after the culture change, so it starts from German.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // the preferences look the current language up in this list by its culture name
                var translationManager = IocContainer.Get<ITranslationManager>();
                // Compared by culture name, the way the preferences look the language up.
                Assert.Contains(translationManager.TranslationProvider.Languages, l => l.TextInfo.CultureName == translationManager.CurrentLanguage.TextInfo.CultureName);
            }
            finally
            {
                // Restoring the culture keeps later tests on this thread from running in German.
                System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }

    /// <summary>
    /// When the client checks for an update: every 15 minutes, remembered in the registry.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class TimeSpanUpdateStrategyTests
    {
        /// <summary>
        /// With a 15-minute span: no stored check is due, a check 60 minutes ago is due, and one 1
        /// minute ago is not.
        /// </summary>
        [Theory]
        [InlineData(false, 0, true)]
        [InlineData(true, 60, true)]
        [InlineData(true, 1, false)]
        public void ShouldUpdateOnceTheTimeSpanHasPassed(bool keyPresent, int minutesSinceLastCheck, bool expected)
        {
            // This class clears only the key and never uses the container, so it does not call
            // StartClean.
            Registry.CurrentUser.DeleteSubKeyTree(ConfigurationCollection.RegistryPath, false);
            if (keyPresent)
            {
                using (var key = Registry.CurrentUser.CreateSubKey(ConfigurationCollection.RegistryPath))
                {
                    // The time is written with DateTime.ToString, in the current culture's format.
                    key.SetValue("LastUpdateCheck", DateTime.Now.AddMinutes(-minutesSinceLastCheck).ToString());
                }
            }
            var strategy = new TimeSpanUpdateStrategy(TimeSpan.FromMinutes(15));

            // The strategy is asked with a null argument.
            Assert.Equal(expected, strategy.ShouldUpdate(null));
            // A check just made (or not yet due) is not repeated.
            Assert.False(strategy.ShouldUpdate(null));
        }
    }

    /// <summary>
    /// The start against the stand-in server: it logs the configured account in and keeps the
    /// account's remote settings (help link, sharing capabilities) for the tray menu and sharing.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class StartTests : IClassFixture<GroupwareFixture>, IDisposable
    {
        /// <summary>
        /// xUnit creates the fixture once and shares it across all tests of this class.
        /// </summary>
        private readonly GroupwareFixture server;

        private readonly string databaseName;

        public StartTests(GroupwareFixture server)
        {
            this.server = server;
            ConfigurationCollection.StartClean();
            // the login clears the account's login errors in the database
            MonoDefinedTypes.MakeEager();
            databaseName = IocContainer.Get<IConnectionString>().DatabaseName;
            Directory.CreateDirectory(Path.GetDirectoryName(databaseName));
            // Unlike in DatabaseTests, the result is not asserted here.
            IocContainer.Get<IDbCreator>().CreateDatabaseIfNotExists();
        }

        public void Dispose()
        {
            IocContainer.Clear();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(databaseName);
        }

        [Fact]
        public void StartKeepsTheRemoteSettingsOfTheLoggedInAccounts()
        {
            var account = new Account("account-start", null, "nav-start", int.MinValue, true,
                new CredentialAuthenticationHandler(server.Url, "ann", "secret"), @"C:\CyleVel\", false, server.Url, null, false);
            IocContainer.Get<IConfiguration>().AddAccounts(account);
            // Rebuilds the folder lists, so they include the new account before the start.
            CoreErrorHandlingTests.SeededDirectoryManager().ConsolidateFolders();

            // Wait returns false after 30 seconds without finishing, which fails with the message;
            // a failed start throws from Wait.
            Assert.True(StartStopFacade.StartAsync().Wait(TimeSpan.FromSeconds(30)), "no start in time");

            // The remote settings are kept per account id.
            var settings = Globals.RemoteCapabilities["account-start"];
            Assert.Equal("2.3.4", settings.ServerVersion);
            // The help link begins with the server's URL followed by "help/".
            Assert.StartsWith(server.Url + "help/", settings.HelpLink);
            Assert.True(settings.CanShareLinks);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a method that runs when the module loads; .NET Framework 4.8 does not hold the attribute, the compiler needs only its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
