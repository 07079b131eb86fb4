/*
 * Synchronizes one remote folder. It makes sure a local directory record exists, marking simulated
 * folders as virtual instead of creating them on disk, then gathers the client's current files and
 * the previously acknowledged file versions and sends both in a DriveSyncFilesRequest. The
 * server's reply can relocate the root folder, and its actions are turned into follow-up requests
 * through IRequestFactory, which also builds this request for a sync action. Any exception is
 * logged and recorded as a synchronization error, and Execute then returns null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alphaleonis.Win32;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Core.SimulateDefinitions;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Logging;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    ///     Synchronizes all file in a remote folder
    /// </summary>
    public class SyncFilesInFolderRequest : IRequest
    {
        /// <summary>
        /// Client device string, read once from IDeviceInformation when the request is constructed
        /// and sent with the server call.
        /// </summary>
        private readonly string _deviceInformation;
        private readonly string _remoteChecksum;
        private readonly string _newFolderName;

        public string RemotePath { get; }
        public FolderMapping RootFolder { get; }

        #region Public

        public SyncFilesInFolderRequest(FolderMapping rootFolder, string remotePath, string remoteChecksum = null,
            string newFolderName = "")
        {
            RootFolder = rootFolder;
            _remoteChecksum = remoteChecksum;
            RemotePath = remotePath;
            _deviceInformation = IocContainer.Get<IDeviceInformation>().GetClientDeviceString();
            _newFolderName = newFolderName;
        }

        public IList<IRequest> Execute()
        {
            try
            {
                var config = IocContainer.Get<IConfiguration>();
                var manager = IocContainer.Get<IConnectionManager>();
                // Settings are per account; their SupportedApiVersion gates the exclusion
                // filtering and patterns below.
                var remoteSettings = RemoteSettingsCache.GetSettings(RootFolder.Account);

                List<FileVersion> clientFiles;
                List<FileVersion> fileVersionList;
                List<FilePattern> filePatterns;

                CyleVelDirectory directory;
                using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    var directoryUpdated = false;
                    // Looks up the stored record by the root's local path and the remote folder
                    // name; null means this folder has not been recorded yet.
                    directory = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(RootFolder.LocalFolderPath,
                        RemotePath);
                    var localPath = DirectoryManager.
                                    Instance.RemotePathToLocalPath(RootFolder, RemotePath);

                    var isSimulatedDirectory = false;
                    // A null result means the folder is not simulated. isSimulatedDirectory can
                    // only be true when result is non-null, which the RaiseError check below
                    // relies on.
                    var result = IocContainer.Get<ISimulateDefinitionSet>().IsDirectorySimulated(localPath);
                    if (result != null)
                    {
                        isSimulatedDirectory = result.IsSimulated;
                    }

                    // A stored folder that was virtual but is no longer simulated becomes a real
                    // folder and has to be saved.
                    if (directory != null && directory.Virtual && !isSimulatedDirectory)
                    {
                        directory.Virtual = false;
                        directoryUpdated = true;
                    }

                    // Simulated folders are never created on disk; any other missing folder is
                    // created.
                    if (!Directory.Exists(localPath) && !isSimulatedDirectory)
                    {
                        Directory.CreateDirectory(localPath);
                    }

                    if (directory == null)
                    {
                        directory = new CyleVelDirectory
                        {
                            DirectoryName = localPath,
                            RemoteDirectoryName = RemotePath,
                            Files = new List<CyleVelFile>()
                        };

                        // A new real folder gets its checksum from the checksum creator. A new
                        // simulated one instead gets the empty-directory checksum, is marked
                        // virtual and is created in the repository.
                        if (!isSimulatedDirectory)
                        {
                            IocContainer.Get<IChecksumCreator>()
                                .UpdateIfNecessary(RootFolder, directory, unitOfWork);
                        }
                        else
                        {
                            directory.Checksum = IocContainer.Get<IChecksumCreator>().ChecksumForEmptyDirectory();
                            directory.ChecksumCreatedOn = DateTime.UtcNow;
                            directory.Virtual = true;
                            unitOfWork.CyleVelDirectoryRepository.Create(directory);
                            directoryUpdated = true;

                            // Reports the simulation message as an error when the simulation
                            // definition asks for it.
                            if (result.RaiseError)
                            {
                                IocContainer.Get<IErrorManager>().AddError(new LocalExceptionSynchronizationError(RootFolder, new CyleVelSimulateException(result.Message), directory.DirectoryName, null), true, false);
                            }
                        }
                    }
                    else if (isSimulatedDirectory)
                    {
                        // An existing simulated folder has its virtual checksum refreshed and its
                        // record updated.
                        IocContainer.Get<IChecksumCreator>().UpdateVirtual(RootFolder, directory, unitOfWork);
                        unitOfWork.CyleVelDirectoryRepository.Update(directory);
                        directoryUpdated = true;
                    }

                    // Changes are committed only when one of the branches above set the flag.
                    if (directoryUpdated)
                    {
                        unitOfWork.SaveChanges();
                    }

                    IIgnoreDefinitionSet ignoreDefinitionSet = IocContainer.Get<IIgnoreDefinitionSet>();

                    // Also outputs the file patterns that are later sent as exclusions.
                    clientFiles = DirectoryManager.
                        Instance.GetFilesToSync(RootFolder, directory, out filePatterns).
                        ToFileVersions(CyleVelFileExtension.FileVersionType.Client);

                    List<CyleVelFile> files = new List<CyleVelFile>();

                    // exclude Files according to the ExclusionPatterns
                    if (remoteSettings.SupportedApiVersion > new Version("1.0.0.0"))
                    {
                        files = directory.Files.FindAll(
                            f => !string.IsNullOrEmpty(f.AcknowledgedChecksum) && ignoreDefinitionSet.IsFileIgnored(f.FullName) == IgnoreState.NotIgnored);
                    }
                    else
                    {
                        files = directory.Files.FindAll(
                            f => !string.IsNullOrEmpty(f.AcknowledgedChecksum));
                    }

                    fileVersionList = files.ToFileVersions(CyleVelFileExtension.FileVersionType.Original);
                }

                // Carries the remote folder id, folder name, originals, current client files,
                // device string and push token; server diagnostics follow the configuration.
                DriveSyncFilesRequest request = new DriveSyncFilesRequest(RootFolder.RemoteFolderId,
                    directory.RemoteDirectoryName, fileVersionList, clientFiles, _deviceInformation,
                    IocContainer.Get<IPushToken>().PushToken)
                {
                    Diagnostics = config.ServerDiagnostic
                };

                // The same version gate decides whether the exclusion patterns, extended with the
                // root folder's patterns and logged, are sent to the server.
                if (remoteSettings.SupportedApiVersion > new Version("1.0.0.0"))
                {
                    filePatterns = IgnoreDefinitionSetExtension.
                        ExtendIgnoredFilesPatterns(filePatterns, RootFolder).
                        ToList();
                    IgnoreDefinitionSetExtension.Log(filePatterns);
                    request.FileExclusions = filePatterns;
                }

                var executor = manager.GetExecutor(RootFolder.Account, true);
                var response = request.GetResponse(executor);

                // If the first action is an error with code DRV-0044, the current mapping is kept.
                // Otherwise, including when there are no actions, the root folder is resolved from
                // the server's PathToRoot.
                FolderMapping rootFolder = (response.Result.Actions.Length > 0 && response.Result.Actions[0].Error != null && response.Result.Actions[0].Error.Code == "DRV-0044")
                    ? RootFolder : RootFolderPathHandling.HandleChangedRootFolderPath(RootFolder, response.Result.PathToRoot);

                #region Diagnostic Logging

                if (response.Result.DiagnosticsLog != null)
                {
                    Logger.Info(Environment.NewLine);
                    Logger.Info("------------------------Server-Diagnostic------------------------");

                    Logger.Info(response.Result.DiagnosticsLog);

                    Logger.Info("---------------------End of Server-Diagnostic--------------------");
                    Logger.Info(Environment.NewLine);
                }

                #endregion

                IRequestFactory requestFactory = IocContainer.Get<IRequestFactory>();
                List<IRequest> addRequests = new List<IRequest>();

                // A null root folder means no follow-up requests are created, so an empty list is
                // returned.
                if (rootFolder != null)
                {
                    addRequests.AddRange(requestFactory.CreateRequests(rootFolder, response.Result.Actions, ""));
                }

                return addRequests;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);

                // The failing folder is mapped to its local path so that the temporary-file
                // handler and the recorded error both refer to it.
                string path = DirectoryManager.Instance.RemotePathToLocalPath(RootFolder, RemotePath);

                //Do not touch the temporaries in the next sync
                IocContainer.Get<ITemporaryFilesystemItemHandler>().AddDirectory(path);

                //Add error
                IocContainer.Get<IErrorManager>().AddError(new LocalExceptionSynchronizationError(RootFolder, e, path, null), true, false);
            }

            // Null is returned only after a caught exception; a successful run returns a list,
            // possibly empty.
            return null;
        }

        public bool Optimized { get; set; }

        #endregion Public

        #region Object

        public override string ToString()
        {
            return $"Synchronizing files in folder {RemotePath}";
        }

        #endregion Object
    }
}
