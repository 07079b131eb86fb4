using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Guard;
using ZenneNor.Public.Ajax.InfoStore;
using ZenneNor.Public.Ajax.Multiple;
using ZenneNorPublicAjax.Tests;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Encrypt and decrypt from the Explorer menu: what the menu reads before it offers them, and the
    /// requests GuardHelper and the decrypt password dialog send, against the stand-in server.
    /// </summary>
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
        public void EncryptFindsTheFolderIdInTheFolderMetadataFile()
        {
            Executor ann = server.NewExecutor();
            string vault = Directory.CreateDirectory(Path.Combine(server.Drive("ann"), "vault")).FullName;
            File.WriteAllText(Path.Combine(vault, "memo.txt"), "plain text");
            new DriveGetLinkRequest(7, Root, new DirectoryVersion("/vault", null)).GetResponse(ann);

            // The virtual file the sync lists in the folder: MetaDataFileHandler downloads it (checking the listed
            // checksum) and reads it with DriveMetaFactory into the folder metadata, where GuardHelper takes the
            // folder id (the handler notifies the WPF windows, so it does not run under Mono).
            var listed = new DriveSyncFilesRequest(Root, "/vault", new List<FileVersion>(), new List<FileVersion>(), null, null, 7).GetResponse(ann).Result.Actions.Single(a => a.NewVersion.Name == ".drive-meta");
            var content = new MemoryStream();
            new DriveDownloadRequest(content, Root, "/vault", listed.NewVersion, 0, listed.TotalLength.Value, 7).GetResponse(ann);
            DriveMeta meta = DriveMetaFactory.CreateFromJson(Encoding.UTF8.GetString(content.ToArray()));
            MultipleResponse encrypted = CopyAndDelete(ann, meta.Id, "memo.txt", "Encrypt", null);
            MultipleResponse decrypted = CopyAndDelete(ann, meta.Id, "memo.txt.pgp", "Decrypt", new GuardLoginRequest("secret", "en-US").GetResponse(ann).Auth);

            Assert.Equal(listed.NewVersion.Checksum, new Md5Checksum().ChecksumFromBytes(content.ToArray()));
            Assert.Equal(new[] { "preview", "permissions" }, meta.Files.Single().Jump);
            Assert.Contains(meta.ExtendedPermissions, p => p.Type == RecipientType.Anonymous);
            Assert.False(encrypted.ResponseData.Single().ContainsKey("error"));
            Assert.False(decrypted.ResponseData.Single().ContainsKey("error"));
            Assert.Equal("plain text", File.ReadAllText(Path.Combine(vault, "memo.txt")));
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
