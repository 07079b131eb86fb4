/*
 * Tests the Executor's HTTP traffic against a TestServer on a free loopback port, whose handler
 * answers chosen paths and records every request it receives. Each test builds a request object
 * and runs it through server.NewExecutor(). It then checks both the parsed response and the
 * recorded requests: the form login before the call, query parameters, a multipart upload body,
 * status handling and URL normalization. Tests that change the static Settings restore them in a
 * finally block, because that state is shared by every test in the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Xunit;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.Image;
using ZenneNor.Public.Ajax.Mail;
using ZenneNor.Public.Ajax.User;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// The HTTP access of the Executor against a server on 127.0.0.1.
    /// </summary>
    public class HttpClientTests
    {
        [Fact]
        public void Request_LogsInByFormThenSendsItsParametersWithSessionTimezoneAndLanguage()
        {
            // The handler answers only /ajax/folders. Returning null for anything else lets
            // TestServer answer the login itself with session "S1". The folder id holds a space
            // and an ampersand, so the query check below shows it was encoded and decoded back
            // intact.
            using (var server = new TestServer(r => r.Path == "/ajax/folders" ? Reply.Json("{\"timestamp\":1,\"data\":{\"id\":\"a b&c\",\"title\":\"Docs\"}}") : null))
            {
                // Language is static, so setting it here should make both the login and the folder
                // call carry it.
                Settings.Language = "de_DE";
                try
                {
                    FolderGetResponse response = new FolderGetRequest("a b&c", "0", "1,300").GetResponse(server.NewExecutor());

                    Assert.Equal("Docs", response.Folder.Title);
                }
                finally
                {
                    // Reset in finally so that a failing assertion still leaves later tests with
                    // no language set.
                    Settings.Language = null;
                }

                // Index 0 is the login and index 1 the folder call, because the executor logs in
                // before sending its first request.
                Received[] requests = server.Requests.ToArray();
                Assert.Equal("POST", requests[0].Method);
                Assert.Equal("de_DE", requests[0].Query["language"]);
                // Credentials and the client name travel in the urlencoded POST body, which Form
                // parses, while the language rides on the query string.
                Assert.Equal("ann", requests[0].Form["name"]);
                Assert.Equal("secret", requests[0].Form["password"]);
                Assert.Equal("TestClient", requests[0].Form["client"]);
                var query = requests[1].Query;
                // Besides the constructor's id, tree and columns, the call carries the session
                // "S1" from the login answer and the "UTC" timezone and language added by the
                // executor.
                Assert.Equal(new[] { "get", "a b&c", "0", "1,300", "S1", "UTC", "de_DE" },
                    new[] { query["action"], query["id"], query["tree"], query["columns"], query["session"], query["timezone"], query["language"] });
            }
        }

        [Fact]
        public void MailImport_PostsEachFileAsMultipartPart()
        {
            // A real file is needed because MailImportRequest takes file paths. It is deleted in
            // finally even when the server or an assertion fails.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "Subject: hi\r\n\r\nbody");
            try
            {
                using (var server = new TestServer(r => r.Path == "/ajax/mail" ? Reply.Json("{\"data\":{\"folder_id\":\"default0/INBOX\",\"id\":\"7\"}}") : null))
                {
                    MailImportResponse response = new MailImportRequest(new List<string> { file }, "default0/INBOX").GetResponse(server.NewExecutor());

                    Assert.Equal("7", response.ImportedItem.Id);
                    Received received = server.Requests.Single(r => r.Path == "/ajax/mail");
                    // The boundary is read from the boundary= parameter of Content-Type, so the
                    // body checks do not depend on how the executor generates it.
                    string boundary = received.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
                    Assert.StartsWith("multipart/form-data", received.ContentType);
                    string body = received.BodyText;
                    // The body is a single part named "file". The filename value itself is not
                    // checked.
                    Assert.StartsWith("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=", body);
                    // The file bytes follow the blank line after the part headers unchanged, and
                    // the body closes with the boundary plus "--".
                    Assert.EndsWith("\r\n\r\nSubject: hi\r\n\r\nbody\r\n--" + boundary + "--\r\n", body);
                    Assert.Equal("32", received.Query["flags"]);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void HttpError_IsRaisedAsProtocolError()
        {
            using (var server = new TestServer(r => r.Path == "/ajax/user/me" ? new Reply { Status = 500, Body = "oops" } : null))
            {
                // A 500 status surfaces as the WebException of the underlying HTTP call rather
                // than as a parsed error answer. The response stays attached so its status can be
                // read.
                var error = Assert.Throws<WebException>(() => new UserMeRequest().GetResponse(server.NewExecutor()));

                Assert.Equal(WebExceptionStatus.ProtocolError, error.Status);
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task AsyncRequest_ReadsItsOwnAnswerAndStatus()
        {
            // One handler serves two paths: a JSON user answer, and a raw non-JSON body for the
            // image path.
            using (var server = new TestServer(r => r.Path == "/ajax/user/me" ? Reply.Json("{\"data\":{\"user_id\":5}}")
                : r.Path == "/ajax/image/user/picture" ? new Reply { Body = "PNG" } : null))
            {
                Executor executor = server.NewExecutor();

                UserMeResponse response = await new UserMeRequest().GetResponseAsync(executor, CancellationToken.None);
                // The image request is given a server-relative path with its own query string. The
                // last assertion confirms that id=5 reached the server.
                ImageGetResponse image = await new ImageGetRequest("/ajax/image/user/picture?id=5").GetResponseAsync(executor, CancellationToken.None);

                Assert.Equal(HttpStatusCode.OK, response.Status);
                Assert.Equal(5, (int)((Dictionary<string, object>)response.Data)["user_id"]);
                Assert.Equal(HttpStatusCode.OK, image.Status);
                // RawData holds the body bytes as received, without JSON parsing.
                Assert.Equal("PNG", Encoding.UTF8.GetString(image.RawData));
                Assert.Equal("5", server.Requests.Last().Query["id"]);
            }
        }

        /// <summary>
        /// Each case drops only the trailing slash and keeps scheme, port and path, both in the
        /// static Settings.Init and in a ConnectionSettings instance.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:8080/", "http://127.0.0.1:8080")]
        [InlineData("https://cloud.example/ox/", "https://cloud.example/ox")]
        public void ServerUrl_KeepsPortAndPath(string given, string expected)
        {
            // ServerURL is static state shared across tests, so it is saved here and put back in
            // finally.
            string before = Settings.ServerURL;
            try
            {
                Settings.Init(given, "ann", "secret", "TestClient", "1.0");

                Assert.Equal(expected, Settings.ServerURL);
                Assert.Equal(expected, new ConnectionSettings(given, "ann", "secret", "TestClient", "1.0").ServerURL);
            }
            finally
            {
                Settings.ServerURL = before;
            }
        }
    }
}
