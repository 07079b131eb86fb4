/*
 * Pins the JSON conventions that requests and responses follow, checked either through a
 * TestServer answer or through a request's serialized PutData. Untyped answers are checked for the
 * .NET types they become. Drive requests are checked for how they write enums and unset members,
 * and Drive actions for how they are read back. Mail filter rules are checked for which members
 * are left out, and an error answer for the exception it raises.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.MailFilter;
using ZenneNor.Public.Ajax.User;
using Action = ZenneNor.Public.Ajax.Drive.Action;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// The JSON reading and writing rules the request and response classes rely on.
    /// </summary>
    public class JsonRulesTests
    {
        [Fact]
        public void UntypedAnswer_IsReadAsIntTypedArraysAndDictionaries()
        {
            // The answer mixes a small int, a number past int range, a fraction, string and object
            // arrays, and an array of mixed types.
            using (var server = new TestServer(r => r.Path == "/ajax/user/me" ? Reply.Json(
                "{\"timestamp\":1700000000000,\"data\":{\"user_id\":5,\"display_name\":\"Ann\",\"aliases\":[\"a@x\",\"b@x\"]," +
                "\"groups\":[{\"id\":1},{\"id\":2}],\"quota\":5000000000,\"ratio\":0.5,\"mixed\":[1,\"a\"]}}") : null))
            {
                UserMeResponse response = new UserMeRequest().GetResponse(server.NewExecutor());

                var data = (Dictionary<string, object>)response.Data;
                // The timestamp is kept as its digit string, not converted to a number or a date.
                Assert.Equal("1700000000000", response.Timestamp);
                // Whole numbers that fit in int come back boxed as int. By contrast, 5000000000
                // exceeds int.MaxValue (2147483647) and comes back as long, and 0.5 comes back as
                // double.
                Assert.Equal(5, (int)data["user_id"]);
                // Arrays whose items share one type become typed arrays: strings give string[] and
                // objects give Dictionary<string, object>[]. Only the mixed [1,"a"] falls back to
                // object[].
                Assert.Equal(new[] { "a@x", "b@x" }, (string[])data["aliases"]);
                Assert.Equal(2, (int)((Dictionary<string, object>[])data["groups"])[1]["id"]);
                Assert.Equal(5000000000L, data["quota"]);
                Assert.Equal(0.5, data["ratio"]);
                Assert.IsType<object[]>(data["mixed"]);
            }
        }

        [Fact]
        public void SyncFolders_WritesEnumNamesWithoutDefaults_AndReadsActionsByJsonName()
        {
            // The second action carries an error object, a quarantine flag and a member named
            // "unknown"; parsing has to get past that member without failing.
            string answer = "{\"data\":{\"actions\":[{\"action\":\"sync\",\"version\":{\"path\":\"/a\",\"checksum\":\"c1\"}}," +
                "{\"action\":\"error\",\"error\":{\"code\":\"DRV-0044\",\"error\":\"gone\"},\"quarantine\":true,\"unknown\":1}]," +
                "\"pathToRoot\":\"/\"}}";
            using (var server = new TestServer(r => r.Path == "/ajax/drive" ? Reply.Json(answer) : null))
            {
                var request = new DriveSyncFoldersRequest("9", new List<DirectoryVersion>(), new List<DirectoryVersion> { new DirectoryVersion("/a", "c1") })
                {
                    // Only Type and Path are set, so the pattern's name stays at its default.
                    FileExclusions = new List<FilePattern> { new FilePattern { Type = PatternType.Glob, Path = "/" } }
                };

                DriveSyncFoldersResponse response = request.GetResponse(server.NewExecutor());

                JObject body = JObject.Parse(server.Requests.Single(r => r.Path == "/ajax/drive").BodyText);
                // The enum is written as its lowercase name "glob" rather than a number. The unset
                // name is omitted entirely rather than written as null.
                var pattern = (JObject)body["fileExclusions"][0];
                Assert.Equal("glob", (string)pattern["type"]);
                Assert.False(pattern.ContainsKey("name"));
                Assert.Equal("/a", (string)body["clientVersions"][0]["path"]);

                // The "sync" and "error" strings map onto the Action enum by their JSON names.
                Assert.Equal(Action.Sync, response.Result.Actions[0].Action);
                Assert.Equal("c1", response.Result.Actions[0].Version.Checksum);
                Assert.Equal(Action.Error, response.Result.Actions[1].Action);
                Assert.Equal("DRV-0044", response.Result.Actions[1].Error.Code);
                Assert.True(response.Result.Actions[1].Quarantine);
            }
        }

        [Fact]
        public void MailFilterRule_SkipsMembersAtTheirDefaultValue_AndIgnoredOnes()
        {
            var rule = new MailFilterRule { RuleName = null, Active = false, Changed = true, Test = new MailFilterTest() };

            JObject written = JObject.Parse(new MailFilterNewRequest(rule).PutData);

            // The written set is exactly active, rulename and test. Active is written although
            // false, and rulename although null. Changed is left out although true, and id is left
            // out while unset.
            Assert.Equal(new[] { "active", "rulename", "test" }, written.Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(JTokenType.Null, written["rulename"].Type);
            // The empty test object gets no header member under either casing.
            Assert.DoesNotContain(((JObject)written["test"]).Properties(), p => p.Name == "HEADER" || p.Name == "header");

            rule.Id = 3;
            // Once Id holds a non-default value, it is written.
            Assert.Equal(3, (int)JObject.Parse(new MailFilterNewRequest(rule).PutData)["id"]);
        }

        [Fact]
        public void ErrorAnswer_RaisesOXExceptionWithCodeAndFilledInMessage()
        {
            // The error text has positional placeholders %1$s and %2$s, and error_params supplies
            // their values in order.
            using (var server = new TestServer(r => r.Path == "/ajax/user/me"
                ? Reply.Json("{\"error\":\"Folder %1$s not found in %2$s\",\"error_params\":[\"7\",\"Drive\"],\"code\":\"FLD-0008\"}") : null))
            {
                var error = Assert.Throws<OXException>(() => new UserMeRequest().GetResponse(server.NewExecutor()));

                Assert.Equal("FLD-0008", error.Response.Code);
                Assert.Contains("FLD-0008", error.Message);
                // The message carries the code and the text with the parameters filled in by
                // position.
                Assert.Contains("Folder 7 not found in Drive", error.Message);
            }
        }
    }
}
