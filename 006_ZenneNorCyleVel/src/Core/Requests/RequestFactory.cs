/*
 * Turns one server drive action into the request objects that carry it out locally. The request
 * type comes from the action kind and, for acknowledge, remove, edit and error, from whether the
 * old or new version is a directory or a file version. Before building sync, download, remove and
 * edit requests it adds the affected local paths to the shared Globals.IgnoreSyncFiles set and
 * sets Globals flags, which is global state that other code reads. Upload and download also check
 * the local file system to find how many bytes already exist. Every list it builds passes through
 * FilterIgnored, so the injected ignore definitions can drop requests before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Logging.DotDriveLogging;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    ///     Factory for creating <see cref="IRequest" /> types from <see cref="DriveAction{T}" /> sent back from the server
    /// </summary>
    /// <remarks>Use <see cref="IocContainer" /> to get an instance of an <see cref="IRequestFactory" /></remarks>
    internal class RequestFactory : IRequestFactory
    {
        /// <summary>
        /// Decides for each request whether it is dropped; FilterIgnored consults it for every list
        /// this factory returns.
        /// </summary>
        private readonly IIgnoreRequestDefinitionSet ignoreRequestDefinitionSet;

        public RequestFactory(IIgnoreRequestDefinitionSet ignoreRequestDefinitionSet)
        {
            this.ignoreRequestDefinitionSet = ignoreRequestDefinitionSet;
        }

        /// <summary>
        /// Copies the requests into a new list and removes each one the ignore set reports as
        /// ignored. The result can be empty but is never null, and the input sequence itself is not
        /// modified.
        /// </summary>
        private IEnumerable<IRequest> FilterIgnored(IEnumerable<IRequest> requests)
        {
            List<IRequest> filteredRequests = requests.ToList();

            _ = filteredRequests.RemoveAll(r => ignoreRequestDefinitionSet.Ignored(r));

            return filteredRequests;
        }

        /// <summary>
        ///     Create a list of <see cref="IRequest" /> for the specified action (and version) returned from the server
        /// </summary>
        /// <param name="rootFolder"> RootFolder handling these requests </param>
        /// <param name="action"> A Drive Action, to be handled </param>
        /// <param name="newFolderName"> New folder name if this is an update directory action </param>
        /// <typeparam name="T"> Version type of the specified drive action </typeparam>
        /// <returns> A list of request (required for handling the drive action) </returns>
        /// <exception cref="NotSupportedException"> Throws if no request defined for the specified <see cref="DriveAction{T}.Action" /> </exception>
        public IEnumerable<IRequest> CreateRequests<T>(FolderMapping rootFolder, DriveAction<T> action, string newFolderName)
        {
            // Each handled case returns from inside the switch, so control only reaches the throw
            // at the end for an action kind that has no case below.
            switch (action.Action)
            {
                case Public.Ajax.Drive.Action.Sync:
                    DirectoryVersion syncVersion = null;
                    // A sync without a version applies to the whole root rather than to one
                    // folder, and the only request that can be produced for it is a reset.
                    if (action.Version != null)
                    {
                        syncVersion = (DirectoryVersion)Convert.ChangeType(action.Version,
                            typeof(DirectoryVersion));
                    }

                    List<IRequest> syncRequest = new List<IRequest>();

                    if (syncVersion != null)
                    {
                        // A path with a .drive segment is only logged; processing continues
                        // exactly as for any other path.
                        if (syncVersion.Path.Contains("/.drive") || syncVersion.Path.Contains("/.drive/"))
                        {
                            DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name +
                                                               " --> SYNC '.drive': " +
                                                               newFolderName);
                        }

                        // An empty name makes the full-path entry equal to the folder path itself,
                        // so the folder (with and without its trailing backslash) and its parent
                        // go into the ignore set.
                        AddPathToIgnoreList(rootFolder, syncVersion.Path, "");

                        if (action.Reset != null)
                        {
                            // Reset is nullable: null and false both skip the reset, and only an
                            // explicit true adds it.
                            if (action.Reset == true)
                            {
                                // The reset is added before the folder sync, so it comes first in
                                // the returned list.
                                syncRequest.Add(
                                    new ResetChecksumRequest(rootFolder,
                                        syncVersion.Path)); //goes through all the files and resets their checksum to empty
                            }
                        }

                        // The server's checksum and the new folder name are handed to the sync
                        // request, whose Execute later asks the server for this folder's actions.
                        syncRequest.Add(new SyncFilesInFolderRequest(rootFolder, syncVersion.Path,
                            syncVersion.Checksum, newFolderName));
                    }
                    else
                    {
                        // With no version and no reset, the returned list is empty.
                        if (action.Reset != null)
                        {
                            if (action.Reset == true)
                            {
                                syncRequest.Add(
                                    new ResetChecksumRequest(rootFolder)); //goes through all the files and resets their checksum to empty
                            }
                        }
                    }

                    return FilterIgnored(syncRequest);
                case Public.Ajax.Drive.Action.Acknowledge:
                    if (action.Path != null)
                    {
                        if (action.Path.Contains("/.drive") || action.Path.Contains("/.drive/"))
                        {
                            DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name +
                                                               " --> ACKNOWLEDGE '.drive': " +
                                                               newFolderName);
                        }
                    }

                    // Acknowledge is split by which versions are present: only a new version means
                    // created, both mean updated, and only an old version means deleted. The
                    // directory or file variant is chosen from the runtime type of the version
                    // that is present.
                    if (action.Version == null && action.NewVersion != null)
                    {
                        if (action.NewVersion is DirectoryVersion)
                        {
                            DirectoryVersion acknowledgedDirectory =
                                (DirectoryVersion)Convert.ChangeType(action.NewVersion,
                                    typeof(DirectoryVersion));

                            List<IRequest> directoryRequest = new List<IRequest>();

                            directoryRequest.Add(new AcknowledgeDirectoryCreatedRequest(rootFolder,
                                new[] { new AcknowledgeDirectoryCreatedRequest.AcknowledgeDirectoryCreatedData
                                {
                                    RemoteDirectoryPath = acknowledgedDirectory.Path,
                                    AcknowledgedChecksum = acknowledgedDirectory.Checksum
                                } }));

                            return FilterIgnored(directoryRequest);
                        }

                        // Any new version that is not a DirectoryVersion is treated as a file: the
                        // directory is taken from action.Path and the file from the version's name
                        // and checksum.
                        FileVersion acknowledgedFile =
                            (FileVersion)Convert.ChangeType(action.NewVersion,
                                typeof(FileVersion));

                        List<IRequest> request = new List<IRequest>();

                        request.Add(new AcknowledgeFileCreatedRequest(rootFolder,
                            new[] { new AcknowledgeFileCreatedRequest.AcknowledgeFileCreatedData
                            {
                                RemoteDirectoryPath = action.Path,
                                RemoteFileName = acknowledgedFile.Name,
                                AcknowledgedChecksum = acknowledgedFile.Checksum
                            } }));

                        return FilterIgnored(request);
                    }

                    // The directory update passes the old and new directory paths. The file update
                    // keeps the directory from action.Path and passes the old and new file names
                    // with the new checksum.
                    if (action.Version != null && action.NewVersion != null)
                    {
                        if (action.NewVersion is DirectoryVersion)
                        {
                            DirectoryVersion originalDirectory =
                                (DirectoryVersion)Convert.ChangeType(action.Version,
                                    typeof(DirectoryVersion));
                            DirectoryVersion acknowledgedDirectory =
                                (DirectoryVersion)Convert.ChangeType(action.NewVersion,
                                    typeof(DirectoryVersion));

                            return FilterIgnored(new List<IRequest>
                                {
                                    new AcknowledgeDirectoryUpdatedRequest(rootFolder,
                                        originalDirectory.Path, acknowledgedDirectory.Path,
                                        acknowledgedDirectory.Checksum)
                                }
                            );
                        }

                        FileVersion originalFile = (FileVersion)Convert.ChangeType(action.Version,
                            typeof(FileVersion));
                        FileVersion acknowledgedFile =
                            (FileVersion)Convert.ChangeType(action.NewVersion,
                                typeof(FileVersion));

                        return FilterIgnored(new List<IRequest>
                            {
                                new AcknowledgeFileUpdatedRequest(rootFolder, action.Path,
                                    originalFile.Name, acknowledgedFile.Name, acknowledgedFile.Checksum)
                            }
                        );
                    }

                    // Only an old version means a deletion. A directory version is removed by its
                    // own path, while a file is removed by action.Path plus the version's name.
                    if (action.Version != null && action.NewVersion == null)
                    {
                        if (action.Version is DirectoryVersion)
                        {
                            DirectoryVersion removedDirectory =
                                (DirectoryVersion)Convert.ChangeType(action.Version,
                                    typeof(DirectoryVersion));
                            return FilterIgnored(new List<IRequest>
                                {
                                    new AcknowledgeDirectoryDeletedRequest(rootFolder, removedDirectory.Path)
                                }
                            );
                        }

                        FileVersion removedFile = (FileVersion)Convert.ChangeType(action.Version,
                            typeof(FileVersion));

                        List<IRequest> request = new List<IRequest>();

                        request.Add(new AcknowledgeFileDeletedRequest(rootFolder,
                            new[] { new AcknowledgeFileDeletedRequest.AcknowledgeFileDeltedData
                            {
                                RemoteDirectoryPath = action.Path,
                                RemoteFilename = removedFile.Name,
                            } }));

                        return FilterIgnored(request);
                    }

                    // With neither an old nor a new version, no acknowledgment is built and null
                    // (not an empty list) is returned, so callers must handle null.
                    return null;

                case Public.Ajax.Drive.Action.Upload:
                    // Upload always takes the file from NewVersion.
                    FileVersion uploadFile =
                        (FileVersion)Convert.ChangeType(action.NewVersion,
                            typeof(FileVersion));

                    if (uploadFile.Name != null)
                    {
                        if (uploadFile.Name.EndsWith(".drive"))
                        {
                            DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name +
                                                               " --> UPLOAD '.drive': " +
                                                               uploadFile.Name);
                        }
                    }

                    // A missing offset is passed on as -1 rather than 0.
                    long uploadOffset = action.Offset.HasValue ? action.Offset.Value : -1;


                    string path = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, action.Path);
                    // The file name is appended to the mapped local folder; for example, local
                    // folder C:\Sync\docs and name a.txt give C:\Sync\docs\a.txt.
                    string fullNameUpload = path + Path.DirectorySeparatorChar + uploadFile.Name;

                    // The local length stays 0 when the combined path resolves outside the folder
                    // (for example, a name containing ..\) or when no file exists there. Otherwise
                    // it is the file's current size on disk.
                    long uploadLocalFileLength = 0L;
                    if (IsWithinFolder(path, fullNameUpload) &&
                        Alphaleonis.Win32.Filesystem.File.Exists(fullNameUpload))
                    {
                        FileInfo fileInfoX = new FileInfo(fullNameUpload);
                        uploadLocalFileLength = fileInfoX.Length;
                    }

                    // NoChunks defaults to false when absent, and the last argument is true only
                    // when the action carries a previous version.
                    return FilterIgnored(new List<IRequest>
                    {
                        new UploadFileRequest(rootFolder, action.Path, uploadFile.Name, uploadFile.Checksum,
                            uploadOffset, uploadLocalFileLength, action.NoChunks ?? false, action.Version != null)
                    });
                case Public.Ajax.Drive.Action.Download:
                    FileVersion downloadFile =
                        (FileVersion)Convert.ChangeType(action.NewVersion,
                            typeof(FileVersion));

                    if (downloadFile.Name != null)
                    {
                        if (downloadFile.Name.EndsWith(".drive"))
                        {
                            DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name +
                                                               " --> DOWNLOAD '.drive': " +
                                                               downloadFile.Name);
                        }
                    }

                    // Without a total length from the server, the expected size is -1.
                    long downloadFileLength = action.TotalLength.HasValue ? action.TotalLength.Value : -1;

                    var downloadManager = IocContainer.Get<FileTransfer.IDownloadManager>();

                    // The partial download lives in the account's download folder, not the synced
                    // folder. Its name is the file name followed by the remote path's hash code in
                    // parentheses, so report.pdf becomes report.pdf(hash) and equal names in
                    // different remote folders are kept apart.
                    string downloadFolder = downloadManager.GetDownloadPath(rootFolder.Account);
                    string fullNameDownload = Path.Combine(downloadFolder,
                        $"{downloadFile.Name}({action.Path.GetHashCode()})");

                    // An existing partial file's size is passed on as the length already present.
                    // If that size exceeds the expected length, the file is deleted and 0 is
                    // passed. With a missing total length (-1), any existing file, even an empty
                    // one, counts as larger and is deleted.
                    long downloadLocalFileLength = 0L;
                    if (IsWithinFolder(downloadFolder, fullNameDownload) &&
                        Alphaleonis.Win32.Filesystem.File.Exists(fullNameDownload))
                    {
                        FileInfo fileInfoX = new FileInfo(fullNameDownload);
                        downloadLocalFileLength = fileInfoX.Length;

                        if (downloadLocalFileLength > downloadFileLength)
                        {
                            downloadLocalFileLength = 0;

                            Alphaleonis.Win32.Filesystem.File.Delete(fullNameDownload);
                        }
                    }

                    // The target folder, the target file path and the parent folder are added to
                    // the ignore set before the request is returned.
                    AddPathToIgnoreList(rootFolder, action.Path, downloadFile.Name);

                    return FilterIgnored(new List<IRequest>
                    {
                        new DownloadFileRequest(rootFolder, action.Path, downloadFile.Name,
                            downloadFile.Checksum, downloadFileLength, downloadLocalFileLength,
                            action.Created,
                            action.Modified)
                    });
                case Public.Ajax.Drive.Action.Remove:
                    if (action.Path != null)
                    {
                        if (action.Path.Contains("/.drive") || action.Path.Contains("/.drive/"))
                        {
                            DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name +
                                                               " --> REMOVE '.drive': " +
                                                               newFolderName);
                        }
                    }

                    // A directory version selects directory removal and marks the folder and its
                    // parent as ignored; any other version is cast to a FileVersion and removed by
                    // name.
                    if (action.Version is DirectoryVersion)
                    {
                        DirectoryVersion removedDirectoryVersion =
                            (DirectoryVersion)Convert.ChangeType(action.Version,
                                typeof(DirectoryVersion));

                        AddPathToIgnoreList(rootFolder, removedDirectoryVersion.Path);

                        return FilterIgnored(new List<IRequest>
                        {
                            new RemoveDirectoryRequest(rootFolder, removedDirectoryVersion.Path,
                                removedDirectoryVersion.Checksum)
                        });
                    }

                    FileVersion removedFileVersion = (FileVersion)Convert.ChangeType(action.Version,
                        typeof(FileVersion));

                    AddPathToIgnoreList(rootFolder, action.Path, removedFileVersion.Name);

                    List<IRequest> removeFileRequest = new List<IRequest>();

                    removeFileRequest.Add(new RemoveFileRequest(rootFolder,
                        new[] { new RemoveFileRequest.RemoveFileRequestData
                        {
                            RemotePath = action.Path,
                            AcknowledgedChecksum = removedFileVersion.Checksum,
                            FileName = removedFileVersion.Name
                        } }));

                    return FilterIgnored(removeFileRequest);

                case Public.Ajax.Drive.Action.Edit:

                    // Fingerprint reset is on unless the server explicitly sends Acknowledge as
                    // false: null gives true, true gives true, and false gives false.
                    bool editResetFingerprintFlag = !action.Acknowledge.HasValue || action.Acknowledge.Value;

                    if (action.Version is DirectoryVersion)
                    {
                        DirectoryVersion editedDirectoryCurrentVersion =
                            (DirectoryVersion)Convert.ChangeType(action.Version,
                                typeof(DirectoryVersion));
                        DirectoryVersion editedDirectoryNewVersion =
                            (DirectoryVersion)Convert.ChangeType(action.NewVersion,
                                typeof(DirectoryVersion));

                        // Both the old and the new paths are added, so both locations involved in
                        // the edit end up in the ignore set.
                        AddPathToIgnoreList(rootFolder, editedDirectoryCurrentVersion.Path);
                        AddPathToIgnoreList(rootFolder, editedDirectoryNewVersion.Path);

                        return FilterIgnored(new List<IRequest>
                        {
                            new EditDirectoryRequest(rootFolder, editedDirectoryCurrentVersion.Path,
                                editedDirectoryNewVersion.Path, editResetFingerprintFlag,
                                editedDirectoryNewVersion.Checksum)
                        });
                    }

                    FileVersion editedFileCurrentVersion =
                        (FileVersion)Convert.ChangeType(action.Version,
                            typeof(FileVersion)); // Name of the file as currently in system
                    FileVersion editedFileNewVersion =
                        (FileVersion)Convert.ChangeType(action.NewVersion,
                            typeof(FileVersion)); // New name that file should be renamed to
                    AddPathToIgnoreList(rootFolder, action.Path, editedFileCurrentVersion.Name);
                    AddPathToIgnoreList(rootFolder, action.Path, editedFileNewVersion.Name);

                    return FilterIgnored(new List<IRequest>
                    {
                        new EditFileRequest(rootFolder, action.Path, editedFileCurrentVersion.Name,
                            editedFileNewVersion.Name, editResetFingerprintFlag, editedFileNewVersion.Checksum)
                    });
                case Public.Ajax.Drive.Action.Error:
                    // Stop and Quarantine default to false when the server omits them.
                    bool stop = false;
                    if (action.Stop != null)
                    {
                        stop = action.Stop.Value;
                    }

                    // Path and name start empty and stay empty when NewVersion is neither a file
                    // nor a directory version. A file error takes the folder from action.Path and
                    // the name from the version; a directory error takes only the directory's own
                    // path.
                    string errorPath = string.Empty;
                    string errorName = string.Empty;
                    if (action.NewVersion is FileVersion)
                    {
                        FileVersion failedFileVersion = (FileVersion)Convert.ChangeType(action.NewVersion,
                              typeof(FileVersion));

                        errorPath = action.Path;
                        errorName = failedFileVersion.Name;

                    }
                    else if (action.NewVersion is DirectoryVersion)
                    {
                        DirectoryVersion failedDirectoryVersion = (DirectoryVersion)Convert.ChangeType(action.NewVersion,
                            typeof(DirectoryVersion));

                        errorPath = failedDirectoryVersion.Path;
                    }

                    return FilterIgnored(new List<IRequest>
                    { new ErrorRequest(rootFolder, errorPath, errorName, action.Error, action.Quarantine ?? false,
                        stop) });
            }

            // Reached for any action kind without a case above; the exception message is the
            // action's name.
            throw new NotSupportedException(action.Action.ToString());
        }

        #region Private

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator before a
        /// case-insensitive prefix check. So C:\Sync\docs matches C:\Sync\DOCS\x but not
        /// C:\Sync\docs2\x. An empty or null base means the current directory.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string fullPath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                                  .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds up to three entries to the shared IgnoreSyncFiles set, each only if it is missing:
        /// the folder without its trailing backslash, the folder plus the item name, and the parent
        /// folder. For example, root C:\Sync, remote /docs and name a.txt give C:\Sync\docs,
        /// C:\Sync\docs\a.txt and the parent from TransformFolder. Each call also sets
        /// IsInitialSync and PathAddedToIgnore to true.
        /// </summary>
        private void AddPathToIgnoreList(FolderMapping rootFolder, string actionPath, string versionName = null)
        {
            Globals.IsInitialSync = true;

            string path = TransformRemoteToLocal(rootFolder, actionPath);
            // A null or empty name leaves fullPath equal to the folder path with its trailing
            // backslash, which is a different string from folderPath.
            versionName = string.IsNullOrEmpty(versionName) ? "" : versionName;
            string fullPath = path + versionName;
            string parentPath = TransformFolder.GetParentFolderPath(path);
            string folderPath = path.TrimEnd('\\');

            if (!Globals.IgnoreSyncFiles.Contains(folderPath))
            {
                Globals.IgnoreSyncFiles?.Add(folderPath);
            }

            if (!Globals.IgnoreSyncFiles.Contains(fullPath))
            {
                Globals.IgnoreSyncFiles?.Add(fullPath);
            }

            if (!Globals.IgnoreSyncFiles.Contains(parentPath))
            {
                Globals.IgnoreSyncFiles?.Add(parentPath);
            }

            Globals.PathAddedToIgnore = true;
        }

        /// <summary>
        /// Builds a local folder path ending in a backslash, with forward slashes turned into
        /// backslashes; a remote root of / adds nothing. For example, C:\Sync\ or C:\Sync with
        /// /docs/a give C:\Sync\docs\a\, and with / they give C:\Sync\.
        /// </summary>
        private string TransformRemoteToLocal(FolderMapping folderMapping, string remotePath)
        {
            string localPath = folderMapping.LocalFolderPath;
            string modifiedRemotePath = remotePath.Replace("/", "\\");

            if (modifiedRemotePath == "\\")
            {
                modifiedRemotePath = "";
            }

            if (!localPath.EndsWith("\\"))
            {
                return $"{localPath}{modifiedRemotePath}\\";
            }

            return $"{localPath.TrimEnd('\\')}{modifiedRemotePath}\\";
        }
        #endregion
    }
}
