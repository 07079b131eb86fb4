using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Logging.DotDriveLogging;

namespace ZenneNor.CyleVel.Core.Requests 
{
    /// <summary>
    /// Sends one folder-synchronization call for a root folder, built from the locally found
    /// directories and the previously known ones. It turns the server's answer into follow-up
    /// requests through the request factory. Servers reporting an API version above 1.0 also get
    /// the ignore patterns, extended for this root folder, as exclusions. The .drive folder is
    /// excluded when a list exists and removed from the returned actions. When the server does not
    /// report error DRV-0044 or DRV-0033 on the first action, the root folder may be remapped to a
    /// changed server path, and a null mapping yields no follow-ups.
    /// </summary>
    public class SyncFolders : IRequest 
    {
        private readonly IList<CyleVelDirectory> _knownDirectories;
        private readonly IList<CyleVelDirectory> _localDirectories;
        private readonly String _remoteFolderId;

        private IList<DirectoryPattern> _ignoredDirectories;
        private IList<FilePattern> _ignoredFiles;

        public SyncFolders(FolderMapping rootFolder, String remoteFolderId, IList<CyleVelDirectory> localDirectories, IList<CyleVelDirectory> knownDirectories, IList<DirectoryPattern> ignoredDirectories, IList<FilePattern> ignoredFiles) 
        {
            RootFolder = rootFolder;
            _remoteFolderId = remoteFolderId;
            _localDirectories = localDirectories;
            _knownDirectories = knownDirectories;
            _ignoredDirectories = ignoredDirectories;
            _ignoredFiles = ignoredFiles;

            //We have to set the assembly here because the Public.dll has no access to the UI's AssemblyInfo
            AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
        }

        public ZenneNor.CyleVel.Core.FileSystem.FolderMapping RootFolder { get; }
        public Boolean Optimized { get; set; } = false;

        public IList<IRequest> Execute() 
        {
            var configuration = IocContainer.Get<IConfiguration>();

            // Local directories are sent as the client versions and known directories as the
            // original versions, so the server can compare the two states.
            var clientDirectories = _localDirectories.ToDirectoryVersions(CyleVelDirectoryExtension.DirectoryVersionType.Client);
            var originalDirectories = _knownDirectories.ToDirectoryVersions(CyleVelDirectoryExtension.DirectoryVersionType.Original);


            // Version reads from the assembly set in the constructor, so that assignment has to
            // have happened before this point.
            var request = new DriveSyncFoldersRequest(RootFolder.RemoteFolderId, originalDirectories, clientDirectories, 7, IocContainer.Get<IPushToken>().PushToken) 
            {
                Diagnostics = configuration.ServerDiagnostic,
                Version = AssemblyInfo.AssemblyVersion
            };


            if (RemoteSettings.RemoteSettingsCache.GetSettings(RootFolder.Account).SupportedApiVersion > new Version("1.0")) 
            {
                _ignoredDirectories = _ignoredDirectories.ExtendIgnoredDirectoriesPatterns(RootFolder).ToList();
                _ignoredFiles = _ignoredFiles.ExtendIgnoredFilesPatterns(RootFolder).ToList();

                _ignoredDirectories.Log();
                _ignoredFiles.Log();

                // New lists are created so later additions to the request do not change the
                // pattern lists kept in this instance.
                request.FileExclusions = new List<FilePattern>(_ignoredFiles);
                request.DirectoryExclusions = new List<DirectoryPattern>(_ignoredDirectories);
            }

            // The null-conditional calls add the two .drive patterns only when DirectoryExclusions
            // already holds a list, which the branch above guarantees for API versions above 1.0.
            request.DirectoryExclusions?.Add(new DirectoryPattern { Path = @"/.drive", Type = PatternType.Exact });
            request.DirectoryExclusions?.Add(new DirectoryPattern { Path = @"/.drive*", Type = PatternType.Glob });

            var executor = IocContainer.Get<ZenneNor.CyleVel.Core.Authentication.IConnectionManager>().GetExecutor(RootFolder.Account, true);
            var requestResponse = request.GetResponse(executor);

            var actions = requestResponse.Result.Actions;

            // If the first action reports either error code, the current mapping is kept as it is.
            // Otherwise the path the server reports for the root is handed to
            // HandleChangedRootFolderPath, and its result decides where the actions apply.
            // Example: with no actions at all, the server path is always used.
            var rootLocationMapping = actions.Length > 0 && actions[0].Error != null &&
                                      (actions[0].Error.Code == @"DRV-0044" | actions[0].Error.Code == @"DRV-0033")
                ? RootFolder
                : RootFolderPathHandling.HandleChangedRootFolderPath(RootFolder, requestResponse.Result.PathToRoot);

            if (requestResponse.Result.DiagnosticsLog != null) 
            {
                Logger.Info(Environment.NewLine);
                Logger.Info(@"------------------------Server-Diagnostic------------------------");
                Logger.Info(requestResponse.Result.DiagnosticsLog);
                Logger.Info(@"---------------------End of Server-Diagnostic--------------------");
                Logger.Info(Environment.NewLine);
            }

            // Actions without a version are always kept. Example: paths /a/.drive/x and /a/.drive
            // are dropped, while /a/.drivefoo is kept because it neither contains /.drive/ nor
            // ends with /.drive.
            if (actions.Any(x => x.Version == null || x.Version.Path.Contains(@"/.drive/") || x.Version.Path.EndsWith(@"/.drive"))) 
            {
                DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name + @" --> '.drive' is in action from server and will be ignored.");
                actions = actions.Where(x => x.Version == null || !x.Version.Path.Contains(@"/.drive/") && !x.Version.Path.EndsWith(@"/.drive")).ToArray();
            }
                
            var requestFactory = IocContainer.Get<IRequestFactory>();
          
            var resultingRequests = new List<IRequest>();
            if (rootLocationMapping != null)
                resultingRequests.AddRange(requestFactory.CreateRequests(rootLocationMapping, actions));
            return resultingRequests;
        }

        /// <summary>
        /// Shows the remote folder id passed to the constructor, which can differ from
        /// RootFolder.RemoteFolderId used for the server call.
        /// </summary>
        public override String ToString() 
        {
            return $"Synchronizing folder {_remoteFolderId}";
        }
    }
}
