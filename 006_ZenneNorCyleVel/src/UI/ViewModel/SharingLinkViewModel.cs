/*
 * The share link of one synchronised file or folder: it asks the server for the item's link
 * (creating it when there is none), shows its address, copies it to the clipboard, edits its
 * expiry and password through the sharing settings window, and deletes it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    /// <summary>
    /// The view model keeps the server's link in shareLink and its address in Url. A null shareLink
    /// means no link is known: before the first answer, after a failed load or after deletion.
    /// Settings and Delete stay disabled while it is null.
    /// </summary>
    public class SharingLinkViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// Passed as the first argument of every get, update and delete link request below.
        /// </summary>
        private const int ApiVersion = 5;

        private readonly ITranslationManager translationManager = IocContainer.Get<ITranslationManager>();
        private readonly IConfiguration configuration = IocContainer.Get<IConfiguration>();
        /// <summary>
        /// Fixed once in the constructor. It picks which of directoryVersion and fileVersion is
        /// filled and which request overload each call uses.
        /// </summary>
        private readonly bool isDirectory;
        private readonly string rootFolderId;
        private readonly DirectoryVersion directoryVersion;
        private readonly FileVersionWithPath fileVersion;
        private readonly Executor executor;
        /// <summary>
        /// Replaced by each successful get or update answer. Cleared on delete.
        /// </summary>
        private ShareLink shareLink;
        private string url;
        private bool isBusy;
        private ICommand copyLinkCommand;
        private ICommand settingsCommand;
        private ICommand deleteLinkCommand;

        public SharingLinkViewModel(string item)
        {
            // The item's attributes on disk decide whether it is handled as a folder or a file,
            // and every later branch follows this choice.
            isDirectory = Alphaleonis.Win32.Filesystem.File.GetAttributes(item).HasFlag(FileAttributes.Directory);
            Title = translationManager.Translate("ShellExtension_Context_Share_Link").ToString();
            // Trailing backslashes are trimmed first, so a folder path such as "C:\Sync\Docs\"
            // gives the name "Docs", the same as "C:\Sync\Docs".
            ItemName = isDirectory ? new DirectoryInfo(item.TrimEnd('\\')).Name : Path.GetFileName(item);

            FolderMapping rootFolder;
            if (isDirectory)
            {
                // Looks the folder up by its name with a trailing backslash first and then as
                // given. For "C:\Sync\Docs" it tries "C:\Sync\Docs\" and then "C:\Sync\Docs"; a
                // path that already ends in a backslash is looked up twice with the same string.
                var directory = IocContainer.Get<ICyleVelDirectoryRepository>().FindByName(item.EndsWith("\\") ? item : item + "\\")
                    ?? IocContainer.Get<ICyleVelDirectoryRepository>().FindByName(item);
                rootFolder = DirectoryManager.Instance.GetRootFolderForItem(directory);
                directoryVersion = directory.ToDirectoryVersion(CyleVelDirectoryExtension.DirectoryVersionType.Client);
            }
            else
            {
                var file = IocContainer.Get<ICyleVelFileRepository>().FindByFullName(item);
                rootFolder = DirectoryManager.Instance.GetRootFolderForItem(file);
                fileVersion = file.ToFileVersionWithPath(CyleVelFileExtension.FileVersionType.Client);
            }
            // Every request goes through the item's root mapping: its remote folder id and an
            // executor for that mapping's account.
            rootFolderId = rootFolder.RemoteFolderId;
            executor = IocContainer.Get<IConnectionManager>().GetExecutor(rootFolder.Account, true);
            // LoadLink is async void, so the constructor returns before the server answers. Url
            // and shareLink stay null until then.
            LoadLink();
        }

        /// <summary>
        /// The shared file's or folder's name.
        /// </summary>
        public string ItemName { get; private set; }

        /// <summary>
        /// The link's address, empty until the server has answered.
        /// </summary>
        public string Url
        {
            get { return url; }
            private set
            {
                url = value;
                OnPropertyChanged(nameof(Url));
            }
        }

        /// <summary>
        /// Whether a request to the server is running.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public ImageSource IconLogo => IocContainer.Get<Theming.IIconTheme>().CyleVelLogo;

        /// <summary>
        /// Copies the link's address to the clipboard.
        /// </summary>
        public ICommand CopyLinkCommand
        {
            get
            {
                // Enabled only once an address is shown. Run re-queries this after each call.
                return copyLinkCommand ?? (copyLinkCommand = new RelayCommand(x => Clipboard.SetText(Url),
                    x => !string.IsNullOrEmpty(Url)));
            }
        }

        /// <summary>
        /// Edits the link's expiry and password and sends the changes to the server.
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                // Needs a loaded link and no running request, so an edit cannot overlap a load,
                // another edit or a delete.
                return settingsCommand ?? (settingsCommand = new RelayCommand(x => EditSettings(),
                    x => shareLink != null && !IsBusy));
            }
        }

        /// <summary>
        /// Deletes the link on the server and closes.
        /// </summary>
        public ICommand DeleteLinkCommand
        {
            get
            {
                return deleteLinkCommand ?? (deleteLinkCommand = new RelayCommand(x => DeleteLink(),
                    x => shareLink != null && !IsBusy));
            }
        }

        /// <summary>
        /// Failures are caught inside Run. If the answer carries no link, shareLink and Url become
        /// null and the link commands stay disabled.
        /// </summary>
        private async void LoadLink()
        {
            await Run(async () =>
            {
                var request = isDirectory
                    ? new DriveGetLinkRequest(ApiVersion, rootFolderId, directoryVersion)
                    : new DriveGetLinkRequest(ApiVersion, rootFolderId, fileVersion);
                // The blocking GetResponse runs on a pool thread. The await resumes on the
                // caller's UI thread, so shareLink and Url are set there.
                var response = await Task.Run(() => request.GetResponse(executor));
                Logger.Verbose("Response of request: {0}", response.ResponseString);
                shareLink = response.Result;
                Url = shareLink?.Url;
            }, "Error_Sharing_Open_Link");
        }

        private async void EditSettings()
        {
            // Starts the settings window from the link's current password, expiry and subfolder
            // flag.
            var entry = new InviteListEntry(isDirectory, false, false, false, shareLink.IncludeSubfolders)
            {
                IsSharingLink = true,
                Password = shareLink.Password,
                ExpiryDate = shareLink.ExpiryDate,
            };
            var window = new SharingSettingsWindow(entry, Title);
            // Modal: the rest of the method runs only after the settings window has closed.
            window.ShowDialog();
            // No request is sent when the window hands back no link or reports that nothing
            // changed.
            if (window.ShareLink == null || !window.SettingHasChanged)
            {
                return;
            }

            await Run(async () =>
            {
                var request = isDirectory
                    ? new DriveUpdateLinkRequest(ApiVersion, rootFolderId, directoryVersion)
                    : new DriveUpdateLinkRequest(ApiVersion, rootFolderId, fileVersion);
                // Only the password and expiry are sent; the item and root folder stay those fixed
                // in the constructor.
                request.Password = window.ShareLink.Password;
                request.ExpiryDate = window.ShareLink.ExpiryDate;
                var response = await Task.Run(() => request.GetResponse(executor));
                Logger.Verbose("Response of request: {0}", response.ResponseString);
                // An answer without a link keeps the previous link and address.
                if (response.Result != null)
                {
                    shareLink = response.Result;
                    Url = shareLink.Url;
                }
            }, "Error_Sharing_Save");
        }

        private async void DeleteLink()
        {
            await Run(async () =>
            {
                var request = isDirectory
                    ? new DriveDeleteLinkRequest(ApiVersion, rootFolderId, directoryVersion)
                    : new DriveDeleteLinkRequest(ApiVersion, rootFolderId, fileVersion);
                var response = await Task.Run(() => request.GetResponse(executor));
                Logger.Verbose("Response of request: {0}", response.ResponseString);
                // Local state is cleared only after the server call returns without throwing. If
                // the call fails, Run reports the error, the link stays and the window stays open.
                shareLink = null;
                Url = string.Empty;
                // SharingLinkWindow closes itself on this event.
                OnRequestClosing(EventArgs.Empty);
            }, "Error_Sharing_Save");
        }

        /// <summary>
        /// Runs a server call while IsBusy is set; a failure is logged and shown with the given
        /// message key (whose text takes a line break and the error).
        /// </summary>
        private async Task Run(Func<Task> call, string errorKey)
        {
            // Set before awaiting, which disables Settings and Delete for the whole call.
            IsBusy = true;
            try
            {
                await call();
            }
            catch (Exception ex)
            {
                Logger.Error("Error in share link dialog: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                MessageBox.Show(string.Format(translationManager.Translate(errorKey).ToString(), Environment.NewLine, ex.Message),
                    configuration.ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsBusy = false;
                // CommandManager does not see IsBusy or shareLink change, so the commands'
                // CanExecute checks are forced to run again here, after both success and failure.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
