using System.Collections.Generic;
using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Mail;
using ZenneNor.Public.Ajax.User;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// Rows of column list answers mapped onto objects by column id (OXCommonObject.FromCSV).
    /// </summary>
    public class ColumnMappingTests
    {
        [Fact]
        public void GetUsers_MapsEachRowByTheRequestedColumns()
        {
            using (var server = new TestServer(r => r.Path == "/ajax/user" && r.Action == "all"
                ? Reply.Json("{\"data\":[[5,\"Ann\",\"ann@example.org\"],[6,\"Bob\",null]]}") : null))
            {
                Settings.SessionId = null;
                Settings.Init(server.Url, "ann", "secret", "TestClient", "1.0", 10000, 10000);

                List<User> users = HttpAPI.GetUsers();

                Assert.Equal("1,500,555", server.Requests.ToArray()[1].Query["columns"]);
                Assert.Equal(new[] { "5", "6" }, users.ConvertAll(u => u.Id));
                Assert.Equal("Ann", users[0].DisplayName);
                Assert.Equal("ann@example.org", users[0].Email1);
                Assert.Null(users[1].Email1);
            }
        }

        [Theory]
        [InlineData("600,603,604,605,606,607")]
        [InlineData("600,999,603,604,605,606,607")]
        public void FromCSV_PutsEachValueIntoThePropertyOfItsColumnId(string columns)
        {
            var values = new List<object> { "7", new[] { new[] { "Ann", "a@x" } }, new[] { new[] { "Bob", "b@x" } },
                new[] { new[] { "Cy", "c@x" } }, new[] { new[] { "Di", "d@x" } }, "Hello" };
            if (columns.Contains("999"))
                values.Insert(1, 42);

            Mail mail = OXCommonObject<Mail>.FromCSV(columns, values.ToArray());

            Assert.Equal("7", mail.Id);
            Assert.Equal("a@x", mail.From[0][1]);
            Assert.Equal("b@x", mail.To[0][1]);
            Assert.Equal("c@x", mail.Cc[0][1]);
            Assert.Equal("d@x", mail.Bcc[0][1]);
            Assert.Equal("Hello", mail.Subject);
        }
    }
}
