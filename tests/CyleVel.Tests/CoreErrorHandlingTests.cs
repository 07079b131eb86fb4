/*
 * Builds synchronization errors of three kinds (a server error code, an HTTP failure with or
 * without a response, and a local exception) around a root folder whose account is registered in
 * the `DirectoryManager` singleton, then checks which rule `DefaultErrorHandlingRuleDefinitionSet`
 * picks for each. `CreateRootFolder` first refills the IoC container with the translation manager
 * and then seeds the singleton through reflection, so a resolvable account exists before any error
 * is built. `FindRule` suppresses the error data's finalizer before matching. The HTTP cases get a
 * real `WebException` from a one-shot `HttpListener` on loopback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xunit;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Common;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The error manager's rules: a server error code, an HTTP status and a local exception type each find
    /// their rule, with its severity and whether the synchronization stops.
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class CoreErrorHandlingTests
    {
        /// <summary>
        /// The account id that the folder mapping refers to; the server-code test also expects it
        /// back in the error data.
        /// </summary>
        private const string AccountId = "core-error-handling-account";

        /// <summary>
        /// Guards the check-then-set on the static `DirectoryManager` instance and its lists, which
        /// other test classes reach through `SeededDirectoryManager` too.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// A root folder whose Account resolves: FolderMapping.Account looks the account up in
        /// DirectoryManager.Instance, which here knows one account instead of reading the configuration.
        /// </summary>
        internal static FolderMapping CreateRootFolder()
        {
            // The error data subscribes to the translation manager's language changes.
            CoreRestIocCollection.RegisterTranslation();

            var directoryManager = SeededDirectoryManager();
            lock (Locker)
            {
                // Each theory case calls this, so without the check the account would be added
                // once per case.
                if (!directoryManager.Accounts.Exists(a => a.Id == AccountId))
                {
                    directoryManager.Accounts.Add(new Account { Id = AccountId });
                }
            }

            // The last argument is the account id that `FolderMapping.Account` resolves against
            // the seeded list.
            return new FolderMapping("root-1", "remote-1", "Drive", "C:\\Sync", AccountId);
        }

        /// <summary>
        /// DirectoryManager.Instance with (empty) account and folder lists, made without the configuration
        /// its constructor reads.
        /// </summary>
        internal static DirectoryManager SeededDirectoryManager()
        {
            lock (Locker)
            {
                // Reads the private static `instance` field by name. If that field were renamed,
                // `GetField` returns null and the next line throws.
                var instanceField = typeof(DirectoryManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
                var directoryManager = (DirectoryManager)instanceField.GetValue(null);
                if (directoryManager == null)
                {
                    // `GetUninitializedObject` skips every constructor, so all fields start at
                    // their defaults; this is why the null checks below fill the lists.
                    directoryManager = (DirectoryManager)FormatterServices.GetUninitializedObject(typeof(DirectoryManager));
                    instanceField.SetValue(null, directoryManager);
                }

                if (directoryManager.Accounts == null)
                {
                    // Set through reflection because the instance never went through a constructor
                    // that could have filled it.
                    typeof(DirectoryManager).GetProperty("Accounts").SetValue(directoryManager, new List<Account>());
                }

                if (directoryManager.Folders == null)
                {
                    typeof(DirectoryManager).GetProperty("Folders").SetValue(directoryManager, new List<FolderMapping>());
                }

                return directoryManager;
            }
        }

        private static ErrorHandlingRule FindRule(AbstractSynchronizationError error)
        {
            // The error data's finalizer asks the container for the translation manager; other tests empty
            // the container, so it must not run later.
            GC.SuppressFinalize(error.ErrorData);
            // A fresh definition set per call, so no rule state carries over between cases.
            return new DefaultErrorHandlingRuleDefinitionSet().FindMatchingRule(error);
        }

        [Theory]
        [InlineData("DRV-0029", "DRV-0029", 200, StopOnError.DependsOnSource)]
        [InlineData("DRV-9999", "*", 9999, StopOnError.DependsOnSource)]
        public void ServerErrorCodeFindsItsRule(string code, string expectedMatch, int expectedSeverity, StopOnError expectedStop)
        {
            // `DRV-0029` has its own rule with severity 200. `DRV-9999` is expected to fall
            // through to the catch-all `*` rule with severity 9999.
            var error = new RemoteSynchronizationError(CreateRootFolder(), new OXError { Code = code, Error = "failed" }, "C:\\Sync\\", "a.txt");

            var rule = FindRule(error);

            Assert.Equal(expectedMatch, rule.MatchValue);
            Assert.Equal(expectedSeverity, rule.ErrorSeverity);
            Assert.Equal(expectedStop, rule.StopSynchronization);
            // The error data takes its account id from the folder mapping's account.
            Assert.Equal(AccountId, error.ErrorData.AccountId);
        }

        [Theory]
        [InlineData(503, "503", WarnOnError.Yes)]
        [InlineData(418, "*", WarnOnError.OnMaxRetryExeeded)]
        public void HttpStatusFindsItsRule(int status, string expectedMatch, WarnOnError expectedWarn)
        {
            // 503 is expected to hit its own rule and warn at once. 418 has no rule, so the `*`
            // rule applies and warns only after the retries run out.
            var webException = GetWebExceptionFromServer(status);

            var rule = FindRule(new HttpProtocolSynchronizationError(CreateRootFolder(), webException, "C:\\Sync\\", null));

            Assert.Equal(expectedMatch, rule.MatchValue);
            Assert.Equal(expectedWarn, rule.WarnUser);
            Assert.Equal(StopOnError.Yes, rule.StopSynchronization);
        }

        [Theory]
        [InlineData(WebExceptionStatus.ConnectFailure, "ConnectFailure", StopOnError.Yes)]
        public void ConnectionFailureWithoutResponseFindsItsRule(WebExceptionStatus status, string expectedMatch, StopOnError expectedStop)
        {
            // No server is involved: a `WebException` built with only a status has no `Response`,
            // which is the "without response" case.
            var error = new HttpProtocolSynchronizationWithoutResponseError(CreateRootFolder(), new WebException("no answer", status), "C:\\Sync\\", null);

            var rule = FindRule(error);

            Assert.Equal(expectedMatch, rule.MatchValue);
            Assert.Equal(expectedStop, rule.StopSynchronization);
        }

        public static IEnumerable<object[]> LocalExceptions()
        {
            // Matched by the exception's type name, and this rule lets the synchronization go on.
            yield return new object[] { new UnauthorizedAccessException("denied"), "UnauthorizedAccessException", StopOnError.No };
            // Matched by the code found in the message text rather than by the type.
            yield return new object[] { new InvalidOperationException("SES-0203 session expired"), "SES-0203", StopOnError.Yes };
            // No rule names `IOException` or a code in "disk", so the `*` rule is expected.
            yield return new object[] { new IOException("disk"), "*", StopOnError.DependsOnSource };
        }

        [Theory]
        [MemberData(nameof(LocalExceptions))]
        public void LocalExceptionTypeFindsItsRule(Exception exception, string expectedMatch, StopOnError expectedStop)
        {
            var error = new LocalExceptionSynchronizationError(CreateRootFolder(), exception, "C:\\Sync\\", "a.txt");

            var rule = FindRule(error);

            Assert.Equal(expectedMatch, rule.MatchValue);
            Assert.Equal(expectedStop, rule.StopSynchronization);
        }

        /// <summary>
        /// Answers one request on 127.0.0.1 with the given status and returns the WebException the client gets.
        /// </summary>
        private static WebException GetWebExceptionFromServer(int status)
        {
            // Port 0 lets the operating system pick a free port, read back from `LocalEndpoint`.
            // The listener is then stopped so `HttpListener` can bind that port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            var prefix = string.Format("http://127.0.0.1:{0}/", port);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // Runs on the thread pool because `GetContext` blocks until the client's request
                // arrives. It answers that one request with the given status and an empty body.
                var serverTask = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = status;
                    context.Response.Close();
                });

                // The `ajax/drive` path is arbitrary, since the server answers any request on the
                // prefix. The 10-second timeout keeps a silent server from hanging the test.
                var request = (HttpWebRequest)WebRequest.Create(prefix + "ajax/drive");
                request.Timeout = 10000;
                try
                {
                    // `HttpWebRequest` throws a `WebException` carrying the response for 4xx and
                    // 5xx statuses, which is the value this method returns.
                    using (request.GetResponse())
                    {
                    }
                }
                catch (WebException ex)
                {
                    // Waits until the server task has closed its response, so the listener is not
                    // stopped underneath it. The test fails if that takes over 10 seconds.
                    Assert.True(serverTask.Wait(10000));
                    return ex;
                }
                finally
                {
                    // Runs on every path, including right after the `return` in the catch block.
                    listener.Stop();
                }
            }

            // Reached only when `GetResponse` succeeds, as with a 2xx status.
            throw new InvalidOperationException("The server answered without an error status.");
        }
    }
}
