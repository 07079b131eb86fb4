/*
 * Opens the web view of a single selected file or folder. Execute starts a background thread
 * running ShowFile and returns "True" at once. ShowFile looks for a file record, and failing that
 * a directory record. It requests that item's metadata from the server through an executor for its
 * root folder's account, then joins a login token and the returned link fragment into a URL and
 * launches it. Any exception in that path is logged and shown in a message box. The command is
 * visible and enabled only for exactly one selected item.
 */
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using System;
using System.Diagnostics;
using System.Threading;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    using ZenneNor.Public.Ajax.Drive;
    using System.Windows;

    [System.Obsolete("This command is obsolete with the introduction of the backend's jumpactions defined in the meta data")]
    internal class ViewItemInAppSuiteContextMenuCommand : AbstractIPCCommand
    {
        private readonly ILoginManager loginManager;
        private readonly ITranslationManager translationManager;
        /// <summary>
        /// Read once at construction and passed as the argument of the translated caption.
        /// </summary>
        private string remoteApplicationName;

        public ViewItemInAppSuiteContextMenuCommand()
        {
            this.loginManager = IocContainer.Get<ILoginManager>();
            this.translationManager = IocContainer.Get<ITranslationManager>();
            this.remoteApplicationName = IocContainer.Get<Configuration.IConfiguration>().RemoteApplicationName;
        }

        /// <summary>
        /// Throws when the file has no root folder mapping. ShowFile catches this and shows the
        /// message to the user.
        /// </summary>
        private string GetLinkFragmentForFile(CyleVelFile file)
        {
            var remoteFileName = file.Directory.RemoteDirectoryName;

            var folderMapping = DirectoryManager.Instance.GetRootFolderForItem(file);
            if (folderMapping == null)
            {
                throw new NullReferenceException(string.Format("Unable to determine root folder for file {0}", file.FullName));
            }

            var fileVersion = CyleVelFileExtension.ToFileVersion(file, CyleVelFileExtension.FileVersionType.Client);
            // The remote file is identified by its root folder's remote id, its directory's remote
            // name, and the client version's name and checksum.
            DriveGetFileMetadataRequest request = new DriveGetFileMetadataRequest(5, folderMapping.RemoteFolderId, new FileVersionWithPath(remoteFileName, fileVersion.Name, fileVersion.Checksum));
            var executor = IocContainer.Get<Authentication.IConnectionManager>().GetExecutor(folderMapping.Account, true);
            var response = request.GetResponse(executor);
            var metaData = response.Result;
            // A missing metadata result returns null, and ShowFile then opens nothing.
            if (metaData != null)
            {
                return metaData.DirectLinkFragments;
            }

            return null;
        }

        private string GetLinkFragmentForDirectory(CyleVelDirectory directory)
        {
            var folderMapping = DirectoryManager.Instance.GetRootFolderForItem(directory);
            if (folderMapping == null)
            {
                // Thrown as a plain Exception, which the catch in ShowFile handles the same way.
                throw new Exception(string.Format("Unable to determine the root folder for directory {0}", directory.DirectoryName));
            }

            DriveGetDirectoryMetadataRequest request = new DriveGetDirectoryMetadataRequest(5, folderMapping.RemoteFolderId, directory.ToDirectoryVersion(CyleVelDirectoryExtension.DirectoryVersionType.Client));
            var executor = IocContainer.Get<Authentication.IConnectionManager>().GetExecutor(folderMapping.Account, true);
            var response = request.GetResponse(executor);
            var metaData = response.Result;
            if (metaData != null)
            {
                return metaData.DirectLinkFragments;
            }

            return null;
        }

        private void ShowFile(object parameters)
        {
            try
            {
                // Only the first selected path is used.
                var fileSystemPath = ((string[])parameters)[0];
                string linkFragment = null;

                using (var context = IocContainer.Get<DAL.IUnitOfWork>())
                {
                    var file = context.CyleVelFileRepository.FindByFullName(fileSystemPath);
                    if (file != null)
                    {
                        linkFragment = this.GetLinkFragmentForFile(file);
                    }
                    else
                    {
                        // Directory records are keyed with a trailing separator, so "C:\Sync\Docs"
                        // is looked up as "C:\Sync\Docs\".
                        var path = fileSystemPath;
                        if (!path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        {
                            path = path + System.IO.Path.DirectorySeparatorChar;
                        }
                        var directory = context.CyleVelDirectoryRepository.FindByName(path);
                        if (directory != null)
                        {
                            linkFragment = this.GetLinkFragmentForDirectory(directory);
                        }
                    }
                }

                // Nothing is launched when neither lookup produced a link fragment.
                if (!string.IsNullOrEmpty(linkFragment))
                {
                    // The mapping is resolved again from the path string, because the record
                    // lookups above are out of scope here.
                    var folderMapping = DirectoryManager.Instance.GetRootFolderForItem(fileSystemPath);

                    var token = this.loginManager.TokenLogin(folderMapping.Account);
                    // The URL is the token and the fragment joined by "&". For example, token "T"
                    // and fragment "F" give "T&F".
                    string url = token + "&" + linkFragment;
                    Logger.Info("Show file in Appsuite: {0}", url);
                    Process.Start(url);
                }
            }
            catch (Exception e)
            {
                // The message is logged as an error and the stack trace only at verbose level,
                // before the user sees the message.
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                MessageBox.Show(e.Message, IocContainer.Get<Configuration.IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override string Caption
        {
            get
            {
                return this.translationManager.Translate("ShellExtension_Context_ViewInAppSuite", this.remoteApplicationName).ToString();
            }
        }

        public override bool IsEnabled(string[] parameters)
        {
            // Enabled only when exactly one item is selected.
            return parameters.Length == 1;
        }

        public override bool IsVisible(string[] parameters)
        {
            if (parameters.Length == 1)
            {
                var fileSystemPath = parameters[0];
                using (var context = IocContainer.Get<DAL.IUnitOfWork>())
                {
                    var file = context.CyleVelFileRepository.FindByFullName(fileSystemPath);
                    if (file != null)
                    {
                        return true;
                    }

                    var path = fileSystemPath;
                    if (!path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        path = path + System.IO.Path.DirectorySeparatorChar;
                    }

                    // A path is shown when it has a file record or, with a separator appended, a
                    // directory record.
                    var directory = context.CyleVelDirectoryRepository.FindByName(path);
                    if (directory != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override string Execute(string[] parameters)
        {
            // A background thread does not keep the process alive while the server request runs.
            Thread thread = new Thread(ShowFile) { IsBackground = true };
            thread.Start(parameters);
            return bool.TrueString;
        }
    }
}
