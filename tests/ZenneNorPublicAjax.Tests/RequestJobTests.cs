/*
 * Runs the request classes end to end against a shared GroupwareFixture, which xUnit hands to
 * every test in the class through IClassFixture. The fixture supplies executors and a local path
 * for each user's Drive files. Most tests act as the default user through the executor built in
 * the constructor. The mail test opens a second user's executor to read what was sent. Drive tests
 * seed files straight into that path with Put, then compare the checksums, actions and permissions
 * the server reports. Because the fixture outlives each test, tests use their own folders or a
 * unique subject so their data does not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.Mail;
using ZenneNor.Public.Ajax.Mail_Account;
using ZenneNor.Public.Ajax.Syztem;
using ZenneNor.Public.Ajax.USM;
using Action = ZenneNor.Public.Ajax.Drive.Action;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// The request classes' jobs (mail, accounts, Drive, USM, system) against the stand-in server.
    /// </summary>
    public class RequestJobTests : IClassFixture<GroupwareFixture>
    {
        /// <summary>
        /// Id of the Drive root folder, passed to every Drive request here.
        /// </summary>
        private const string Root = "40";
        private readonly GroupwareFixture server;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh executor over the
        /// same fixture.
        /// </summary>
        private readonly Executor ann;

        public RequestJobTests(GroupwareFixture server)
        {
            this.server = server;
            ann = server.NewExecutor();
        }

        /// <summary>
        /// Returns the MD5 as lowercase hex, 32 characters for the 16 hash bytes. That is the form
        /// in which checksums are compared with the server's.
        /// </summary>
        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Writes the text directly into the user's Drive directory on disk, creating parent
        /// folders first. It returns the MD5 of the UTF-8 bytes so a test can match it against the
        /// server's checksum.
        /// </summary>
        private string Put(string relative, string text)
        {
            string file = Path.Combine(server.Drive("ann"), relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return Md5(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void Mail_SentMailReachesTheRecipientsInbox()
        {
            // To is an array of name-and-address pairs. The Guid in the subject picks this mail
            // out of an inbox the other tests also fill.
            var mail = new Mail { To = new[] { new[] { "Bob Ray", "bob@example.org" } }, Subject = "Agenda " + Guid.NewGuid() };
            new MailNewRequest(mail).GetResponse(ann);

            Executor bob = server.NewExecutor("bob", "pw");
            // From each row, values 0 and 1 are passed to MailGetRequest, and value 2 is compared
            // with the subject.
            object[][] rows = new MailGetAllRequest("600,601,607", "default0/INBOX").GetResponse(bob).MailData;
            object[] row = rows.Single(r => (string)r[2] == mail.Subject);
            Mail read = new MailGetRequest((string)row[0], (string)row[1]).GetResponse(bob).Mail;

            // From uses the same pair form, so index 1 is the address.
            Assert.Equal("ann@example.org", read.From[0][1]);
            Assert.Equal(mail.Subject, read.Subject);
        }

        [Fact]
        public void MailAccounts_PrimaryAccountRowInColumnOrder()
        {
            object[][] rows = new MailAccountGetAllRequest("1001,1002,1007,1026").GetResponse(ann).Data;

            // Single() also asserts that the user has exactly one account, and the row lists the
            // four requested columns in order.
            Assert.Equal(new object[] { 0, "ann", "ann@example.org", "default0/Trash" }, rows.Single());
        }

        [Fact]
        public void DriveSync_FoldersThenFilesAnswerWithActions()
        {
            // The file exists only on the server, while clientOnly is the checksum of a file that
            // only the client claims to have.
            string checksum = Put("sync/a.txt", "alpha");
            string clientOnly = Md5(Encoding.UTF8.GetBytes("client"));

            // With empty original and client lists, the server reports each of its folders as a
            // sync action.
            var folders = new DriveSyncFoldersRequest(Root, new List<DirectoryVersion>(), new List<DirectoryVersion>(), 7).GetResponse(ann).Result;
            // The client lists b.txt, which the server lacks, while the server has a.txt, so one
            // download and one upload are expected.
            var files = new DriveSyncFilesRequest(Root, "/sync", new List<FileVersion>(), new List<FileVersion> { new FileVersion("b.txt", clientOnly) }, null, null, 7).GetResponse(ann).Result;

            Assert.Contains(folders.Actions, a => a.Action == Action.Sync && a.Version.Path == "/sync");
            DriveAction<FileVersion> download = files.Actions.Single(a => a.Action == Action.Download && a.NewVersion.Name == "a.txt");
            // 5L is the byte length of "alpha" in UTF-8.
            Assert.Equal(new object[] { "a.txt", checksum, 5L, "/sync" }, new object[] { download.NewVersion.Name, download.NewVersion.Checksum, download.TotalLength, download.Path });
            Assert.Equal("b.txt", files.Actions.Single(a => a.Action == Action.Upload).NewVersion.Name);
        }

        [Fact]
        public void DriveSync_DeletedFolderGoesWithItsSubfolderAtOnce()
        {
            Put("nest/sub/deep.txt", "deep");
            // The folder versions from a first sync become the client's known state for the next
            // call.
            var synced = new DriveSyncFoldersRequest(Root, new List<DirectoryVersion>(), new List<DirectoryVersion>(), 7).GetResponse(ann).Result.Actions.Select(a => a.Version).ToList();

            // the client deleted /nest, and /nest/sub with it
            var actions = new DriveSyncFoldersRequest(Root, synced, synced.Where(v => !v.Path.StartsWith("/nest")).ToList(), 7).GetResponse(ann).Result.Actions;

            // Both the folder and its subfolder come back in one answer as acknowledge actions
            // with no new version, parent first.
            Assert.Equal(new[] { "/nest", "/nest/sub" }, actions.Where(a => a.Action == Action.Acknowledge && a.NewVersion == null).Select(a => a.Version.Path));
            Assert.False(Directory.Exists(Path.Combine(server.Drive("ann"), "nest")));
        }

        [Fact]
        public void DriveTransfer_ChunkedUploadAndRangeDownload()
        {
            byte[] content = Encoding.UTF8.GetBytes("0123456789");
            var version = new FileVersion("digits.txt", Md5(content));
            // The first chunk carries bytes 0 to 3 at offset 0 of a 10-byte total. The second
            // carries the remaining 6 bytes at offset 4, which completes the file.
            new DriveUploadRequest(new MemoryStream(content, 0, 4), Root, "/transfer", null, version, 0, content.Length).GetResponse(ann);
            var done = new DriveUploadRequest(new MemoryStream(content, 4, 6), Root, "/transfer", null, version, 4, content.Length).GetResponse(ann);
            var range = new MemoryStream();
            // The expected "3456" is bytes 3 through 6 of "0123456789".
            new DriveDownloadRequest(range, Root, "/transfer", version, 3, 4, 7).GetResponse(ann);

            // Only the completing chunk is checked, and it answers with a single acknowledge.
            Assert.Equal(Action.Acknowledge, done.Result.Actions.Single().Action);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(server.Drive("ann"), "transfer", "digits.txt")));
            Assert.Equal("3456", Encoding.UTF8.GetString(range.ToArray()));
        }

        [Fact]
        public void DriveMetadata_PermissionsOfFilesAndFoldersAreSet()
        {
            var file = new FileVersionWithPath("/meta", "report.txt", Put("meta/report.txt", "report"));
            // The second user's id is found among all users by login name at column index 1, with
            // the id at index 0. Convert is used because untyped numbers arrive boxed.
            int bob = Convert.ToInt32(new ZenneNor.Public.Ajax.User.UserGetAllRequest("1,615").GetResponse(ann).UserData.Single(r => (string)r[1] == "bob")[0]);
            int team = int.Parse(new ZenneNor.Public.Ajax.Groups.GroupSearchRequest("Team").GetResponse(ann).Groups.Single().Id);

            DriveMeta folder = new DriveGetDirectoryMetadataRequest(7, Root, new DirectoryVersion("/meta", null)).GetResponse(ann).Result;
            // Grants a file permission together with a message, and reads back the resulting file
            // metadata.
            FileMeta shared = new DriveUpdateFileMetadataRequest(Root, file, 7, new List<UpdatePermission> { new UpdatePermission { entity = bob, bits = 1, type = "user" } }, "have a look").GetResponse(ann).Data;
            // Grants a folder permission to a group, with no message.
            DriveMeta teamFolder = new DriveUpdateDirectoryMetadataRequest(Root, new DirectoryVersion("/meta", null), 7,
                new List<UpdatePermission> { new UpdatePermission { entity = team, bits = 257, group = true, type = "group" } }, null).GetResponse(ann).Data;

            Assert.Equal("report.txt", folder.Files.Single().Name);
            Assert.Contains(shared.ObjectPermissions, p => p.Entity == bob && p.Bits == 1);
            // Reading the file metadata again shows the permission was stored, not only echoed by
            // the update.
            Assert.Contains(new DriveGetFileMetadataRequest(7, Root, file).GetResponse(ann).Result.ObjectPermissions, p => p.Entity == bob);
            Assert.Contains(teamFolder.Permissions, p => p.Entity == team && p.Group && p.Bits == 257);
        }

        [Fact]
        public void DriveSharing_LinkLifecycleInvitationsAndShares()
        {
            var file = new FileVersionWithPath("/links", "plan.txt", Put("links/plan.txt", "plan"));

            // The first request for a link creates it, which IsNew reports.
            ShareLink link = new DriveGetLinkRequest(7, Root, file).GetResponse(ann).Result;
            // Setting a password keeps the same URL; the assertions compare both.
            ShareLink updated = new DriveUpdateLinkRequest(7, Root, file) { Password = "pw1" }.GetResponse(ann).Result;
            new DriveSendShareLinkRequest(7, Root, file, new[] { new[] { "Bob", "bob@example.org" } }, "see").GetResponse(ann);
            // Inviting one guest to the folder yields one token.
            string[] tokens = new DriveInviteRequest(7, Root, new List<DirectoryVersion> { new DirectoryVersion("/links", null) }, null,
                new List<ShareRecipient> { new ShareRecipient { Type = RecipientType.Guest, EmailAddress = "guest@example.net", Bits = 1 } }).GetResponse(ann).Tokens;
            var shares = new DriveSharesRequest(7, Root).GetResponse(ann).Result;
            new DriveDeleteLinkRequest(7, Root, file).GetResponse(ann);

            Assert.True(link.IsNew);
            Assert.Equal(new[] { link.Url, "pw1" }, new[] { updated.Url, updated.Password });
            Assert.Single(tokens);
            Assert.Contains(shares.Files, f => f.Name == "plan.txt");
            Assert.Contains(shares.Directories, d => d.Name == "links");
            // After the link is deleted, no anonymous extended permission remains on the file.
            Assert.DoesNotContain(new DriveGetFileMetadataRequest(7, Root, file).GetResponse(ann).Result.ExtendedObjectPermissions, p => p.Type == RecipientType.Anonymous);
        }

        [Fact]
        public void DriveSharing_LinkRowReadsAsTheInviteWindowReadsItAndStaysALink()
        {
            Put("linked/memo.txt", "memo");
            var folder = new DirectoryVersion("/linked", null);
            // Creating a folder link adds an anonymous row to the folder's extended permissions.
            ShareLink link = new DriveGetLinkRequest(7, Root, folder).GetResponse(ann).Result;
            ExtendedPermission[] rows = new DriveGetDirectoryMetadataRequest(7, Root, folder).GetResponse(ann).Result.ExtendedPermissions;

            // as the invite window lists the rows (it reads each one's contact), then sends them back on Share
            Assert.All(rows, p => Assert.NotNull(p.Contact));
            // Each row is sent back with only entity, bits and the group flag, as the comment
            // above describes.
            var sentBack = rows.Select(p => new UpdatePermission { entity = p.Entity, bits = p.Bits, group = p.Type == RecipientType.Group }).ToList();
            ExtendedPermission[] after = new DriveUpdateDirectoryMetadataRequest(Root, folder, 7, sentBack, null).GetResponse(ann).Data.ExtendedPermissions;

            // The link row is still anonymous after the round trip and keeps its URL, rather than
            // turning into a user permission.
            Assert.Equal(new[] { RecipientType.User, RecipientType.Anonymous }, after.Select(p => p.Type).ToArray());
            Assert.Equal(link.Url, after[1].ShareURL);
        }

        [Fact]
        public void Usm_ResolvesObjectUuidsOfAFolder()
        {
            string card = Path.GetTempFileName();
            // The vCard carries a UID, which later serves as the object UUID to resolve.
            File.WriteAllText(card, "BEGIN:VCARD\r\nFN:Uma\r\nUID:uid-uma\r\nEND:VCARD\r\n");
            new ZenneNor.Public.Ajax.Import.VCardImportRequest(new List<string> { card }, "30").GetResponse(ann);
            // The folder's uid is read from the raw response string under data.uid.
            string folderUuid = (string)JObject.Parse(new FolderGetRequest("30", "0", "1").GetResponse(ann).ResponseString)["data"]["uid"];

            var resolved = new UUIDResolveRequest(new ResolveID { User = "ann", Password = "secret", FolderUUID = folderUuid, ObjectUUIDS = new[] { "uid-uma", "uid-none" } }).GetResponse(ann).Data;

            Assert.Equal("30", resolved.FolderID);
            // Only the known UUID appears among the keys; the unknown one is dropped rather than
            // mapped.
            Assert.Equal(new[] { "uid-uma" }, resolved.ObjectIDS.Keys);
            File.Delete(card);
        }

        [Fact]
        public void System_PingAndServerTime()
        {
            Assert.True(new PingRequest().GetResponse(ann).Result);
            // Server time is converted from its JSON date form and must lie within 60 seconds of
            // the local UTC clock.
            DateTime time = Tools.JsonDateToDateTime(new TimeRequest().GetResponse(ann).Result.Value);
            Assert.InRange((time - DateTime.UtcNow).TotalSeconds, -60, 60);
        }
    }
}
