using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.Image;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.MailFilter;
using ZenneNor.Public.Ajax.Tasks;
using ZenneNor.Public.Ajax.User;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// Each job of HttpAPI against the stand-in groupware server.
    /// </summary>
    public class HttpApiJobTests : IClassFixture<GroupwareFixture>
    {
        private readonly GroupwareFixture server;

        public HttpApiJobTests(GroupwareFixture server)
        {
            this.server = server;
            server.UseSettings("ann", "secret");
        }

        [Fact]
        public void Tasks_CreateTaskReturnsAnIdThatUpdatesAddress()
        {
            string id = HttpAPI.CreateTask(new Task { FolderId = HttpAPI.GetDefaultFolderTasks() });

            Assert.False(string.IsNullOrEmpty(id));
            new TaskUpdateRequest(new Task { Id = id, FolderId = "31" }, "0").GetResponse();
            Assert.Throws<OXException>(() => new TaskUpdateRequest(new Task { Id = id + "9", FolderId = "31" }, "0").GetResponse());
        }

        [Fact]
        public void Contacts_CreateWithImage_ReadBack_Update_Delete()
        {
            string image = Path.GetTempFileName() + ".png";
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            string folder = HttpAPI.GetDefaultFolderContacts();

            string id = HttpAPI.CreateContact(new Contact { FolderId = folder, DisplayName = "Eve Stone", Email1 = "eve@example.org" }, image);
            Contact contact = HttpAPI.GetContact(id, folder);
            HttpAPI.UpdateContact(new Contact { Id = id, FolderId = folder, Email1 = "eve@example.com" });
            byte[] picture = new ImageGetRequest(contact.Image1URL).GetResponse().RawData;

            Assert.Equal("Eve Stone", contact.DisplayName);
            Assert.Equal("eve@example.com", HttpAPI.GetContact(id, folder).Email1);
            Assert.Equal(File.ReadAllBytes(image), picture);
            new ContactDeleteRequest(contact, "0").GetResponse();
            Assert.Throws<OXException>(() => HttpAPI.GetContact(id, folder));
            File.Delete(image);
        }

        [Fact]
        public void Users_ListAndGetByIdentifier()
        {
            List<User> users = HttpAPI.GetUsers();
            User bob = HttpAPI.GetUser(users.Single(u => u.DisplayName == "Bob Ray").Id);

            Assert.Equal(new[] { "ann@example.org", "bob@example.org", "carl@example.org" }, users.Select(u => u.Email1).OrderBy(e => e));
            Assert.Equal("bob@example.org", bob.Email1);
            Assert.Equal("Ray", bob.LastName);
        }

        [Fact]
        public void LoginLogout_SessionIsOpenedResumableAndEnded()
        {
            HttpAPI.Login();
            string session = Settings.SessionId;
            bool hasAutoLogin = new HasAutoLoginRequest().GetResponse().HasAutologin;
            object resumed = new AutoLoginRequest().GetResponse().Data;
            HttpAPI.Logout();

            Assert.False(string.IsNullOrEmpty(session));
            Assert.True(hasAutoLogin);
            Assert.NotNull(resumed);
            Assert.Null(Settings.SessionId);
            string answer = new WebClient().DownloadString(server.Url + "ajax/system?action=ping&session=" + session);
            Assert.Contains("SES-0203", answer);
        }

        [Fact]
        public void Config_DefaultFoldersAndValues()
        {
            Assert.Equal("default0/INBOX", HttpAPI.GetDefaultFolderInbox());
            Assert.Equal("default0/Trash", HttpAPI.GetDefaultFolderTrash());
            Assert.Equal("30", HttpAPI.GetDefaultFolderContacts());
            Assert.Equal("32", HttpAPI.GetDefaultFolderCalendar());
            Assert.Contains("infostore", HttpAPI.GetAvailableModules());
            Assert.Equal("2.3.4", HttpAPI.GetServerVersion());
            Assert.Equal(new[] { "ann@example.org" }, HttpAPI.GetEMailAddresses());
            Assert.Equal(HttpAPI.GetUsers().Single(u => u.DisplayName == "Ann Lee").Id, HttpAPI.GetUserID());
        }

        [Fact]
        public void MailFilter_RulesAreKeptOrderedAndMailIsImported()
        {
            HttpAPI.DeleteMailFilterScript();
            var move = new MailFilterRule
            {
                RuleName = "invoices", Active = true,
                Test = new MailFilterTest { Id = "header", Comparison = "contains", Headers = new[] { "subject" }, Values = new[] { "invoice" } },
                ActionCmds = new[] { new MailFilterActionCommand { Id = "move", Into = "default0/Spam" } }
            };
            int first = HttpAPI.CreateMailFilterRule(move);
            int second = HttpAPI.CreateMailFilterRule(new MailFilterRule { RuleName = "second", Active = true, Test = new MailFilterTest { Id = "true" } });
            HttpAPI.ReorderMailFilterRules(new[] { second, first });
            move.Id = first;
            move.RuleName = "bills";
            HttpAPI.UpdateMailFilterRule(move);
            string mail = Path.GetTempFileName();
            File.WriteAllText(mail, "From: Shop <shop@example.com>\r\nTo: ann@example.org\r\nSubject: Your invoice 42\r\n\r\nPlease pay.\r\n");
            var filed = HttpAPI.ImportMails(new List<string> { mail }, HttpAPI.GetDefaultFolderInbox());

            Assert.Contains(HttpAPI.GetMailFilterConfig().ActionCommands, a => a == "move");
            Assert.Equal(new[] { "second", "bills" }, HttpAPI.GetMailFilterRules().Select(r => r.RuleName));
            Assert.Single(filed);
            HttpAPI.DeleteMailFilterRule(second);
            Assert.Equal(new[] { first }, HttpAPI.GetMailFilterRules().Select(r => r.Id));
            File.Delete(mail);
        }

        [Fact]
        public void ChangePassword_NewPasswordLogsIn()
        {
            server.UseSettings("carl", "old");
            HttpAPI.ChangePassword("old", "new");

            server.UseSettings("carl", "new");
            HttpAPI.Login();
            Assert.False(string.IsNullOrEmpty(Settings.SessionId));
        }

        [Fact]
        public void Folders_CreateListPathClearDelete()
        {
            string id = new CreateFolderRequest("30", new Folder { Title = "Clients", Module = "contacts" }).GetResponse().ObjectID;
            string contact = HttpAPI.CreateContact(new Contact { FolderId = id, DisplayName = "Client One" });

            Folder contacts = HttpAPI.GetSubfolders("1", "contacts").Single();
            Assert.Equal("Clients", contacts.Subfolders.Single().Title);
            Assert.Equal("Private/Contacts/Clients", HttpAPI.GetFolderPath(id));
            Assert.Contains(HttpAPI.GetMailFolders().Single().Subfolders, f => f.Id == "default0/INBOX");
            Assert.True(HttpAPI.ClearFolder(id));
            Assert.Throws<OXException>(() => HttpAPI.GetContact(contact, id));
            new DeleteFolderRequest(id, "0").GetResponse();
            Assert.Empty(HttpAPI.GetSubfolders("30"));
        }

        [Fact]
        public void Groups_AllGroupsWithTheirMembers()
        {
            var groups = HttpAPI.GetGroups();
            string[] ids = HttpAPI.GetUsers().Where(u => u.DisplayName != "Carl Orr").Select(u => u.Id).ToArray();

            Assert.Equal(new[] { "All users", "Team" }, groups.Select(g => g.DisplayName).OrderBy(n => n));
            Assert.Equal(ids, groups.Single(g => g.Name == "Team").Members.Select(m => m.ToString()));
            Assert.Equal(3, groups.Single(g => g.Name == "All users").Members.Length);
        }

        [Fact]
        public void Import_MailsICalAndVCards()
        {
            string mail = Path.GetTempFileName(), ical = Path.GetTempFileName(), vcard = Path.GetTempFileName();
            File.WriteAllText(mail, "From: bob@example.org\r\nSubject: Hello\r\n\r\nHi Ann\r\n");
            File.WriteAllText(ical, "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:e1\r\nSUMMARY:Review\r\nDTSTART:20260101T100000Z\r\nEND:VEVENT\r\n" +
                "BEGIN:VEVENT\r\nSUMMARY:Lunch\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            File.WriteAllText(vcard, "BEGIN:VCARD\r\nFN:Ida Blue\r\nN:Blue;Ida\r\nEMAIL:ida@example.org\r\nEND:VCARD\r\n" +
                "BEGIN:VCARD\r\nFN:Jo Green\r\nEND:VCARD\r\nBEGIN:VCARD\r\nFN:Kim Red\r\nEND:VCARD\r\n");

            var mails = HttpAPI.ImportMails(new List<string> { mail }, "default0/INBOX", true);
            var events = HttpAPI.ImportICal(new List<string> { ical }, HttpAPI.GetDefaultFolderCalendar());
            int cards = HttpAPI.ImportVCard(new List<string> { vcard }, "30");

            Assert.Equal("default0/INBOX", mails.Single().FolderId);
            Assert.Equal(2, events.Length);
            Assert.All(events, e => Assert.Equal("32", e.FolderId));
            Assert.Equal(3, cards);
            foreach (string file in new[] { mail, ical, vcard })
                File.Delete(file);
        }
    }
}
