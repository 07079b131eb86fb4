/*
 * Opens the sharing user interface for the first selected path. Execute marshals ShowWindow onto
 * the WPF dispatcher. ShowWindow checks the connection, expands the path to its long form, and
 * works out the current user's role. The user is Administrator inside the account's "My files"
 * folder or when no permissions are stored; otherwise the role comes from the permission entry
 * matching the user id. Administrators get SharingWindow and everyone else gets
 * SharingPermissionWindow. If either window is already open, it is brought forward instead.
 * IsEnabled requires a database record for the item, and IsVisible hides the command for ".pgp"
 * files.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using System;
using System.Text;
using System.Windows;
using ZenneNor.CyleVel.Core.Requests;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    using ZenneNor.Public.Ajax.Folders;
    using CyleVel.UI.View;
    using CyleVel.UI.View.Helper;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Shows the "Sharing" window for the selected file or folder, or the permission window
    /// if the current user is not its administrator.
    /// </summary>
    [PublicIPCCommand]
    public class SharingInviteCommand : AbstractIPCCommand
    {
        private readonly i18n.ITranslationManager translationManager;

        public SharingInviteCommand()
        {
            this.translationManager = IocContainer.Get<i18n.ITranslationManager>();
        }

        public override string Caption
        {
            get
            {
                return this.translationManager.Translate("ShellExtension_Context_Share_Invite").ToString();
            }
        }

        public override string Execute(string[] parameters)
        {
            // When no WPF Application exists, the dispatcher of the calling thread is used
            // instead.
            System.Windows.Threading.Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
            if (!dispatcher.CheckAccess())
            {
                // Invoke blocks until ShowWindow finishes. ShowWindow is called only when this
                // thread lacks access to the dispatcher.
                dispatcher.Invoke(() => this.ShowWindow(parameters));
            }
            return bool.TrueString;
        }

        private void ShowWindow(string[] parameters)
        {
            var connectionCheck = IocContainer.Get<IConnectionCheck>();
            if (!connectionCheck.IsConnected())
            {
                // Without a connection, an error box titled with the application name is shown and
                // no window is opened.
                MessageBox.Show(IocContainer.Get<i18n.ITranslationManager>().Translate("Error_Sharing_Network").ToString(), IocContainer.Get<Configuration.IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            bool windowExists = false;
            // The role stays Viewer when permissions are stored but none of them belongs to the
            // current user.
            SharingRole role = SharingRole.Viewer;

            StringBuilder windowsFilenameBuilder = new StringBuilder(32767);
            // The expanded long path is used for the attributes, the metadata lookups and the
            // window constructor.
            NativeMethods.GetLongPathName(parameters[0], windowsFilenameBuilder, windowsFilenameBuilder.Capacity);
            FileAttributes attr = Alphaleonis.Win32.Filesystem.File.GetAttributes(windowsFilenameBuilder.ToString());

            string fileIdentifier = windowsFilenameBuilder.ToString();
            bool isDir = attr.HasFlag(FileAttributes.Directory);
            Account account = IocContainer.Get<Configuration.IConfiguration>().GetStandardAccount();

            // A plain substring match, with no database lookup. For example, with a MainFolderPath
            // of "D:\Box\", any path containing "D:\Box\My files\" counts as administered by the
            // user.
            if (fileIdentifier.Contains($"{account.MainFolderPath}My files\\"))
            {
                role = SharingRole.Administrator;
            }
            else
            {
                using (var unitOfWork = IocContainer.Get<DAL.IUnitOfWork>())
                {
                    CyleVelDirectoryMetaData directoryMetadata = null;
                    CyleVelFileMetaData fileMetadata = null;

                    // Directory metadata is keyed with a trailing backslash, so one is appended
                    // when it is missing.
                    if (isDir && !windowsFilenameBuilder.ToString().EndsWith(@"\"))
                    {
                        fileIdentifier = windowsFilenameBuilder.ToString() + @"\";
                    }

                    if (isDir)
                    {
                        directoryMetadata = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(fileIdentifier);
                    }
                    else
                    {
                        fileMetadata = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(fileIdentifier);
                    }

                    if (isDir)
                    {
                        // A directory with no metadata record is treated as the user's own.
                        if (directoryMetadata == null)
                        {
                            role = SharingRole.Administrator;
                        }
                        else
                        {
                            List<ExtendedPermission> extendedPermissions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ExtendedPermission>>(directoryMetadata.ExtendedPermissionJson);
                            // If deserialization yields null, the ?. operator leaves the default
                            // Viewer role in place.
                            ExtendedPermission currentExtendedPermission = extendedPermissions?.FirstOrDefault(x => x.Entity == account.UserId);
                            if (currentExtendedPermission != null)
                            {
                                // The first argument tells the bit mapping whether the item is a
                                // directory (true here) or a file (false below).
                                role = SharingHelper.GetRoleFromBits(true, currentExtendedPermission.Bits);
                            }
                        }
                    }
                    else
                    {
                        // A missing file metadata record and empty permission JSON are both
                        // treated as administrator access.
                        if (string.IsNullOrEmpty(fileMetadata?.ExtendedObjectPermissionJson))
                        {
                            role = SharingRole.Administrator;
                        }
                        else
                        {
                            List<ExtendedPermission> extendedPermissions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ExtendedPermission>>(fileMetadata.ExtendedObjectPermissionJson);
                            ExtendedPermission currentExtendedPermission = extendedPermissions?.FirstOrDefault(x => x.Entity == account.UserId);
                            if (currentExtendedPermission != null)
                            {
                                role = SharingHelper.GetRoleFromBits(false, currentExtendedPermission.Bits);
                            }
                        }
                    }
                }
            }

            // Only one sharing window is allowed at a time. If one is open, it is activated and
            // the new selection is not shown.
            foreach (var window in Application.Current.Windows)
            {
                if (window is SharingWindow || window is SharingPermissionWindow)
                {
                    windowExists = true;
                    Window win = (Window)window;
                    win.Activate();
                    // Setting Topmost on and then off raises the window above the others without
                    // pinning it there.
                    win.Topmost = true;
                    win.Topmost = false;
                    win.Focus();
                    break;
                }
            }

            if (!windowExists)
            {
                Window sharingWindow;
                if (role != SharingRole.Administrator)
                {
                    sharingWindow = new SharingPermissionWindow(windowsFilenameBuilder.ToString());
                }
                else
                {
                    sharingWindow = new SharingWindow(windowsFilenameBuilder.ToString());
                }
                sharingWindow.Topmost = true;
                sharingWindow.Show();
                sharingWindow.Topmost = false;
            }
        }

        public override bool IsEnabled(string[] parameters)
        {
            bool isEnabled = false;
            // The path is used exactly as given, without long-path expansion or an added trailing
            // separator.
            FileAttributes attr = Alphaleonis.Win32.Filesystem.File.GetAttributes(parameters[0]);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                isEnabled = IocContainer.Get<DAL.ICyleVelDirectoryRepository>().FindByName(parameters[0]) != null;
            }
            else
            {
                isEnabled = IocContainer.Get<DAL.ICyleVelFileRepository>().FindByFullName(parameters[0]) != null;
            }
            // Enabled only when the item has a record in the file or directory repository.
            return parameters.Length > 0 & isEnabled;
        }

        public override bool IsVisible(string[] parameters)
        {
            // The ".pgp" test is case-sensitive, so a name ending in ".PGP" still shows the
            // command.
            return parameters.Length > 0 && !parameters[0].EndsWith(".pgp");
        }
    }
}
