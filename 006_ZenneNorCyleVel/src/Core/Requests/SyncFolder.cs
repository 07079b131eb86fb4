using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.Util;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Logging.DotDriveLogging;
using OXCore = ZenneNor.Public;
using DriveApi = ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// The sync folder request
    /// </summary>
    public class SyncFolder : IRequest
    {
        /// <summary>
        /// The actions
        /// </summary>
        private readonly DriveApi.DriveAction<DriveApi.DirectoryVersion>[] _actions;
        /// <summary>
        /// The local directories
        /// </summary>
        private readonly IList<CyleVelDirectory> _localDirectories;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncFolder" /> class.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="actions">The actions.</param>
        public SyncFolder(FolderMapping rootFolder, DriveApi.DriveAction<DriveApi.DirectoryVersion>[] actions)
        {
            RootFolder = rootFolder;
            _actions = actions;
            OXCore.AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncFolder" /> class.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="remoteId">The remote identifier.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="localDirectories">The local directories.</param>
        public SyncFolder(FolderMapping rootFolder, string remoteId, string folderPath, IList<CyleVelDirectory> localDirectories)
        {
            RootFolder = rootFolder;
            RemoteId = remoteId;
            FolderPath = folderPath;
            _localDirectories = localDirectories;
            OXCore.AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Gets the requests.
        /// </summary>
        /// <returns>IList{IRequest}.</returns>
        public IList<IRequest> Execute()
        {
            var actions = _actions;
            var rootFolder = RootFolder;
            IRequestFactory factory;
            List<IRequest> requests;

            if (_actions == null)
            {
                var config = IocContainer.Get<IConfiguration>();

                var acknowledgedDirectories = new List<CyleVelDirectory>(
                    IocContainer.Get<ICyleVelDirectoryRepository>().FindAcknowledgedForRoot(RootFolder.LocalFolderPath));

                // Convert the local directories to remote level directory items.
                var clientDirectories = _localDirectories.ToDirectoryVersions(CyleVelDirectoryExtension.DirectoryVersionType.Client);

                // Convert and get all original directories that is known to the database by the local root folder parent.
                // Set its type to the original enum type.
                var originalDirectories = acknowledgedDirectories.ToDirectoryVersions(CyleVelDirectoryExtension.DirectoryVersionType.Original);

                // Transform the root folder to the remote counterpart
                var remotePath = TransformFolder.TransformLocalToRemoteForSyncFolder(FolderPath, RootFolder);

                var clientItem = clientDirectories.Find(v => v.Path == remotePath);
                var serverItem = originalDirectories.Find(v => v.Path == remotePath);

                var driveRequest = new DriveApi.DriveSyncFolderRequest(RemoteId, serverItem, clientItem, 7, IocContainer.Get<IPushToken>().PushToken)
                {
                    Diagnostics = config.ServerDiagnostic,
                    Version = OXCore.AssemblyInfo.AssemblyVersion
                };

                var fullPathPattern = new DriveApi.FilePattern { Path = "/.drive" };
                ((DriveApi.PatternBase)fullPathPattern).Type = DriveApi.PatternType.Exact;
                driveRequest.FileExclusions.Add(fullPathPattern);

                var startsWithPattern = new DriveApi.FilePattern { Path = "/.drive*" };
                ((DriveApi.PatternBase)startsWithPattern).Type = DriveApi.PatternType.Glob;
                driveRequest.FileExclusions.Add(startsWithPattern);

                var executor = IocContainer.Get<IConnectionManager>().GetExecutor(RootFolder.Account, true);
                var driveResponse = driveRequest.GetResponse(executor);
                actions = driveResponse.Result.Actions;
                rootFolder = actions.Length > 0 && actions[0].Error != null && (actions[0].Error.Code == "DRV-0044" || actions[0].Error.Code == "DRV-0033") ? RootFolder :
                    RootFolderPathHandling.HandleChangedRootFolderPath(RootFolder, driveResponse.Result.PathToRoot);

                if (driveResponse.Result.DiagnosticsLog != null)
                {
                    Logger.Info(Environment.NewLine);
                    Logger.Info("------------------------Server-Diagnostic------------------------");
                    Logger.Info(driveResponse.Result.DiagnosticsLog);
                    Logger.Info("---------------------End of Server-Diagnostic--------------------");
                    Logger.Info(Environment.NewLine);
                }
            }

            if (actions.Any(x => x.Version == null || x.Version.Path.Contains("/.drive/") || x.Version.Path.EndsWith("/.drive")))
            {
                DotDriveLogger.Info($"{MethodBase.GetCurrentMethod().Name} --> '.drive' is in action from server and will be ignored.");
                actions = actions.Where(x => x.Version == null || (!x.Version.Path.Contains("/.drive/") && !x.Version.Path.EndsWith("/.drive"))).ToArray();
            }

            factory = IocContainer.Get<IRequestFactory>();
            requests = new List<IRequest>();

            if (rootFolder != null)
            {
                requests.AddRange(factory.CreateRequests(rootFolder, actions, ""));
            }

            return requests;
        }

        /// <summary>
        /// Gets a value indicating whether this request is optimized.
        /// </summary>
        /// <value><c>true</c> if optimized; otherwise, <c>false</c>.</value>
        public bool Optimized { get; set; }

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <value>The root folder.</value>
        public FolderMapping RootFolder { get; }

        /// <summary>
        /// Gets the remote identifier.
        /// </summary>
        /// <value>The remote identifier.</value>
        public string RemoteId { get; }

        /// <summary>
        /// Gets the folder path.
        /// </summary>
        /// <value>The folder path.</value>
        public string FolderPath { get; }
    }
}
