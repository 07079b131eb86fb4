/*
 * Runs the client's Drive code against a groupware server fixture, signed in as the user ann. Each
 * test gets a new class instance: the constructor patches AlphaFS through Harmony, and Dispose
 * removes those patches and clears the IoC container. The tests compare the client's folder
 * checksum with the server's and check how a moved root folder's path is transformed. They also
 * resume an upload the server holds in part, and run an upload too big for the quota, expecting
 * its error to match a specific rule. The tests that run requests register a Connection that hands
 * ann's executor to every account.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.FileTransfer.MimeType;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNorPublicAjax.Tests;
using Action = ZenneNor.Public.Ajax.Drive.Action;
using AlphaFs = Alphaleonis.Win32.Filesystem;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The client's Drive jobs against the stand-in server: a folder's checksum, the root's path, the
    /// resume of an upload and an upload refused for the quota. The Win32 file API (AlphaFS) does not
    /// run under Mono: while a test runs, it finds no local directories or files, and full paths and
    /// opened files come from System.IO.
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class GroupwareDriveTests : IClassFixture<GroupwareFixture>, System.IDisposable
    {
        /// <summary>
        /// Server id of ann's My files folder; every request and mapping here targets it.
        /// </summary>
        private const string MyFilesId = "40";

        private readonly GroupwareFixture server;

        /// <summary>
        /// Executor signed in as ann; made once per test instance from the fixture.
        /// </summary>
        private readonly Executor ann;

        /// <summary>
        /// The Harmony id scopes the patches, so Dispose can remove exactly these and no others.
        /// </summary>
        private readonly HarmonyLib.Harmony alphaFs = new HarmonyLib.Harmony("CyleVel.Tests.GroupwareDriveTests");

        public GroupwareDriveTests(GroupwareFixture server)
        {
            this.server = server;
            ann = server.NewExecutor();
            // Patch AlphaFS before any test body runs client code that reaches it.
            WithoutWin32Files(alphaFs);
        }

        /// <summary>
        /// Patches AlphaFS so that it finds no local directories or files and takes full paths and opened
        /// files from System.IO.
        /// </summary>
        internal static void WithoutWin32Files(HarmonyLib.Harmony harmony)
        {
            // The prefix on the constructor skips its body, so building a DirectoryInfo does no
            // Win32 work.
            Patch(harmony, typeof(AlphaFs.DirectoryInfo).GetConstructor(new[] { typeof(string) }), nameof(Skip));
            Patch(harmony, typeof(AlphaFs.DirectoryInfo).GetProperty("Exists").GetGetMethod(), nameof(Missing));
            Patch(harmony, typeof(AlphaFs.File).GetMethod("Exists", new[] { typeof(string) }), nameof(Missing));
            // Full paths and opened files are routed to System.IO so the client can still read and
            // write real files.
            Patch(harmony, typeof(AlphaFs.Path).GetMethod("GetFullPath", new[] { typeof(string) }), nameof(FullPath));
            Patch(harmony, typeof(AlphaFs.File).GetMethod("Open", new[] { typeof(string), typeof(FileMode), typeof(FileAccess), typeof(FileShare) }), nameof(Open));
        }

        public void Dispose()
        {
            // UnpatchAll with this id removes only the patches owned by this Harmony instance.
            alphaFs.UnpatchAll(alphaFs.Id);
            IocContainer.Clear();
        }

        [Fact]
        public void ClientChecksumOfAFolderEqualsTheServers()
        {
            // names whose UTF-16 and UTF-8 orders differ, and one in decomposed form
            string folder = Directory.CreateDirectory(Path.Combine(server.Drive("ann"), "sums")).FullName;
            // Each file holds its own name. Sorting U+FF21 and U+1F600 gives different orders in
            // UTF-16 (the surrogate 0xD83D is below 0xFF21) and in UTF-8 (0xEF is below 0xF0). The
            // e plus U+0301 name is the decomposed é.
            foreach (string name in new[] { "b.txt", "e\u0301.txt", "\uFF21.txt", "\U0001F600.txt" })
                File.WriteAllText(Path.Combine(folder, name), name);
            var md5 = new Md5Checksum();
            // the files as the client's database knows them (virtual files with their checksums): the folder's
            // own and the virtual .drive-meta the server lists in it
            var files = Directory.GetFiles(folder).Select(f => new FileDescription { Name = Path.GetFileName(f), FullName = @"C:\Sync\My files\sums\" + Path.GetFileName(f), Checksum = md5.ChecksumFromFile(f) }).ToList();
            // With both version lists empty, the server answers with an action for every file in
            // /sums. Only the .drive-meta action's version, meaning its name and checksum, is
            // kept.
            FileVersion meta = new DriveSyncFilesRequest(MyFilesId, "/sums", new List<FileVersion>(), new List<FileVersion>(), null, null, 7).GetResponse(ann).Result.Actions.Single(a => a.NewVersion.Name == ".drive-meta").NewVersion;
            files.Add(new FileDescription { Name = meta.Name, FullName = @"C:\Sync\My files\sums\" + meta.Name, Checksum = meta.Checksum });

            // The checksum is computed from the descriptions under the client-side path. The
            // comparison below therefore pits the client's computation against the server's.
            string client = md5.ChecksumFromDirectory(null, @"C:\Sync\My files\sums", files, null, null);

            // A folder sync with empty lists returns an action per server folder; the one for
            // /sums carries the server's checksum.
            var actions = new DriveSyncFoldersRequest(MyFilesId, new List<DirectoryVersion>(), new List<DirectoryVersion>(), 7).GetResponse(ann).Result.Actions;
            Assert.Equal(client, actions.Single(a => a.Version.Path == "/sums").Version.Checksum);
        }

        [Fact]
        public void RootPathDiffersFromTheMappingsWhenTheFolderIsElsewhere()
        {
            // ObjectID is the server id of the new Trips folder inside My files.
            string trips = new CreateFolderRequest(MyFilesId, new Folder { Title = "Trips", Module = "infostore" }).GetResponse(ann).ObjectID;
            var account = new Account { Id = "drive-tests", MainFolderPath = @"C:\Sync\" };
            CoreErrorHandlingTests.SeededDirectoryManager().Accounts.Add(account);
            // main maps My files under its own name, so its remote path and local mapping agree.
            var main = new FolderMapping("main", MyFilesId, "My files", @"C:\Sync\My files\", account.Id);
            // moved maps the Trips folder but names it Holidays locally, so the path the server
            // reports differs from the mapping.
            var moved = new FolderMapping("moved", trips, "My files/Holidays", @"C:\Sync\My files\Holidays\", account.Id);

            // as RootFolderPathHandling compares them, and where it would move the folder to
            Assert.Equal(TransformFolder.TransformLocalToRemote(main), PathToRoot(main));
            Assert.NotEqual(TransformFolder.TransformLocalToRemote(moved), PathToRoot(moved));
            // Transforming the server's path back gives the folder's real place, C:\Sync\My
            // files\Trips\, rather than Holidays.
            Assert.Equal(@"C:\Sync\My files\Trips\", TransformFolder.TransformRemoteToLocal(moved, PathToRoot(moved)));
        }

        [Fact]
        public void PartialUploadResumesAtTheOffsetTheServerHolds()
        {
            // Replace all contracts with just the set this upload path resolves.
            IocContainer.Clear();
            IocContainer.Register(new List<IoCContract>
            {
                IoCContract.Create<IConnectionManager, Connection>(true, ann),
                IoCContract.Create<ICrypt, DPCrypt>(),
                IoCContract.Create<IConfiguration, RegistryConfiguration>(),
                IoCContract.Create<IDeviceInformation, ComputerNameDeviceInformation>(),
                IoCContract.Create<IPushToken, GuidPushToken>(true),
                IoCContract.Create<IMimeTypeFactory, StaticFileExtensionMimeTypeFactory>(),
                IoCContract.Create<IIgnoreRequestDefinitionSet, DefaultIgnoreRequestDefinitions>(),
                IoCContract.Create<IRequestFactory, RequestFactory>(true),
                IoCContract.Create<IUploadManager, SimpleUploadManager>(true)
            });
            var root = new FolderMapping("upload", MyFilesId, "My files", Path.Combine(server.DataFolder, "client"), null);
            byte[] content = Encoding.UTF8.GetBytes("0123456789");
            // where the client looks for the file (its separators are the Windows ones)
            string local = CoreErrorHandlingTests.SeededDirectoryManager().RemotePathToLocalPath(root, "/") + "digits.txt";
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, content);
            // The version carries the MD5 of all 10 bytes, so the server knows the whole file it
            // is waiting for.
            var version = new FileVersion("digits.txt", new Md5Checksum().ChecksumFromBytes(content));
            // an upload that stopped after its first 4 bytes
            new DriveUploadRequest(new MemoryStream(content, 0, 4), MyFilesId, "/", null, version, 0, content.Length).GetResponse(ann);
            // The client reports the file as new, and the server answers with one Upload action
            // for it.
            var action = new DriveSyncFilesRequest(MyFilesId, "/", new List<FileVersion>(), new List<FileVersion> { version }, null, null, 7).GetResponse(ann).Result.Actions.Single(a => a.Action == Action.Upload);

            // The factory turns that action into a single UploadFileRequest, which Execute runs;
            // the follow-up requests it returns are checked below.
            var upload = (UploadFileRequest)IocContainer.Get<IRequestFactory>().CreateRequests(root, action, "").Single();
            var next = upload.Execute();

            // The upload resumed at the 4 bytes the server already held and sent the remaining 10
            // - 4 = 6 bytes. A completed upload is followed by an acknowledge request.
            Assert.Equal(4, upload.Offset);
            Assert.Equal(6, IocContainer.Get<IUploadManager>().LastUploadLength);
            Assert.IsType<AcknowledgeFileCreatedRequest>(next.Single());
            // The server's copy must equal all 10 bytes, showing the resumed part was joined
            // correctly.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(server.Drive("ann"), "digits.txt")));
        }

        [Fact]
        public void UploadOverTheQuotaReachesTheQuotaRule()
        {
            ConfigurationCollection.StartClean();
            MonoDefinedTypes.MakeEager();
            // the client's contracts, signed in to the server, with an error manager that needs no WPF
            var contracts = new CyleVelDefaultIoCContracts().Contracts.Where(c => c.Contract != typeof(IConnectionManager) && c.Contract != typeof(IErrorManager)).ToList();
            contracts.Add(IoCContract.Create<IConnectionManager, Connection>(true, ann));
            contracts.Add(IoCContract.Create<IErrorManager, RecordingErrorManager>(true));
            IocContainer.Clear();
            IocContainer.Register(contracts);
            // Create the folder of the database file named by the connection string before
            // creating the database.
            Directory.CreateDirectory(Path.GetDirectoryName(IocContainer.Get<IConnectionString>().DatabaseName));
            IocContainer.Get<IDbCreator>().CreateDatabaseIfNotExists();
            var account = new Account { Id = "quota-tests" };
            CoreErrorHandlingTests.SeededDirectoryManager().Accounts.Add(account);
            var root = new FolderMapping("quota", MyFilesId, "My files", Path.Combine(server.DataFolder, "client"), account.Id);
            // 1 MB left on the server, a file of 1.2 MB whose chunks each fit
            var quota = new DriveQuotaRequest(MyFilesId, 7).GetResponse(ann).Result.Restrictions.Single();
            // The filler is sized to Limit - Use - 1,000,000. With a limit of 10,000,000 and
            // 2,000,000 used, it takes 7,000,000, leaving 1,000,000, and the 1,200,000-byte file
            // then overshoots by 200,000.
            string filler = Path.Combine(server.Drive("ann"), "filler.bin");
            using (var stream = File.Create(filler))
                stream.SetLength(quota.Limit - quota.Use - 1000000);
            byte[] content = new byte[1200000];
            string local = CoreErrorHandlingTests.SeededDirectoryManager().RemotePathToLocalPath(root, "/") + "big.bin";
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, content);
            var version = new FileVersion("big.bin", new Md5Checksum().ChecksumFromBytes(content));
            try
            {
                var action = new DriveSyncFilesRequest(MyFilesId, "/", new List<FileVersion>(), new List<FileVersion> { version }, null, null, 7).GetResponse(ann).Result.Actions.Single(a => a.Action == Action.Upload);
                // The refused upload returns no follow-up requests, so nothing is acknowledged.
                Assert.Empty(IocContainer.Get<IRequestFactory>().CreateRequests(root, action, "").Single().Execute());
            }
            finally
            {
                // Delete the filler even when the upload fails, so later tests on the shared
                // fixture are not over quota.
                File.Delete(filler);
            }

            var errors = ((RecordingErrorManager)IocContainer.Get<IErrorManager>()).Errors;
            // Keep each error's data from being finalized after the test.
            errors.ToList().ForEach(e => System.GC.SuppressFinalize(e.ErrorData));
            // Exactly one error must be recorded, and it must be a RemoteSynchronizationError.
            var error = Assert.IsType<RemoteSynchronizationError>(errors.Single());
            // The rule set must match that error to the rule whose MatchValue is DRV-0016.
            Assert.Equal("DRV-0016", IocContainer.Get<IErrorHandlingRuleDefinitionSet>().FindMatchingRule(error).MatchValue);
        }

        private string PathToRoot(FolderMapping root)
        {
            // A folder sync with empty lists for the mapping's remote folder; only the server's
            // PathToRoot is used.
            return new DriveSyncFoldersRequest(root.RemoteFolderId, new List<DirectoryVersion>(), new List<DirectoryVersion>(), 7).GetResponse(ann).Result.PathToRoot;
        }

        private static void Patch(HarmonyLib.Harmony harmony, MethodBase original, string replacement)
        {
            // The replacement is found by name among this class's static methods and runs as a
            // prefix.
            harmony.Patch(original, prefix: new HarmonyLib.HarmonyMethod(typeof(GroupwareDriveTests), replacement));
        }

        // Harmony prefixes: returning false skips the AlphaFS member, whose result is then __result.
        internal static bool Skip() => false;

        /// <summary>
        /// Reports that nothing exists; it serves both DirectoryInfo.Exists and File.Exists.
        /// </summary>
        private static bool Missing(ref bool __result)
        {
            __result = false;
            return false;
        }

        internal static bool FullPath(string path, ref string __result)
        {
            __result = Path.GetFullPath(path);
            return false;
        }

        private static bool Open(string path, FileMode mode, FileAccess access, FileShare share, ref FileStream __result)
        {
            __result = File.Open(path, mode, access, share);
            return false;
        }

        /// <summary>
        /// The connections of the client: one executor signed in to the stand-in server.
        /// </summary>
        internal class Connection : IConnectionManager
        {
            /// <summary>
            /// One executor serves every account. A lookup therefore never fails, and removal never
            /// takes it away.
            /// </summary>
            private readonly Executor executor;

            public Connection(Executor executor)
            {
                this.executor = executor;
            }

            /// <summary>
            /// throwException has no effect, since an executor is always available.
            /// </summary>
            public Executor GetExecutor(Account account, bool throwException = true) => executor;

            public bool ExecutorExists(Account account) => true;

            public Executor CreateConnectionForAccount(Account account) => executor;

            public bool RemoveExecutor(Executor executor) => false;

            public Executor[] GetConnectedExecutors() => new[] { executor };

            public Executor[] GetAllExecutors() => new[] { executor };
        }
    }
}
