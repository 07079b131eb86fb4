using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Newtonsoft.Json;
using Xunit;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileTransfer.Metadata;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.Guard;
using ZenneNor.Public.Ajax.InfoStore;
using ZenneNor.Public.Ajax.Multiple;
using ZenneNorPublicAjax.Tests;
using AlphaFs = Alphaleonis.Win32.Filesystem;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Encrypt and decrypt from the Explorer menu: what the menu reads before it offers them, the folder id
    /// GuardHelper takes from the folder metadata a sync round stores, and the requests GuardHelper and the
    /// decrypt password dialog send, against the stand-in server.
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class GuardTests : IClassFixture<GroupwareFixture>
    {
        private const string Root = "40";
        private readonly GroupwareFixture server;

        public GuardTests(GroupwareFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void EncryptedCopyDecryptsBackWithTheRightPasswordOnly()
        {
            Executor ann = server.NewExecutor();
            File.WriteAllText(Path.Combine(server.Drive("ann"), "note.txt"), "plain text");
            var modules = new ConfigGetRequest("availableModules/").GetResponse(ann).Data as string[];

            MultipleResponse encrypted = CopyAndDelete(ann, Root, "note.txt", "Encrypt", null);
            string wrong = new GuardLoginRequest("wrong", "en-US").GetResponse(ann).Auth;
            MultipleResponse refused = CopyAndDelete(ann, Root, "note.txt.pgp", "Decrypt", wrong);
            string before = File.ReadAllText(Path.Combine(server.Drive("ann"), "note.txt.pgp"));
            MultipleResponse decrypted = CopyAndDelete(ann, Root, "note.txt.pgp", "Decrypt", new GuardLoginRequest("secret", "en-US").GetResponse(ann).Auth);

            Assert.Contains(modules, m => m.Contains("oxguard"));
            Assert.True(GuardAccess.HasKeyRing(ann));
            Assert.False(encrypted.ResponseData.Single().ContainsKey("error"));
            Assert.DoesNotContain("plain text", before);
            Assert.Equal("Bad Password", wrong);
            Assert.True(refused.ResponseData.Single().ContainsKey("error"));
            Assert.False(decrypted.ResponseData.Single().ContainsKey("error"));
            Assert.Equal(new[] { "note.txt" }, Directory.GetFiles(server.Drive("ann")).Select(Path.GetFileName).ToArray());
            Assert.Equal("plain text", File.ReadAllText(Path.Combine(server.Drive("ann"), "note.txt")));
        }

        [Fact]
        public void SyncedMetadataFileGivesEncryptTheFolderId()
        {
            // bob's root holds nothing yet but the .drive-meta the server lists in it, with the root's link
            Executor bob = server.NewExecutor("bob", "pw");
            new DriveGetLinkRequest(7, Root, new DirectoryVersion("/", null)).GetResponse(bob);
            var alphaFs = new Harmony("CyleVel.Tests.GuardTests");
            try
            {
                FolderMapping root = StartClient(alphaFs, bob);

                // the sync round of the mapping's root folder: the server's action, the client's request for it,
                // its download and the request that records the downloaded file
                var action = new DriveSyncFilesRequest(Root, "/", new List<FileVersion>(), new List<FileVersion>(), null, null, 7).GetResponse(bob).Result.Actions.Single();
                var download = Assert.IsType<DownloadFileRequest>(IocContainer.Get<IRequestFactory>().CreateRequests(root, action, "").Single());
                IList<IRequest> next = download.Execute();
                Assert.Empty(((RecordingErrorManager)IocContainer.Get<IErrorManager>()).Errors.Select(e => e.ErrorData.Message));
                next.Single().Execute();
                // the folder's checksum as the client's next round makes it (its local folder holds no file),
                // summing the virtual file the round recorded
                string clientChecksum;
                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    var directory = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(root.LocalFolderPath, "/");
                    IocContainer.Get<IChecksumCreator>().UpdateVirtual(root, directory, unitOfWork);
                    clientChecksum = directory.Checksum;
                }
                var folders = new DriveSyncFoldersRequest(Root, new List<DirectoryVersion>(), new List<DirectoryVersion>(), 7).GetResponse(bob).Result.Actions;
                // GuardHelper.EncryptDecryptAction's lookup: the file's folder, with its trailing separator, by name
                // in the folder metadata (under Mono the client's separator is "/", which its Windows path
                // handling cannot append there, so the folder comes as DirectoryManager names it)
                string directoryPath = DirectoryManager.Instance.RemotePathToLocalPath(root, "/");
                CyleVelDirectoryMetaData directoryMetadata;
                string[] jumpActions;
                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    directoryMetadata = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(directoryPath);
                    jumpActions = unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.FindByName(directoryPath).Select(j => j.Name).ToArray();
                }
                string folderId = directoryMetadata.DirectoryId;
                File.WriteAllText(Path.Combine(server.Drive("bob"), "memo.txt"), "plain text");
                MultipleResponse encrypted = CopyAndDelete(bob, folderId, "memo.txt", "Encrypt", null);
                MultipleResponse decrypted = CopyAndDelete(bob, folderId, "memo.txt.pgp", "Decrypt", new GuardLoginRequest("pw", "en-US").GetResponse(bob).Auth);

                Assert.Equal(folders.Single(a => a.Version.Path == "/").Version.Checksum, clientChecksum);
                Assert.Equal(Root, folderId);
                Assert.Equal(new[] { "permissions" }, jumpActions);
                Assert.Contains(JsonConvert.DeserializeObject<List<ExtendedPermission>>(directoryMetadata.ExtendedPermissionJson), p => p.Type == RecipientType.Anonymous);
                Assert.False(encrypted.ResponseData.Single().ContainsKey("error"));
                Assert.False(decrypted.ResponseData.Single().ContainsKey("error"));
                Assert.Equal("plain text", File.ReadAllText(Path.Combine(server.Drive("bob"), "memo.txt")));
            }
            finally
            {
                StopClient(alphaFs);
            }
        }

        [Fact]
        public void FileDeletedOnTheClientGetsItsFolderAFreshMetadataFile()
        {
            Executor carl = server.NewExecutor("carl", "old");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(server.Drive("carl")).FullName, "old.txt"), "old");
            var alphaFs = new Harmony("CyleVel.Tests.GuardTests");
            try
            {
                FolderMapping root = StartClient(alphaFs, carl);
                // the versions of the client's first round, and of its next after old.txt was deleted on the client
                var first = new DriveSyncFilesRequest(Root, "/", new List<FileVersion>(), new List<FileVersion>(), null, null, 7).GetResponse(carl).Result.Actions.Select(a => a.NewVersion).ToList();
                FileVersion meta = first.Single(v => v.Name == ".drive-meta");

                var actions = new DriveSyncFilesRequest(Root, "/", first, new List<FileVersion> { meta }, null, null, 7).GetResponse(carl).Result.Actions;
                var metaAction = actions.Single(a => a.NewVersion?.Name == ".drive-meta");
                var download = Assert.IsType<DownloadFileRequest>(IocContainer.Get<IRequestFactory>().CreateRequests(root, metaAction, "").Single());
                download.Execute().Single().Execute();

                Assert.Empty(((RecordingErrorManager)IocContainer.Get<IErrorManager>()).Errors.Select(e => e.ErrorData.Message));
                Assert.False(File.Exists(Path.Combine(server.Drive("carl"), "old.txt")));
                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                    Assert.Equal(metaAction.NewVersion.Checksum, unitOfWork.CyleVelFileRepository.FindVirtual(DirectoryManager.Instance.RemotePathToLocalPath(root, "/")).Single().Checksum);
            }
            finally
            {
                StopClient(alphaFs);
            }
        }

        /// <summary>
        /// The client's contracts, signed in with the executor, with an error manager that needs no WPF, and a
        /// mapping of the user's root.
        /// </summary>
        private FolderMapping StartClient(Harmony alphaFs, Executor executor)
        {
            GroupwareDriveTests.WithoutWin32Files(alphaFs);
            alphaFs.Patch(typeof(AlphaFs.Directory).GetMethod("Exists", new[] { typeof(string) }), prefix: new HarmonyMethod(typeof(SyncStartTests), nameof(SyncStartTests.Exists)));
            Patch(alphaFs, typeof(AlphaFs.FileInfo).GetConstructor(new[] { typeof(string) }), prefix: nameof(KeepPath));
            Patch(alphaFs, typeof(AlphaFs.DirectoryInfo).GetConstructor(new[] { typeof(string) }), prefix: nameof(KeepPath));
            Patch(alphaFs, typeof(AlphaFs.FileInfo).GetProperty("Length").GetGetMethod(), transpiler: nameof(SystemLength));
            Patch(alphaFs, typeof(MetaDataFileHandler).GetMethod("FileTransferCompleted"), transpiler: nameof(SystemFile));
            ConfigurationCollection.StartClean();
            MonoDefinedTypes.MakeEager();
            var contracts = new CyleVelDefaultIoCContracts().Contracts.Where(c => c.Contract != typeof(IConnectionManager) && c.Contract != typeof(IErrorManager)).ToList();
            contracts.Add(IoCContract.Create<IConnectionManager, GroupwareDriveTests.Connection>(true, executor));
            contracts.Add(IoCContract.Create<IErrorManager, RecordingErrorManager>(true));
            IocContainer.Clear();
            IocContainer.Register(contracts);
            Directory.CreateDirectory(Path.GetDirectoryName(IocContainer.Get<IConnectionString>().DatabaseName));
            IocContainer.Get<IDbCreator>().CreateDatabaseIfNotExists();
            // as App.OnStartup sets them
            Globals.IgnoreSyncFiles = new List<string>();
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                Globals.FileFilters = unitOfWork.CyleVelFileFilterRepository.GetAll().ToList();
            string main = Path.Combine(server.DataFolder, "client-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(main, ".driveDownloads"));
            var account = new Account { Id = "guard-tests", MainFolderPath = main };
            CoreErrorHandlingTests.SeededDirectoryManager().Accounts.Add(account);
            // the mapping's folder in the main folder, joined as the client joins them (the ignore list of
            // RequestFactory takes a folder's parent at its last "\")
            var root = new FolderMapping("guard", Root, "My files", main + @"\My files", account.Id);
            DirectoryManager.Instance.Folders.Add(root);
            return root;
        }

        private static void StopClient(Harmony alphaFs)
        {
            DirectoryManager.Instance.Folders.RemoveAll(f => f.Id == "guard");
            alphaFs.UnpatchAll(alphaFs.Id);
            IocContainer.Clear();
        }

        private static void Patch(Harmony harmony, MethodBase original, string prefix = null, string transpiler = null)
        {
            harmony.Patch(original, prefix: prefix == null ? null : new HarmonyMethod(typeof(GuardTests), prefix), transpiler: transpiler == null ? null : new HarmonyMethod(typeof(GuardTests), transpiler));
        }

        // AlphaFS's native methods do not load under Mono (their type initializer fails, also when Harmony
        // compiles a member that reads them). A FileInfo keeps its path, its Length body asks System.IO, and the
        // handler's calls of AlphaFS's File go to System.IO's.
        [HarmonyPriority(Priority.First)]
        internal static bool KeepPath(AlphaFs.FileSystemInfo __instance, string __0)
        {
            Traverse.Create(__instance).Field("FullPath").SetValue(__0);
            return false;
        }

        private static IEnumerable<CodeInstruction> SystemLength(IEnumerable<CodeInstruction> body) =>
            new[] { new CodeInstruction(OpCodes.Ldarg_0), CodeInstruction.Call(() => LengthOf(null)), new CodeInstruction(OpCodes.Ret) };

        private static long LengthOf(AlphaFs.FileInfo file) => new FileInfo(file.FullName).Length;

        private static IEnumerable<CodeInstruction> SystemFile(IEnumerable<CodeInstruction> body)
        {
            foreach (CodeInstruction instruction in body)
            {
                if (instruction.operand is MethodInfo method && method.DeclaringType == typeof(AlphaFs.File))
                    instruction.operand = typeof(File).GetMethod(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray());
                yield return instruction;
            }
        }

        /// <summary>The copy GuardHelper.EncryptDecryptAction asks for, and the original deleted when it succeeded.</summary>
        private static MultipleResponse CopyAndDelete(Executor executor, string folderId, string name, string action, string auth)
        {
            string id = (string)new InfoItemGetAllRequest("1,702,708", folderId).GetResponse(executor).Data.Single(row => (string)row[1] == name)[0];
            var copy = new MultipleRequest(true);
            copy.Add(new InfoItemCopyRequest(id, folderId, new InfoItem { FolderId = folderId }, name, action, auth, false.ToString(), DateTime.Now.Ticks.ToString()));
            MultipleResponse response = copy.GetResponse(executor);
            if (!response.ResponseData.Any(x => x.ContainsKey("error")))
            {
                var delete = new MultipleRequest(true);
                delete.Add(new InfoItemDeleteRequest(new InfoItem { Id = id, FolderId = folderId }, DateTime.Now.Ticks.ToString(), true));
                delete.GetResponse(executor);
            }
            return response;
        }
    }
}
