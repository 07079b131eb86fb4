/*
 * Opens a synced file or folder in the app suite's web interface. The command starts a background
 * thread and replies "True" at once. The thread looks the path up in the local database, first as
 * a file and then as a directory, and asks the server for the item's link fragment. It appends the
 * fragment to a URL from token login and launches the result with the system's default handler.
 * Any failure on that thread is logged and shown in an error box.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.RemoteFolders;
using ZenneNor.Public.Ajax;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using ZenneNor.CyleVel.Core.Authentication;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    internal class ViewItemInAppSuiteCommand : AbstractIPCCommand
    {
        private readonly ILoginManager loginManager;

        public ViewItemInAppSuiteCommand()
        {
            loginManager = IocContainer.Get<ILoginManager>();
        }

        public override string Execute(string[] parameters)
        {
            // A background thread, so a pending open request does not keep the process alive at
            // shutdown.
            Thread applicationSuiteThread = new Thread(ShowFile) {IsBackground = true};
            applicationSuiteThread.Start(parameters[0]);

            return true.ToString();
        }

        public override string Caption
        {
            get { return string.Empty; }
        }

        public override bool IsEnabled(string[] parameters)
        {
            return false;
        }

        public override bool IsVisible(string[] parameters)
        {
            return false;
        }

        /// <summary>
        /// Asks the server for metadata built from the directory's remote name and the local file
        /// version. It returns the file's link fragment, or null when no metadata comes back.
        /// </summary>
        private string GetLinkFragmentForFile(CyleVelFile file)
        {
            string remoteFileName = file.Directory.RemoteDirectoryName;

            var account = DirectoryManager.Instance.GetRootFolderForItem(file).Account;
            var fileVersion = file.ToFileVersion(CyleVelFileExtension.FileVersionType.Client);
            var request = new DriveGetFileMetadataRequest(
                5,
                InfostoreDefaultFolder.GetDefaultRootFolderId(account),
                new FileVersionWithPath(remoteFileName, fileVersion.Name, fileVersion.Checksum));

            DriveGetFileMetadataResponse response = request.GetResponse(IocContainer.Get<IConnectionManager>().GetExecutor(account, true));
            FileMeta fileMeta = response.Result;

            if (fileMeta != null)
            {
                return fileMeta.DirectLinkFragments;
            }

            return null;
        }

        /// <summary>
        /// Works like the file case, but the directory metadata carries the fragment directly; the
        /// result is null when no metadata is returned.
        /// </summary>
        private string GetLinkFragmentForDirectory(CyleVelDirectory directory)
        {
            var account = DirectoryManager.Instance.GetRootFolderForItem(directory).Account;
            var request = new DriveGetDirectoryMetadataRequest(
                5,
                InfostoreDefaultFolder.GetDefaultRootFolderId(account),
                directory.ToDirectoryVersion(CyleVelDirectoryExtension.DirectoryVersionType.Client));

        	var response = request.GetResponse(IocContainer.Get<IConnectionManager>().GetExecutor(account, true));
            var metaData = response.Result;

            return metaData != null ? metaData.DirectLinkFragments : null;
        }

        private void ShowFile(object localItem)
        {
            try
            {
                string getLinkFragments = null;

                using (var db = IocContainer.Get<IUnitOfWork>())
                {
                    var file = db.CyleVelFileRepository.FindByFullName((string) localItem);
                    if (file != null)
                    {
                        getLinkFragments = GetLinkFragmentForFile(file);
                    }
                    else
                    {
                        // Reached only when no file has this path; the directory key is the path
                        // plus a trailing separator.
                        var directory =
                            db.CyleVelDirectoryRepository.FindByName((string) localItem + System.IO.Path.DirectorySeparatorChar);
                        if (directory != null)
                        {
                            getLinkFragments = GetLinkFragmentForDirectory(directory);
                        }
                    }
                }

                // Nothing is opened when neither lookup produced a fragment or the server returned
                // none.
                if (!string.IsNullOrEmpty(getLinkFragments))
                {
                    // Fetched after the unit of work is disposed; the fragment is joined to the
                    // login URL with '&' as an extra query part.
                    var baseUrl = loginManager.TokenLogin(DirectoryManager.Instance.GetRootFolderForItem((string) localItem).Account);
                    string url = baseUrl + "&" + getLinkFragments;

                    Logger.Info("Show file in Appsuite: {0}", getLinkFragments);
                    Process.Start(url);
                }
            }
            catch (Exception e)
            {
                // This runs on the worker thread, so the message box is shown from there rather
                // than through the UI dispatcher.
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                MessageBox.Show(e.Message, null, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
