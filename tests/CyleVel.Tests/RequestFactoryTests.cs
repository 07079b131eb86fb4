/*
 * Tests how requests are built from server actions. Optimize merges runs of single upload or
 * download requests into multi-file requests. RequestFactory.CreateRequests turns an error action
 * into an ErrorRequest, or into nothing when the error repository already holds a matching error.
 * The constructor registers the translation contracts, RecordingErrorManager and the in-memory
 * StoredErrors in the static container, because the requests resolve these from it. Dispose clears
 * the container so the other tests in the collection start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Common;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Requests made from the server's actions: the optimization that bundles transfers, and the
    /// filter that drops an error the client already holds.
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class RequestFactoryTests : IDisposable
    {
        /// <summary>
        /// Every request built here gets this one instance, and the optimize test checks that each
        /// merged request still returns the same object as its RootFolder.
        /// </summary>
        private readonly FolderMapping rootFolder = new FolderMapping("root-1", "remote-1", "Drive", "C:\\Sync", null);

        public RequestFactoryTests()
        {
            // ErrorRequest takes the error manager, IgnoreRepeatingError the stored errors, and the stored
            // error data the translation manager from the container.
            IocContainer.Clear();
            // The contracts registered with true are singletons, so the StoredErrors object the
            // error test fetches and fills is the same one the factory reads later; the
            // translation provider has no flag and is left at the default.
            IocContainer.Register(new List<IoCContract>
            {
                IoCContract.Create<ITranslationProvider, KeyTranslationProvider>(),
                IoCContract.Create<ITranslationManager, TranslationManager>(true),
                IoCContract.Create<IErrorManager, RecordingErrorManager>(true),
                IoCContract.Create<ICyleVelSynchronizationErrorRepository, StoredErrors>(true)
            });
        }

        public void Dispose()
        {
            IocContainer.Clear();
        }

        [Theory]
        [InlineData("UUDD", "Up(u0,u1) Down(d2,d3)")]
        [InlineData("UDU", "U(u0) D(d1) U(u2)")]
        public void OptimizeBundlesEachRunOfUploadsOrDownloads(string kinds, string expected)
        {
            // Maps each character to one request by its index: 'U' gives an upload named "u" plus
            // the index, and any other character gives a download named "d" plus the index, so
            // "UUDD" gives u0, u1, d2, d3 in that order.
            var requests = kinds.Select((kind, i) => kind == 'U'
                ? (IRequest)new UploadFileRequest(rootFolder, "/", "u" + i, "checksum", 0, 10, null, false)
                : new DownloadFileRequest(rootFolder, "/", "d" + i, "checksum", 10, 0, null, null));

            // The expected strings show the rule: a run of two or more of one kind becomes one
            // multi-file request ("UUDD" gives two bundles), while a run of one stays a single
            // request ("UDU" gives three single requests).
            var optimized = requests.Optimize().ToList();

            Assert.Equal(expected, string.Join(" ", optimized.Select(Describe)));
            Assert.All(optimized, r => Assert.Same(rootFolder, r.RootFolder));
        }

        [Theory]
        [InlineData("DRV-0029", "DRV-0029: the file exists", 0)]
        [InlineData("DRV-0029", "IFO-0415: some other error", 1)]
        [InlineData("DRV-0001", "DRV-0001: the file exists", 1)]
        public void ErrorActionIsDroppedWhenTheSameErrorIsStored(string code, string storedMessage, int expectedRequests)
        {
            ((StoredErrors)IocContainer.Get<ICyleVelSynchronizationErrorRepository>()).Add(storedMessage);
            // Of the three cases, only the first drops the action: the stored message starts with
            // the same code. A stored message with another code, or an action with another code,
            // still gives exactly one ErrorRequest.
            var factory = new RequestFactory(new DefaultIgnoreRequestDefinitions());
            var action = new DriveAction<FileVersion>
            {
                Action = ZenneNor.Public.Ajax.Drive.Action.Error,
                Path = "/docs",
                NewVersion = new FileVersion("a.txt", "checksum"),
                Error = new OXError { Code = code, Error = "error" }
            };

            var requests = factory.CreateRequests(rootFolder, action, "").ToList();

            Assert.Equal(expectedRequests, requests.Count);
            // Assert.All passes on an empty list, so in the dropped case only the count above is
            // checked.
            Assert.All(requests, r => Assert.IsType<ErrorRequest>(r));
        }

        private static string Describe(IRequest request)
        {
            // Turns a request into the notation the theory expects, e.g. an upload bundle holding
            // u0 and u1 becomes "Up(u0,u1)" and a lone download d1 becomes "D(d1)"; any other type
            // appears as its bare type name.
            switch (request)
            {
                case UploadMultipleFilesRequest uploads:
                    return "Up(" + string.Join(",", uploads.UploadRequests.Select(u => u.RemoteFilename)) + ")";
                case DownloadMultipleFilesRequest downloads:
                    return "Down(" + string.Join(",", downloads.DownloadRequests.Select(d => d.RemoteFilename)) + ")";
                case UploadFileRequest upload:
                    return "U(" + upload.RemoteFilename + ")";
                case DownloadFileRequest download:
                    return "D(" + download.RemoteFilename + ")";
                default:
                    return request.GetType().Name;
            }
        }

        /// <summary>
        /// The stored synchronization errors, in memory.
        /// </summary>
        internal class StoredErrors : ICyleVelSynchronizationErrorRepository
        {
            /// <summary>
            /// A plain list without locking, filled by Add and Create and emptied by Delete.
            /// </summary>
            private readonly List<CyleVelSynchronizationErrorData> errors = new List<CyleVelSynchronizationErrorData>();

            public void Add(string message)
            {
                errors.Add(new CyleVelSynchronizationErrorData { Message = message });
            }

            /// <summary>
            /// Returns a copy, so a caller that enumerates it is not affected by later Add or
            /// Delete calls.
            /// </summary>
            public IEnumerable<CyleVelSynchronizationErrorData> GetAll() => errors.ToList();

            public void Create(CyleVelSynchronizationErrorData errorData) => errors.Add(errorData);

            public void Delete(CyleVelSynchronizationErrorData errorData) => errors.Remove(errorData);

            /// <summary>
            /// Update, the Find methods and the login and HTTP queries do nothing or return empty,
            /// null or false; only Add, GetAll, Create and Delete use the list.
            /// </summary>
            public void Update(CyleVelSynchronizationErrorData errorData)
            {
            }

            public CyleVelSynchronizationErrorData FindByFullName(string fullName) => null;

            public IEnumerable<CyleVelSynchronizationErrorData> FindByDirectory(string directory) => Enumerable.Empty<CyleVelSynchronizationErrorData>();

            public IEnumerable<CyleVelSynchronizationErrorData> FindByAccount(string accountId) => Enumerable.Empty<CyleVelSynchronizationErrorData>();

            public IEnumerable<CyleVelSynchronizationErrorData> GetAllLoginErrorsForAccount(string accountId) => Enumerable.Empty<CyleVelSynchronizationErrorData>();

            public bool LoginErrorsForAccount(string accountId) => false;

            public void DeleteAllLoginErrorsForAccount(string accountId)
            {
            }

            public bool IsRootOrParentOfError(string path) => false;

            public IEnumerable<CyleVelSynchronizationErrorData> GetAllHttpProtocolErrorsForAccount(string accountId) => Enumerable.Empty<CyleVelSynchronizationErrorData>();
        }
    }
}
