/*
 * Backs the WPF dialog that shares a synced local directory with users, groups, guests and public
 * links, and edits the permissions they hold. The constructor finds the directory, its root folder
 * mapping, a request executor and cached remote capabilities, then starts an async fetch that
 * turns each server permission into a PermissionDialogItem bound to the list. Enter or double
 * click adds recipients, and role or detailed-permission menu commands edit the row held in
 * SelectedListviewItem, recomputing its Bits through GetBits. ShareCommandInternal sends every
 * remaining row back in one update request, starts a synchronization and asks the view to close.
 */
using FeserWard.Controls;
using FontAwesome.WPF;
using Microsoft.Practices.Prism.Commands;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Resources.Intellibox;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.Image;
using ZenneNor.PublicUI.WPF.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class SharingInviteDirectoryWindowViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// Copied from the remote settings in the constructor and left false when none are cached;
        /// it is passed to the recipient search provider and decides in KeyEnterCommandInternal
        /// whether text typed without a search selection may be added as a guest.
        /// </summary>
        private readonly bool canInviteGuests;
        private readonly bool canInviteUsersAndGroups;
        private readonly IConfiguration configuration;
        private readonly CyleVelDirectory directory;
        /// <summary>
        /// Client-side version of the shared directory; it identifies the folder in the metadata
        /// fetch, the resend request and the final update request, and stays null when the path is
        /// not a directory.
        /// </summary>
        private readonly DirectoryVersion directoryToShare;
        /// <summary>
        /// Request executor for the root folder's account; every server call in this class runs it
        /// on a worker thread through Task.Run, and the search provider receives the same instance.
        /// </summary>
        private readonly Executor executor;
        private readonly string itemToShare;
        private readonly IRemoteSettings remoteSettings;
        /// <summary>
        /// Remote id of the root folder that contains the shared directory; the requests send it
        /// together with directoryToShare.
        /// </summary>
        private readonly string rootFolderID;
        private readonly ITranslationManager translationManager;
        private string autoCompleteContent;
        private ICommand cancelCommand;
        private ObservableCollection<MenuItem> detailedFolderPermissionContextMenuItems;
        private ICommand detailedPermissionDeleteAllObjectsClickedCommand;
        private ICommand detailedPermissionDeleteNoneClickedCommand;
        private ICommand detailedPermissionDeleteOwnObjectsClickedCommand;
        private ICommand detailedPermissionFolderCreateAllClickedCommand;
        private ICommand detailedPermissionFolderCreateObjectsClickedCommand;
        private ICommand detailedPermissionFolderViewFolderClickedCommand;
        private ICommand detailedPermissionReadAllObjectsClickedCommand;
        private ICommand detailedPermissionReadNoneClickedCommand;
        private ICommand detailedPermissionReadOwnObjectsClickedCommand;
        private ICommand detailedPermissionsAdministrativeAdministratorClickCommand;
        private ICommand detailedPermissionsAdministrativeUserClickCommand;
        private ICommand detailedPermissionWriteAllObjectsClickedCommand;
        private ICommand detailedPermissionWriteNoneClickedCommand;
        private ICommand detailedPermissionWriteOwnObjectsClickedCommand;
        /// <summary>
        /// Last metadata result from the server. Its CreatedBy value is compared with each
        /// permission's Entity to find the folder owner, whose row is locked.
        /// </summary>
        private DriveMeta directoryMeta;
        private CyleVelFile file;
        private FileMeta fileMeta;
        private DelegateCommand<MouseButtonEventArgs> imageBarsMouseUpCommandWithEventArgs;
        private bool includeSubfoldersChecked;
        private ICommand keyEnterCommand;
        private DelegateCommand<MouseButtonEventArgs> labelDetailPermissionsMouseUpCommandWithEventArgs;
        private DelegateCommand<MouseButtonEventArgs> labelRoleMouseUpCommandWithEventArgs;
        private string message;
        private ICommand mouseDblClickCommand;
        private ObservableCollection<MenuItem> optionsContextMenuItems;
        private ICommand optionsEditClickedCommand;
        private ICommand optionsResendClickedCommand;
        private ICommand optionsRevokeClickedCommand;
        /// <summary>
        /// Rows shown in the permission list. It is created in the constructor before the async
        /// fetch fills it, and ShareCommandInternal sends the rows in it, so a removed row is left
        /// out of the update.
        /// </summary>
        private ObservableCollection<PermissionDialogItem> permissionDialogItems;
        private ICommand questionCommand;
        private ICommand roleAdministratorClickedCommand;
        private ICommand roleAuthorClickedCommand;
        private string roleContent;
        private ObservableCollection<MenuItem> roleContextMenuItems;
        private ICommand roleReviewerClickedCommand;
        private ICommand roleViewerClickedCommand;
        private IntelliboxAlternateRowColorizer rowColorizer;
        private SearchProvider searchProviderRecipients;
        private Recipient selectedItem;
        private bool sendNotificationChecked;
        private ICommand shareCommand;

        /// <summary>
        /// Two brushes shared by every row: black for static text and an opaque colour (alpha 255)
        /// used for clickable role text and bars. The owner and anonymous rows swap them so that
        /// their locked role text shows in black.
        /// </summary>
        private readonly Brush BlackColor = new SolidColorBrush(Colors.Black);
        private readonly Brush OXColor = new SolidColorBrush(Color.FromArgb(255, 60, 115, 170));

        /// <summary>
        /// Resolves everything the dialog needs from the path alone. The steps run in order because
        /// each needs the one before it: directory record, root folder mapping, directory version,
        /// executor, remote settings, then the permission fetch. Any exception, such as a missing
        /// path, is logged and swallowed, so the view model can exist with null fields.
        /// </summary>
        public SharingInviteDirectoryWindowViewModel(string ItemToShare)
        {
            try
            {
                Logger.Verbose("Entering sharing invite directory dialog...");
                itemToShare = ItemToShare;
                translationManager = IocContainer.Get<ITranslationManager>();
                configuration = IocContainer.Get<IConfiguration>();
                FolderMapping rootFolder = null;
                directoryToShare = null;
                if (!string.IsNullOrEmpty(itemToShare))
                {
                    // File.GetAttributes throws for a path that does not exist; the outer catch
                    // then leaves every later field unset, including the permission collection.
                    var attributes = File.GetAttributes(itemToShare);

                    // The three menu collections are created only for a non-empty path, so with an
                    // empty path the bound menu properties stay null.
                    roleContextMenuItems = new ObservableCollection<MenuItem>();
                    detailedFolderPermissionContextMenuItems = new ObservableCollection<MenuItem>();
                    optionsContextMenuItems = new ObservableCollection<MenuItem>();
                    if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        Logger.Verbose("\"{0}\" is a directory...", itemToShare);
                        Logger.Verbose("Getting CyleVelDirectory...");
                        // Looks up the repository record by the full local path; the result drives
                        // both the root folder lookup and IsDirectory.
                        directory = IocContainer.Get<ICyleVelDirectoryRepository>().FindByName(itemToShare);
                        if (directory != null)
                        {
                            Logger.Verbose("CyleVelDirectory found...");
                        }
                        else
                        {
                            Logger.Error("CyleVelDirectory not found...");
                        }
                        Logger.Verbose("Getting rootfolder...");
                        // The mapping found here supplies the account for the executor, the remote
                        // folder id, the link id used as the key into the capability cache, and
                        // the description written to the log.
                        rootFolder = DirectoryManager.Instance.GetRootFolderForItem(directory);
                        if (rootFolder != null)
                        {
                            Logger.Verbose("Rootfolder found. Local folder path is \"{0}\"", rootFolder.LocalFolderPath);
                        }
                        else
                        {
                            Logger.Error("Rootfolder not found...");
                        }

                        Logger.Verbose("Getting directory version...");
                        // Converts the stored directory into the client-side DirectoryVersion that
                        // the Drive requests use to identify the folder.
                        directoryToShare = directory.ToDirectoryVersion(CyleVelDirectoryExtension.DirectoryVersionType.Client);
                        if (directoryToShare != null)
                        {
                            Logger.Verbose("Directory version found. Path: \"{0}\" Checksum: \"{1}\"", directoryToShare.Path, directoryToShare.Checksum);
                        }
                        else
                        {
                            Logger.Error("Directory version not found");
                        }
                    }
                    else
                    {
                        Logger.Error("\"{0}\" seems not to be a directory. {1} not directory attribute.", itemToShare, attributes.ToString());
                    }
                    Logger.Verbose("Getting executor...");
                    // The executor is resolved from the root folder's account; the second argument
                    // is passed as true.
                    executor = IocContainer.Get<IConnectionManager>().GetExecutor(rootFolder.Account, true);
                    if (executor == null)
                    {
                        Logger.Error("Executor not found...");
                    }
                    rootFolderID = rootFolder.RemoteFolderId;
                    Logger.Verbose("Getting remotesettings from cache for {0}", rootFolder.ShortDescription);
                    // Capabilities are read from the global cache keyed by the mapping's link id.
                    // When the entry is null, both invite flags keep their default of false.
                    remoteSettings = Globals.RemoteCapabilities[rootFolder.LinkID];
                    if (remoteSettings != null)
                    {
                        canInviteUsersAndGroups = remoteSettings.CanInviteUsersAndGroups;
                        canInviteGuests = remoteSettings.CanInviteGuests;
                    }
                    Logger.Verbose(remoteSettings != null 
                        ? "Remotesettings found..." 
                        : "No remotesettings found...");
                    // The collection must exist before fetchDirectoryMetadata runs, because that
                    // method adds to it through the PermissionDialogItems property.
                    permissionDialogItems = new ObservableCollection<PermissionDialogItem>();
                    Logger.Verbose("Trying to fetch Metadata");
                    if (directoryToShare != null)
                    {
                        // The call is async void and returns at its first await, so the
                        // constructor finishes and the window appears before any permission rows
                        // arrive; they are added one by one later on the UI context.
                        fetchDirectoryMetadata(directoryToShare);
                    }
                }
                else
                {
                    Logger.Error("Item to share is null or empty, can not invite people...");
                }
            }
            catch (Exception ex)
            {
                // Only the message goes to the error log and the stack trace goes to verbose
                // logging; the same pattern is used in every handler below.
                Logger.Error("Error SharingInviteDirectoryWindowViewModel: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        #region Public properties

        public ImageSource IconLogo
        {
            get { return IocContainer.Get<IIconTheme>().CyleVelLogo; }
        }

        public string TitleMainWindow
        {
            get { return string.Format("{0} - {1}", configuration.ApplicationName, translationManager.Translate("ShellExtension_Context_Share")); }
        }

        /// <summary>
        /// Builds "Share \"path\"" from the translated verb and the full path. It throws when no
        /// path was given, so a view binding it must only be created with a non-empty path.
        /// </summary>
        public string TitleText
        {
            get
            {
                if (!string.IsNullOrEmpty(itemToShare))
                {
                    var titleText = string.Empty;
                    Size size = new Size();
                    titleText = string.Format("{0} \"{1}\"", translationManager.Translate("Misc_Btn_Share"), itemToShare);
                    size = titleText.MeasureString();
                    // Shortens the title only when its measured width is above 580, and then to
                    // 560, which leaves a margin: a title measuring 600 is cut to 560, while one
                    // measuring exactly 580 is kept whole.
                    if (size.Width > 580)
                    {
                        titleText = titleText.ShortenString(560);
                    }
                    return titleText;
                }
                throw new Exception("Error getting title text for window. No file selected.");
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Created on the first read from the binding, after the constructor has set the capability
        /// flags and the executor, so the provider receives their final values; later changes to
        /// those fields do not reach an existing provider.
        /// </summary>
        public SearchProvider SearchProviderRecipients
        {
            get
            {
                if (searchProviderRecipients == null)
                {
                    searchProviderRecipients = new SearchProvider(canInviteUsersAndGroups, canInviteGuests);
                    searchProviderRecipients.Executor = executor;
                }
                return searchProviderRecipients;
            }
        }

        /// <summary>
        /// The row the user last selected in the list. Every role, detail and option handler edits
        /// or removes this row, so the view must update it before a row's menu command fires; with
        /// no row selected, those handlers fail on null and only log it.
        /// </summary>
        public PermissionDialogItem SelectedListviewItem
        {
            get;
            set;
        }

        public Recipient SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// True only when the repository record was found, which depends on the path being a
        /// directory.
        /// </summary>
        public bool IsDirectory
        {
            get { return directory != null; }
        }

        public bool IncludeSubfoldersChecked
        {
            get { return includeSubfoldersChecked; }
            set
            {
                includeSubfoldersChecked = value;
                OnPropertyChanged("IncludeSubfoldersChecked");
            }
        }

        public bool SendNotificationChecked
        {
            get { return sendNotificationChecked; }
            set
            {
                sendNotificationChecked = value;
                OnPropertyChanged("SendNotificationChecked");
            }
        }

        /// <summary>
        /// Both brushes are white, so the autocomplete rows do not alternate colour even though a
        /// colorizer is supplied.
        /// </summary>
        public IntelliboxAlternateRowColorizer RowColorizer
        {
            get
            {
                if (rowColorizer == null)
                {
                    rowColorizer = new IntelliboxAlternateRowColorizer();
                    rowColorizer.OddRowBrush = new SolidColorBrush(Colors.White);
                    rowColorizer.EvenRowBrush = new SolidColorBrush(Colors.White);
                }
                return rowColorizer;
            }
        }

        public ObservableCollection<MenuItem> RoleContextMenuItems
        {
            get { return roleContextMenuItems; }
            set
            {
                roleContextMenuItems = value;
                OnPropertyChanged("RoleContextMenuItems");
            }
        }

        public ObservableCollection<MenuItem> DetailedPermissionsContextMenuItems
        {
            get { return detailedFolderPermissionContextMenuItems; }
            set
            {
                detailedFolderPermissionContextMenuItems = value;
                OnPropertyChanged("DetailedPermissionsContextMenuItems");
            }
        }

        public ObservableCollection<MenuItem> OptionsContextMenuItems
        {
            get { return optionsContextMenuItems; }
            set
            {
                optionsContextMenuItems = value;
                OnPropertyChanged("OptionsContextMenuItems");
            }
        }

        public ObservableCollection<PermissionDialogItem> PermissionDialogItems
        {
            get { return permissionDialogItems; }
            set
            {
                permissionDialogItems = value;
                OnPropertyChanged("PermissionDialogItems");
            }
        }

        public string AutoCompleteContent
        {
            get { return autoCompleteContent; }
            set
            {
                autoCompleteContent = value;
                OnPropertyChanged("AutoCompleteContent");
            }
        }

        #endregion Public properties

        #region Public commands

        /// <summary>
        /// Each command below is built on the first read and cached in its field, so a binding
        /// always gets the same instance.
        /// </summary>
        public ICommand ShareCommand
        {
            get
            {
                if (shareCommand == null)
                {
                    shareCommand = new RelayCommand(ShareCommandInternal);
                }
                return shareCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(CancelCommandInternal);
                }
                return cancelCommand;
            }
        }

        public ICommand KeyEnterCommand
        {
            get
            {
                if (keyEnterCommand == null)
                {
                    keyEnterCommand = new RelayCommand(KeyEnterCommandInternal);
                }
                return keyEnterCommand;
            }
        }

        public ICommand MouseDblClickCommand
        {
            get
            {
                if (mouseDblClickCommand == null)
                {
                    mouseDblClickCommand = new RelayCommand(MouseDblClickCommandInternal);
                }
                return mouseDblClickCommand;
            }
        }

        public ICommand QuestionCommand
        {
            get
            {
                if (questionCommand == null)
                {
                    questionCommand = new RelayCommand(QuestionCommandInternal);
                }
                return questionCommand;
            }
        }

        public ICommand RoleViewerClickedCommand
        {
            get
            {
                if (roleViewerClickedCommand == null)
                {
                    roleViewerClickedCommand = new RelayCommand(RoleViewerClickedCommandInternal);
                }
                return roleViewerClickedCommand;
            }
        }

        // Mouse up command for label role with event args
        public DelegateCommand<MouseButtonEventArgs> LabelRoleMouseUpCommandWithEventArgs
        {
            get
            {
                // The three mouse-up commands take the raw MouseButtonEventArgs, so their handlers
                // can see which button was released and which element raised the event.
                return labelRoleMouseUpCommandWithEventArgs 
                    ?? (labelRoleMouseUpCommandWithEventArgs 
                        = new DelegateCommand<MouseButtonEventArgs>(LabelRoleMouseUpCommandInternal));
            }
        }

        public DelegateCommand<MouseButtonEventArgs> ImageBarsMouseUpCommandWithEventArgs
        {
            get
            {
                return imageBarsMouseUpCommandWithEventArgs 
                    ?? (imageBarsMouseUpCommandWithEventArgs 
                        = new DelegateCommand<MouseButtonEventArgs>(ImageBarsMousUpCommandInternal));
            }
        }

        public DelegateCommand<MouseButtonEventArgs> LabelDetailPermissionsMouseUpCommandWithEventArgs
        {
            get
            {
                return labelDetailPermissionsMouseUpCommandWithEventArgs 
                    ?? (labelDetailPermissionsMouseUpCommandWithEventArgs 
                        = new DelegateCommand<MouseButtonEventArgs>(LabelDetailPermissionsMouseUpCommandInternal));
            }
        }

        public ICommand DetailedPermissionsAdministrativeAdministratorClickCommand
        {
            get
            {
                if (detailedPermissionsAdministrativeAdministratorClickCommand == null)
                {
                    detailedPermissionsAdministrativeAdministratorClickCommand = new RelayCommand(DetailedPermissionsAdministrativeAdministratorClickCommandInternal);
                }
                return detailedPermissionsAdministrativeAdministratorClickCommand;
            }
        }

        public ICommand DetailedPermissionsAdministrativeUserClickCommand
        {
            get
            {
                if (detailedPermissionsAdministrativeUserClickCommand == null)
                {
                    detailedPermissionsAdministrativeUserClickCommand = new RelayCommand(DetailedPermissionsAdministrativeUserClickCommandInternal);
                }
                return detailedPermissionsAdministrativeUserClickCommand;
            }
        }

        public ICommand DetailedPermissionDeleteAllObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionDeleteAllObjectsClickedCommand == null)
                {
                    detailedPermissionDeleteAllObjectsClickedCommand = new RelayCommand(DetailedPermissionDeleteAllObjectsClickedCommandInternal);
                }
                return detailedPermissionDeleteAllObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionDeleteOwnObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionDeleteOwnObjectsClickedCommand == null)
                {
                    detailedPermissionDeleteOwnObjectsClickedCommand = new RelayCommand(DetailedPermissionDeleteOwnObjectsClickedCommandInternal);
                }
                return detailedPermissionDeleteOwnObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionDeleteNoneClickedCommand
        {
            get
            {
                if (detailedPermissionDeleteNoneClickedCommand == null)
                {
                    detailedPermissionDeleteNoneClickedCommand = new RelayCommand(DetailedPermissionDeleteNoneClickedCommandInternal);
                }
                return detailedPermissionDeleteNoneClickedCommand;
            }
        }

        public ICommand DetailedPermissionWriteAllObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionWriteAllObjectsClickedCommand == null)
                {
                    detailedPermissionWriteAllObjectsClickedCommand = new RelayCommand(DetailedPermissionWriteAllObjectsClickedCommandInternal);
                }
                return detailedPermissionWriteAllObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionWriteOwnObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionWriteOwnObjectsClickedCommand == null)
                {
                    detailedPermissionWriteOwnObjectsClickedCommand = new RelayCommand(DetailedPermissionWriteOwnObjectsClickedCommandInternal);
                }
                return detailedPermissionWriteOwnObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionWriteNoneClickedCommand
        {
            get
            {
                if (detailedPermissionWriteNoneClickedCommand == null)
                {
                    detailedPermissionWriteNoneClickedCommand = new RelayCommand(DetailedPermissionWriteNoneClickedCommandInternal);
                }
                return detailedPermissionWriteNoneClickedCommand;
            }
        }

        public ICommand DetailedPermissionReadAllObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionReadAllObjectsClickedCommand == null)
                {
                    detailedPermissionReadAllObjectsClickedCommand = new RelayCommand(DetailedPermissionReadAllObjectsClickedCommandInternal);
                }
                return detailedPermissionReadAllObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionReadOwnObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionReadOwnObjectsClickedCommand == null)
                {
                    detailedPermissionReadOwnObjectsClickedCommand = new RelayCommand(DetailedPermissionReadOwnObjectsClickedCommandInternal);
                }
                return detailedPermissionReadOwnObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionReadNoneClickedCommand
        {
            get
            {
                if (detailedPermissionReadNoneClickedCommand == null)
                {
                    detailedPermissionReadNoneClickedCommand = new RelayCommand(DetailedPermissionReadNoneClickedCommandInternal);
                }
                return detailedPermissionReadNoneClickedCommand;
            }
        }

        public ICommand DetailedPermissionFolderCreateAllClickedCommand
        {
            get
            {
                if (detailedPermissionFolderCreateAllClickedCommand == null)
                {
                    detailedPermissionFolderCreateAllClickedCommand = new RelayCommand(DetailedPermissionFolderCreateAllClickedCommandInternal);
                }
                return detailedPermissionFolderCreateAllClickedCommand;
            }
        }

        public ICommand DetailedPermissionFolderCreateObjectsClickedCommand
        {
            get
            {
                if (detailedPermissionFolderCreateObjectsClickedCommand == null)
                {
                    detailedPermissionFolderCreateObjectsClickedCommand = new RelayCommand(DetailedPermissionFolderCreateObjectsClickedCommandInternal);
                }
                return detailedPermissionFolderCreateObjectsClickedCommand;
            }
        }

        public ICommand DetailedPermissionFolderViewFolderClickedCommand
        {
            get
            {
                if (detailedPermissionFolderViewFolderClickedCommand == null)
                {
                    detailedPermissionFolderViewFolderClickedCommand = new RelayCommand(DetailedPermissionFolderViewFolderClickedCommandInternal);
                }
                return detailedPermissionFolderViewFolderClickedCommand;
            }
        }

        public ICommand RoleReviewerClickedCommand
        {
            get
            {
                if (roleReviewerClickedCommand == null)
                {
                    roleReviewerClickedCommand = new RelayCommand(RoleReviewerClickedCommandInternal);
                }
                return roleReviewerClickedCommand;
            }
        }

        public ICommand RoleAuthorClickedCommand
        {
            get
            {
                if (roleAuthorClickedCommand == null)
                {
                    roleAuthorClickedCommand = new RelayCommand(RoleAuthorClickedCommandInternal);
                }
                return roleAuthorClickedCommand;
            }
        }

        public ICommand RoleAdministratorClickedCommand
        {
            get
            {
                if (roleAdministratorClickedCommand == null)
                {
                    roleAdministratorClickedCommand = new RelayCommand(RoleAdministratorClickedCommandInternal);
                }
                return roleAdministratorClickedCommand;
            }
        }

        public ICommand OptionsEditClickedCommand
        {
            get
            {
                if (optionsEditClickedCommand == null)
                {
                    optionsEditClickedCommand = new RelayCommand(OptionsEditClickedCommandInternal);
                }
                return optionsEditClickedCommand;
            }
        }

        public ICommand OptionsRevokeClickedCommand
        {
            get
            {
                if (optionsRevokeClickedCommand == null)
                {
                    optionsRevokeClickedCommand = new RelayCommand(OptionsRevokeClickedCommandInternal);
                }
                return optionsRevokeClickedCommand;
            }
        }

        public ICommand OptionsResendClickedCommand
        {
            get
            {
                if (optionsResendClickedCommand == null)
                {
                    optionsResendClickedCommand = new RelayCommand(OptionsResendClickedCommandInternal);
                }
                return optionsResendClickedCommand;
            }
        }

        #endregion Public commands

        #region Private methods

        // Get all permissions and show them on the GUI
        private async void fetchDirectoryMetadata(DirectoryVersion directoryToShare)
        {
            // Loads the directory's permissions and adds one row per ExtendedPermissions entry.
            // Each row gets default colours and menus, flags mapped from the permission bits,
            // type-specific text and image, and finally a role derived from the flags. Any
            // failure, including a null result, stops the loop and is logged, and rows added
            // before the failure stay in the list.
            try
            {
                // Get the actual directory permissions
                Logger.Verbose("Trying to fetch directory metadata...");
                // Runs the metadata request on a worker thread so the UI stays responsive;
                // execution resumes on the captured UI context, so later changes to the bound
                // collection happen on the dispatcher.
                DriveGetDirectoryMetadataRequest request = new DriveGetDirectoryMetadataRequest(5, rootFolderID, directoryToShare);
                DriveGetDirectoryMetadataResponse response = await Task.Run(() => request.GetResponse(executor));
                Logger.Verbose("Response of request: {0}", response.ResponseString);
                // Kept in a field because the role pass below and the row defaults read its
                // CreatedBy and Permissions.
                directoryMeta = response.Result;

                // Go through all the permissions and add each of them to the existing list
                foreach (var p in directoryMeta.ExtendedPermissions)
                {
                    // Defaults assume an editable entry with every menu enabled; the type switch
                    // below overrides them for anonymous links, groups, guests and the owner.
                    PermissionDialogItem item = new PermissionDialogItem();
                    // Every row receives the same whole-directory Permissions value, not this
                    // entry's own flags.
                    item.DirectoryPermission = this.directoryMeta.Permissions;
                    item.SubheaderColor = BlackColor;
                    item.RoleContentColor = OXColor;
                    item.BarsColor = OXColor;
                    item.RoleContextMenuEnabled = true;
                    item.BarsContextMenuEnabled = true;
                    item.DetailsContextMenuEnabled = true;
                    // Each row keeps the creator id of the directory, not of this entry.
                    item.CreatedBy = directoryMeta.CreatedBy;

                    // The new design does not have all feature of the available feature the SDK explains. Following code converts the available rights to the designed bitmask
                    item.DetailedPermissionFolderViewIsChecked = (p.Folder_SeeFolder && (!p.Folder_CreateObjects && !p.Folder_CreateSubfolders && !p.Folder_Admin));
                    item.DetailedPermissionFolderCreateObjectsIsChecked = p.Folder_CreateObjects;
                    item.DetailedPermissionFolderCreateAllIsChecked = p.Folder_CreateSubfolders || p.Folder_Admin;
                    // The same rule applies to read, write and delete: "none" is ticked only if
                    // the no-permission flag is set and neither own, all nor admin is set.
                    item.DetailedPermissionReadNoneIsChecked = (p.Read_NoPermissions && (!p.Read_OwnObjects && !p.Read_AllObjects && !p.Read_Admin));
                    item.DetailedPermissionReadOwnObjectsIsChecked = p.Read_OwnObjects;
                    item.DetailedPermissionReadAllObjectsIsChecked = p.Read_AllObjects || p.Read_Admin;
                    item.DetailedPermissionWriteNoneIsChecked = (p.Modify_NoPermissions && (!p.Modify_OwnObjects && !p.Modify_AllObjects && !p.Modify_Admin));
                    item.DetailedPermissionWriteOwnObjectsIsChecked = p.Modify_OwnObjects;
                    item.DetailedPermissionWriteAllObjectsIsChecked = p.Modify_AllObjects || p.Modify_Admin;
                    item.DetailedPermissionDeleteNoneIsChecked = (p.Delete_NoPermissions && (!p.Delete_OwnObjects && !p.Delete_AllObjects && !p.Delete_Admin));
                    item.DetailedPermissionDeleteOwnObjectsIsChecked = p.Delete_OwnObjects;
                    item.DetailedPermissionDeleteAllObjectsIsChecked = p.Delete_AllObjects || p.Delete_Admin;
                    // The user box is ticked only when Admin_NoPermissions is set without
                    // Admin_ModifyPermissions, and the administrator box mirrors
                    // Admin_ModifyPermissions, so with neither flag set both boxes stay unticked.
                    item.DetailedPermissionsAdministrativeUserIsChecked = p.Admin_NoPermissions && p.Admin_ModifyPermissions == false;
                    item.DetailedPermissionsAdministrativeAdministratorIsChecked = p.Admin_ModifyPermissions;

                    // Checking which recipient we have and add that specific values to the "empty" values
                    switch (p.Type)
                    {
                        // A public link has no person to name, so the row shows a translated label
                        // as headline and the share URL as subheader, and hides its detail menu,
                        // resend entry and role caret. The role pass below still runs for it
                        // unless its Entity equals the creator, and replaces RoleContent with the
                        // derived role.
                        case RecipientType.Anonymous:
                            {
                                item.Headline = translationManager.Translate("Permission_Public_Link").ToString();
                                item.Subheader = p.ShareURL;
                                item.SubheaderColor = OXColor;
                                item.RoleContentColor = BlackColor;
                                item.RoleContextMenuEnabled = false;
                                item.DetailsContextMenuEnabled = false;
                                item.DetailsContextMenuVisibility = Visibility.Collapsed;
                                item.RoleContentColor = BlackColor;
                                item.RoleContextMenuEnabled = false;
                                item.RoleContent = translationManager.Translate("Permission_Viewer").ToString();
                                item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Link, new SolidColorBrush(Colors.LightGray));
                                item.BarsContextMenuResendVisibility = Visibility.Collapsed;
                                item.RoleContextMenuCaretVisibility = Visibility.Collapsed;

                                item.Type = RecipientType.Anonymous;
                                item.Group = false;
                                item.Entity = p.Entity;
                                item.Email = p.Contact?.Email1;
                            }
                            break;
                        // Groups show their display name and a group icon and hide the edit,
                        // resend and separator menu entries; Group is set to true so that
                        // ShareCommandInternal sends them as groups.
                        case RecipientType.Group:
                            {
                                item.Headline = p.DisplayName;
                                item.Subheader = translationManager.Translate("Permission_Group").ToString();
                                item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Group, new SolidColorBrush(Colors.LightGray));
                                item.BarsContextMenuEditVisibility = Visibility.Collapsed;
                                item.BarsContextMenuResendVisibility = Visibility.Collapsed;
                                item.BarsContextMenuSeparatorVisibility = Visibility.Collapsed;

                                // Post values
                                item.Type = RecipientType.Group;
                                item.Group = true;
                                item.Entity = p.Entity;
                                item.Email = p.Contact?.Email1;
                            }
                            break;
                        // Guests are headed by their contact e-mail, which is null when no contact
                        // is attached, and keep resend available while edit is hidden.
                        case RecipientType.Guest:
                            {
                                item.Headline = p.Contact?.Email1;
                                item.Subheader = translationManager.Translate("Permission_Guest").ToString();
                                item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                                item.BarsContextMenuEditVisibility = Visibility.Collapsed;

                                // Post values
                                item.Type = RecipientType.Guest;
                                item.Group = true;
                                item.Entity = p.Entity;
                                item.Email = p.Contact?.Email1;
                            }
                            break;
                        // Users show "Last, First" when a contact exists and the display name
                        // otherwise. Only this branch can mark a row as the owner.
                        case RecipientType.User:
                            {
                                item.Headline = p.Contact != null ? string.Format("{0}, {1}", p.Contact.LastName, p.Contact.FirstName) : p.DisplayName;
                                item.Subheader = translationManager.Translate("Permission_Internal_User").ToString();
                                // The contact image is fetched from the server and awaited inside
                                // the loop, so each user row is added only after its image
                                // arrives. If the fetch fails, the error is logged and the row
                                // keeps no image rather than the default icon.
                                if (p.Contact != null && p.Contact.Image1URL != null)
                                {
                                    // Load image
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(p.Contact.Image1URL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        item.PermissionContactImage = responseImage.RawData.LoadImage();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("Error getting image: {0}", ex.Message);
                                        Logger.Verbose(ex.StackTrace);
                                    }
                                }
                                else
                                {
                                    item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                                }
                                item.BarsContextMenuEditVisibility = Visibility.Collapsed;

                                // A user whose Entity equals a non-null CreatedBy is the owner.
                                // That row shows a fixed Owner role, has its role and bars menus
                                // disabled or hidden, and sets IsFolderOwner, which makes the
                                // detail handlers skip setRole so the Owner label stays.
                                if (this.directoryMeta.CreatedBy == p.Entity && this.directoryMeta.CreatedBy != null)
                                {
                                    item.RoleContentColor = BlackColor;
                                    item.RoleContextMenuEnabled = false;
                                    item.RoleContent = translationManager.Translate("Permission_Owner").ToString();
                                    item.BarsContextMenuVisibility = Visibility.Collapsed;
                                    item.IsFolderOwner = true;
                                    item.RoleContextMenuCaretVisibility = Visibility.Collapsed;
                                }

                                // Post values
                                item.Type = RecipientType.User;
                                item.Group = false;
                                item.Entity = p.Entity;
                                if (p.Contact != null)
                                    item.Email = p.Contact.Email1;
                            }
                            break;
                    }

                    // Setting the role, based on current bits value
                    if (this.directoryMeta.CreatedBy != p.Entity || this.directoryMeta.CreatedBy == null)
                    {
                        // Derives the role label from the mapped flags, and runs for every row
                        // except the owner. The order matters: administrator first; then Author
                        // when none of read, write or delete is "none"; then Reviewer when read
                        // and write are not "none"; otherwise Viewer. Example: read all, write
                        // all, delete none gives DeleteNone true, so the Author test fails, but
                        // read and write pass and the label is Reviewer.
                        if (item.DetailedPermissionsAdministrativeAdministratorIsChecked)
                        {
                            item.RoleContent = translationManager.Translate("Permission_Administrator").ToString();
                            item.RoleContextMenuAdministratorIsChecked = true;
                            item.RoleContextMenuViewerIsChecked = false;
                            item.RoleContextMenuReviewerIsChecked = false;
                            item.RoleContextMenuAuthorIsChecked = false;
                        }
                        else if (item.DetailedPermissionDeleteNoneIsChecked == false && item.DetailedPermissionWriteNoneIsChecked == false && item.DetailedPermissionReadNoneIsChecked == false)
                        {
                            item.RoleContent = translationManager.Translate("Permission_Author").ToString();
                            item.RoleContextMenuAuthorIsChecked = true;
                            item.RoleContextMenuViewerIsChecked = false;
                            item.RoleContextMenuReviewerIsChecked = false;
                            item.RoleContextMenuAdministratorIsChecked = false;
                        }
                        else if (item.DetailedPermissionWriteNoneIsChecked == false && item.DetailedPermissionReadNoneIsChecked == false)
                        {
                            item.RoleContent = translationManager.Translate("Permission_Reviewer").ToString();
                            item.RoleContextMenuReviewerIsChecked = true;
                            item.RoleContextMenuViewerIsChecked = false;
                            item.RoleContextMenuAuthorIsChecked = false;
                            item.RoleContextMenuAdministratorIsChecked = false;
                        }
                        else
                        {
                            item.RoleContent = translationManager.Translate("Permission_Viewer").ToString();
                            item.RoleContextMenuViewerIsChecked = true;
                            item.RoleContextMenuReviewerIsChecked = false;
                            item.RoleContextMenuAuthorIsChecked = false;
                            item.RoleContextMenuAdministratorIsChecked = false;
                        }
                    }

                    // Post value 
                    item.Entity = p.Entity;

                    // Post value
                    item.Bits = p.Bits;

                    // ...and finally add the object to the list!
                    PermissionDialogItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                // A failure here ends the fetch silently for the user; the dialog stays open with
                // whatever rows were added before it.
                Logger.Error("Error fetching directory metadata: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Open context menu when user clicks at button
        private void LabelRoleMouseUpCommandInternal(MouseButtonEventArgs args)
        {
            // Opens the role menu on a left click, but only if the selected row allows it, which
            // keeps owner and anonymous rows locked. The click can come from the role label or
            // from its caret image, and the menu is anchored to whichever element raised it.
            try
            {
                if (args.ChangedButton == MouseButton.Left && SelectedListviewItem.RoleContextMenuEnabled)
                {
                    Label label = args.Source as Label;
                    if (label != null)
                    {
                        ContextMenu cm = label.ContextMenu;
                        cm.PlacementTarget = label;
                        cm.IsOpen = true;
                    }
                    else
                    {
                        ImageAwesome image = args.Source as ImageAwesome;
                        if (image != null)
                        {
                            ContextMenu cm = image.ContextMenu;
                            cm.PlacementTarget = image;
                            cm.IsOpen = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error LabelRoleMouseUpCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Open context menu when user clicks at button
        private void ImageBarsMousUpCommandInternal(MouseButtonEventArgs args)
        {
            try
            {
                // Same pattern for the bars image that opens the options menu (edit, revoke,
                // resend), gated by the selected row's BarsContextMenuEnabled.
                if (args.ChangedButton == MouseButton.Left && SelectedListviewItem.BarsContextMenuEnabled)
                {
                    ImageAwesome image = args.Source as ImageAwesome;
                    if (image != null)
                    {
                        ContextMenu cm = image.ContextMenu;
                        cm.PlacementTarget = image;
                        cm.IsOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error ImageBarsMousUpCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Open context menu when user clicks at button
        private void LabelDetailPermissionsMouseUpCommandInternal(MouseButtonEventArgs args)
        {
            try
            {
                // Same pattern for the detailed-permission menu, gated by
                // DetailsContextMenuEnabled, which is false for anonymous link rows.
                if (args.ChangedButton == MouseButton.Left && SelectedListviewItem.DetailsContextMenuEnabled)
                {
                    Label label = args.Source as Label;
                    if (label != null)
                    {
                        ContextMenu cm = label.ContextMenu;
                        cm.PlacementTarget = label;
                        cm.IsOpen = true;
                    }
                    else
                    {
                        ImageAwesome image = args.Source as ImageAwesome;
                        if (image != null)
                        {
                            ContextMenu cm = image.ContextMenu;
                            cm.PlacementTarget = image;
                            cm.IsOpen = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error LabelDetailPermissionsMouseUpCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionFolderViewFolderClickedCommandInternal(object obj)
        {
            try
            {
                // Each detail handler ticks one choice and clears the other two in its category,
                // so every category holds exactly one choice after any click. It then relabels the
                // role unless the row is the owner, and recomputes Bits from the flags so that the
                // value sent on Share matches what is shown.
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = true;
                SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionFolderViewFolderClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionFolderCreateObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionFolderCreateObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionFolderCreateAllClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = true;
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionFolderCreateAllClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionReadNoneClickedCommandInternal(object obj)
        {
            try
            {
                // Example: an Author row (read, write and delete all) with read set to none.
                // setRole then finds ReadNone true, so both the Author and Reviewer tests fail and
                // the label becomes Viewer. Bits is recomputed afterwards.
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = true;
                SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionReadNoneClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionReadOwnObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionReadOwnObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionReadAllObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionReadAllObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionWriteNoneClickedCommandInternal(object obj)
        {
            try
            {
                // Setting write to none on an Author row leaves delete not "none" but write
                // "none", so setRole falls through to Viewer, not Reviewer.
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionWriteNoneClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionWriteOwnObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionWriteOwnObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionWriteAllObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionWriteAllObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionDeleteNoneClickedCommandInternal(object obj)
        {
            try
            {
                // Setting delete to none on an Author row keeps read and write, so setRole turns
                // it into Reviewer.
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionDeleteNoneClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionDeleteOwnObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionDeleteOwnObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionDeleteAllObjectsClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionDeleteAllObjectsClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionsAdministrativeUserClickCommandInternal(object obj)
        {
            try
            {
                // Clearing the administrator box lets setRole fall back to the read, write and
                // delete tests, so a row with every "all" box ticked becomes Author.
                SelectedListviewItem.DetailedPermissionsAdministrativeUserIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionsAdministrativeUserClickCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Change context menu value dependantly from the other detailed permissions above
        private void DetailedPermissionsAdministrativeAdministratorClickCommandInternal(object obj)
        {
            try
            {
                // The administrator box outranks all other flags in setRole, so ticking it labels
                // the row Administrator even if read, write and delete are "none".
                SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeUserIsChecked = false;
                if (!SelectedListviewItem.IsFolderOwner)
                {
                    setRole();
                }
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error DetailedPermissionsAdministrativeAdministratorClickCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // The menu line of role is changing dynamically when another role is selected
        private void setRole()
        {
            try
            {
                // Relabels SelectedListviewItem from its current detail flags using the same
                // precedence as the role pass in fetchDirectoryMetadata, and ticks exactly one
                // role menu entry. Keep the two in step, or a row's label would change as soon as
                // any detail is clicked. The folder choice plays no part in the role.
                if (SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked)
                {
                    SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Administrator").ToString();
                    SelectedListviewItem.RoleContextMenuAdministratorIsChecked = true;
                    SelectedListviewItem.RoleContextMenuViewerIsChecked = SelectedListviewItem.RoleContextMenuReviewerIsChecked = SelectedListviewItem.RoleContextMenuAuthorIsChecked = false;
                }
                else if (SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked == false
                    && SelectedListviewItem.DetailedPermissionWriteNoneIsChecked == false
                    && SelectedListviewItem.DetailedPermissionReadNoneIsChecked == false)
                {
                    SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Author").ToString();
                    SelectedListviewItem.RoleContextMenuAuthorIsChecked = true;
                    SelectedListviewItem.RoleContextMenuViewerIsChecked = SelectedListviewItem.RoleContextMenuReviewerIsChecked = SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                }
                else if (SelectedListviewItem.DetailedPermissionWriteNoneIsChecked == false
                    && SelectedListviewItem.DetailedPermissionReadNoneIsChecked == false)
                {
                    SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Reviewer").ToString();
                    SelectedListviewItem.RoleContextMenuReviewerIsChecked = true;
                    SelectedListviewItem.RoleContextMenuViewerIsChecked = SelectedListviewItem.RoleContextMenuAuthorIsChecked = SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                }
                else
                {
                    SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Viewer").ToString();
                    SelectedListviewItem.RoleContextMenuViewerIsChecked = true;
                    SelectedListviewItem.RoleContextMenuReviewerIsChecked = SelectedListviewItem.RoleContextMenuAuthorIsChecked = SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error setRole: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Role menu click event. All true fields that are set will be set to false and the selected menu will be set to true. This will influence the overview below
        private void RoleViewerClickedCommandInternal(object obj)
        {
            try
            {
                // Each role command applies a fixed preset and sets the label directly, without
                // setRole. Viewer means see the folder, read all objects, no write, no delete and
                // no admin. These flags pass setRole's tests to Viewer again, so later detail
                // clicks start from a consistent state. These commands do not check IsFolderOwner;
                // the owner is protected because its role menu is disabled.
                SelectedListviewItem.RoleContextMenuViewerIsChecked = true;
                SelectedListviewItem.RoleContextMenuReviewerIsChecked = SelectedListviewItem.RoleContextMenuAuthorIsChecked = SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = true;
                SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionsAdministrativeUserIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked = false;
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
                SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Viewer").ToString();
            }
            catch (Exception ex)
            {
                Logger.Error("Error RoleViewerClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Role menu click event. All true fields that are set will be set to false and the selected menu will be set to true. This will influence the overview below
        private void RoleReviewerClickedCommandInternal(object obj)
        {
            try
            {
                // Reviewer adds write-all to the Viewer preset and keeps delete at none, which is
                // exactly the case setRole labels Reviewer.
                SelectedListviewItem.RoleContextMenuReviewerIsChecked = true;
                SelectedListviewItem.RoleContextMenuViewerIsChecked = SelectedListviewItem.RoleContextMenuAuthorIsChecked = SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = true;
                SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionsAdministrativeUserIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked = false;
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
                SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Reviewer").ToString();
            }
            catch (Exception ex)
            {
                Logger.Error("Error RoleReviewerClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Role menu click event. All true fields that are set will be set to false and the selected menu will be set to true. This will influence the overview below
        private void RoleAuthorClickedCommandInternal(object obj)
        {
            try
            {
                // Author switches the folder choice to create-all and grants all objects for read,
                // write and delete, without admin.
                SelectedListviewItem.RoleContextMenuAuthorIsChecked = true;
                SelectedListviewItem.RoleContextMenuViewerIsChecked = SelectedListviewItem.RoleContextMenuReviewerIsChecked = SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = true;
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeUserIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked = false;
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
                SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Author").ToString();
            }
            catch (Exception ex)
            {
                Logger.Error("Error RoleAuthorClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Same preset as Author plus the administrator box, which is the flag that setRole ranks
        /// first.
        /// </summary>
        private void RoleAdministratorClickedCommandInternal(object obj)
        {
            try
            {
                SelectedListviewItem.RoleContextMenuAdministratorIsChecked = true;
                SelectedListviewItem.RoleContextMenuViewerIsChecked = SelectedListviewItem.RoleContextMenuReviewerIsChecked = SelectedListviewItem.RoleContextMenuAuthorIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderViewIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderCreateObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionFolderCreateAllIsChecked = true;
                SelectedListviewItem.DetailedPermissionReadNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionReadAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionWriteNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionWriteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionDeleteNoneIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteOwnObjectsIsChecked = false;
                SelectedListviewItem.DetailedPermissionDeleteAllObjectsIsChecked = true;
                SelectedListviewItem.DetailedPermissionsAdministrativeUserIsChecked = false;
                SelectedListviewItem.DetailedPermissionsAdministrativeAdministratorIsChecked = true;
                SelectedListviewItem.Bits = GetBits(SelectedListviewItem);
                SelectedListviewItem.RoleContent = translationManager.Translate("Permission_Administrator").ToString();
            }
            catch (Exception ex)
            {
                Logger.Error("Error RoleAdministratorClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Context menu option edit clicked command commands even. Only the sharing link window is shown to edit those values
        private void OptionsEditClickedCommandInternal(object obj)
        {
            try
            {
                // Opens the link-sharing window for the same path as a modal dialog; this dialog
                // waits until it closes and does not reload its rows afterwards. If opening fails,
                // the translated error format receives a newline and the exception message.
                SharingLinkWindow window = new SharingLinkWindow(itemToShare);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Error("Error OptionsEditClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                System.Windows.MessageBox.Show(string.Format(translationManager.Translate("Error_Sharing_Open_Link").ToString(), Environment.NewLine, ex.Message), configuration.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Context menu option revoke clicked command commands even. Only the selected listview item will be removed
        private void OptionsRevokeClickedCommandInternal(object obj)
        {
            try
            {
                // Removes the row only from the local list. Nothing is sent now: the row is left
                // out of the list that ShareCommandInternal sends.
                PermissionDialogItems.Remove(SelectedListviewItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error OptionsRevokeClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Context menu option resend clicked command commands even. Trigger sharing notify request again
        private async void OptionsResendClickedCommandInternal(object obj)
        {
            try
            {
                // Post the invite again
                Logger.Verbose("trying to resend invitation...");
                // Sends a notify request for this one entity with the current Message, right away
                // and apart from Share. A row without Entity, such as a guest added in this
                // session, makes .Value throw, and the catch only logs it, so nothing is sent.
                DriveNotifyRequest request = new DriveNotifyRequest(directoryToShare, rootFolderID, new int[1] { SelectedListviewItem.Entity.Value }, Message, 5);
                DriveNotifyResponse response = await Task.Run(() => request.GetResponse(executor));
                Logger.Verbose("Response of request: {0}", response.ResponseString);
            }
            catch (Exception ex)
            {
                Logger.Error("Error OptionsResendClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        // Main share command commands even. Contains all available values combined in a permission item and will be cast to a list. 
        private async void ShareCommandInternal(object commandParamerter)
        {
            try
            {
                // The Update directory permissions request will be filled with available values. In this case the complete view is surrounded by try catch
                Logger.Verbose("Trying to update directory metadata...");
                // Turns every row into an UpdatePermission. Rows that have an entity and are not
                // guests are sent by entity, bits and group flag; guests and rows without an
                // entity are sent as type "guest" with bits, display name and e-mail. Bits are
                // sent as stored, so an unedited fetched row sends back the server's own value.
                List<UpdatePermission> updatePermissions = new List<UpdatePermission>();
                foreach (PermissionDialogItem item in PermissionDialogItems)
                {
                    UpdatePermission up = new UpdatePermission();
                    // A guest row from the server carries an Entity but still goes down the guest
                    // branch, because the type test is applied along with the entity test.
                    if (item.Entity != null && item.Type != RecipientType.Guest)
                    {
                        up.entity = item.Entity;
                        up.bits = item.Bits;
                        up.group = item.Group;
                    }
                    else
                    {
                        up.type = "guest";
                        up.bits = item.Bits;
                        up.display_name = item.DisplayName;
                        up.email_address = item.Email;
                    }

                    updatePermissions.Add(up);
                }

                // Create and send request to the metadata and wait for response
                DriveUpdateDirectoryMetadataRequest request = new DriveUpdateDirectoryMetadataRequest(rootFolderID, directoryToShare, 5, updatePermissions, Message, SendNotificationChecked, IncludeSubfoldersChecked);
                // The request carries the root id, directory, entries, optional message and the
                // notification and subfolder flags, and is awaited on a worker thread; a failure
                // skips the sync and close steps and reaches the catch.
                DriveUpdateDirectoryMetadataResponse response = await Task.Run(() => request.GetResponse(executor));
                Logger.Verbose("Response of request: {0}", response.ResponseString);

                // All changes should be synchronized
                ISynchronizationManager synchronizationManager = IocContainer.Get<ISynchronizationManager>();
                // Synchronization is started without being awaited, so the window closes while it
                // runs.
                synchronizationManager.SynchronizeAllAsync();

                // At least close this window
                OnRequestClosing(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Error ShareCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                // The window stays open after a failed save, so the user can retry with the rows
                // unchanged. The translated error format receives a newline and the exception
                // message.
                System.Windows.MessageBox.Show(string.Format(translationManager.Translate("Error_Sharing_Save").ToString(), Environment.NewLine, ex.Message), configuration.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Cancel command commands even just cloeses the window
        private void CancelCommandInternal(object commandParamerter)
        {
            try
            {
                // Raising the closing request is the only action; no changes are sent.
                OnRequestClosing(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Error  CancelCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                System.Windows.MessageBox.Show(string.Format(translationManager.Translate("Error_Sharing_Close").ToString(), Environment.NewLine, ex.Message), configuration.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Add a new participant even. Use the autocomplete values chosen. If a failure occurs, use the entered text from the user instead
        private async void KeyEnterCommandInternal(object commandParameter)
        {
            try
            {
                // Adds the chosen or typed recipient. It continues when a search result is
                // selected, or when nothing is selected but guests may be invited; otherwise it
                // shows a warning. A duplicate check comes first: a selected result matches a row
                // by user id, e-mail, id string when UserID is int.MinValue, or name on
                // entity-less rows, and typed text matches an entity-less row's headline.
                // SingleOrDefault throws if two rows match, and the catch then only logs.
                Logger.Verbose("Trying to add user to permission list...");
                // Local variable recipient shall be used for transfering selected item (either group or user)
                Recipient recipient = SelectedItem;

                // If guests can be invited and selected guest autocomplete is null, the valuey has to be taken by hand
                if (recipient != null || (this.canInviteGuests && recipient == null))
                {
                    // Check for duplicates, first get a value from the list, depending from eitehr guest or recipient
                    PermissionDialogItem pi = PermissionDialogItems.SingleOrDefault(x => ((SelectedItem != null && recipient.UserID != null && x.Entity == recipient.UserID)
                        || (SelectedItem != null && x.Email == recipient.Email)
                        || (SelectedItem != null && x.Entity.ToString() == recipient.ID && recipient.UserID == int.MinValue)
                        || (SelectedItem != null && x.Entity == null && (x.Headline == string.Format("{0}, {1}", recipient.LastName, recipient.FirstName) || x.Headline == string.Format("{0}", recipient.DisplayName)))
                        || (SelectedItem == null && x.Entity == null && x.Headline == string.Format("{0}", AutoCompleteContent))));

                    // ...next if the value is still null, it is either a group or a guest which is not allowed. So add the value to our list
                    if (pi == null)
                    {
                        // Variable item is of type PermissionDialogItem and shall be used 
                        PermissionDialogItem item = new PermissionDialogItem();

                        // Post values
                        item.BarsColor = OXColor;
                        // A new row starts as Author: create-all on the folder, all objects for
                        // read, write and delete, user-level admin, and no entity until a branch
                        // below assigns one.
                        item.BarsContextMenuEnabled = true;
                        item.BarsContextMenuEditVisibility = Visibility.Visible;
                        item.BarsContextMenuEditVisibility = Visibility.Collapsed;
                        item.BarsContextMenuResendVisibility = Visibility.Collapsed;
                        item.BarsContextMenuSeparatorVisibility = Visibility.Collapsed;
                        item.DetailsContextMenuEnabled = true;
                        item.DetailsContextMenuVisibility = Visibility.Visible;
                        item.DetailedPermissionFolderCreateAllIsChecked = true;
                        item.DetailedPermissionReadAllObjectsIsChecked = true;
                        item.DetailedPermissionWriteAllObjectsIsChecked = true;
                        item.DetailedPermissionDeleteAllObjectsIsChecked = true;
                        item.DetailedPermissionsAdministrativeUserIsChecked = true;
                        item.SubheaderColor = BlackColor;
                        item.RoleContentColor = OXColor;
                        item.RoleContent = translationManager.Translate("Permission_Author").ToString();
                        item.RoleContextMenuAuthorIsChecked = true;
                        item.RoleContextMenuEnabled = true;
                        item.RoleContextMenuVisibility = Visibility.Visible;
                        item.Entity = null;

                        // A selected result with a UserID is an internal user or a group,
                        // depending on recipient.User; everything else, whether typed text alone
                        // or a result with no UserID, is treated as a guest.
                        if (recipient != null && recipient.UserID != null)
                        {
                            if (recipient.User)
                            {
                                item.Headline = string.Format("{0}, {1}", recipient.LastName, recipient.FirstName);
                                item.Subheader = translationManager.Translate("Permission_Internal_User").ToString();
                                if (recipient.ImageURL != null)
                                {
                                    // Load image
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(recipient.ImageURL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        item.PermissionContactImage = responseImage.RawData.LoadImage();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("Error getting contact image: {0}", ex.Message);
                                        Logger.Verbose(ex.StackTrace);
                                    }
                                }
                                else
                                {
                                    item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                                }
                                item.Entity = recipient.UserID;
                                item.Type = RecipientType.User;
                                item.Group = false;
                            }
                            else
                            {
                                item.Headline = string.Format("{0}", recipient.DisplayName);
                                item.Subheader = translationManager.Translate("Permission_Group").ToString();
                                item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Group, new SolidColorBrush(Colors.LightGray));
                                // A group's entity is parsed from its string ID; a non-numeric ID
                                // throws FormatException, and the outer catch logs it without
                                // adding a row.
                                item.Entity = Convert.ToInt32(recipient.ID);
                                item.Type = RecipientType.Group;
                                item.Group = true;
                            }
                        }
                        else
                        {
                            // Pressing Enter with nothing selected and an empty text box adds
                            // nothing and leaves the fields as they are.
                            if (recipient == null && string.IsNullOrEmpty(autoCompleteContent))
                            {
                                return;
                            }
                            // Check here for email, because searchprovider does not have updated the listview yet
                            Logger.Verbose("Checking if email already exists in case search provider has not finished...");
                            // A second e-mail check against the typed text, because the search
                            // provider may not have caught up yet. If a row already has this
                            // e-mail, the input is cleared and nothing is added.
                            if (PermissionDialogItems.All(x => x.Email != autoCompleteContent))
                            {
                                Logger.Verbose("Email does not exist, adding guest...");
                                // Post values
                                item.Headline = (!string.IsNullOrEmpty(autoCompleteContent))
                                    ? autoCompleteContent
                                    : recipient.Email;
                                item.Subheader = translationManager.Translate("Permission_Guest").ToString();
                                item.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                                item.Type = RecipientType.Guest;

                                // Email and display name are taken from the recipient or the entered text
                                item.Email = (recipient != null && !string.IsNullOrEmpty(recipient.Email)) ? recipient.Email : autoCompleteContent;
                                // Typed text wins over the selected result's e-mail for headline
                                // and display name, while the e-mail field prefers the recipient's
                                // e-mail and falls back to the typed text. Example: selecting a
                                // result with e-mail a@b while the box still shows "a" gives
                                // headline "a" and e-mail a@b.
                                item.DisplayName = (!string.IsNullOrEmpty(autoCompleteContent))
                                    ? autoCompleteContent
                                    : recipient.Email;
                            }
                            else
                            {
                                Logger.Verbose("\"{0}\" already exists, not adding guest", autoCompleteContent);
                                //Reset
                                this.SelectedItem = null;
                                // Clears the selection and text before the early return, so the
                                // duplicate input does not linger in the box.
                                this.AutoCompleteContent = string.Empty;
                                return;
                            }
                        }

                        // The new row's Bits is this fixed constant, not a value computed by
                        // GetBits from the flags above. It is sent as-is on Share unless a later
                        // role or detail click recomputes it.
                        item.Bits = 4227332;
                        PermissionDialogItems.Add(item);
                    }

                    // Reset textbox value
                    this.SelectedItem = null;
                    // Runs both after an add and after the duplicate check found a matching row,
                    // so the text box is always emptied in either case.
                    this.AutoCompleteContent = string.Empty;
                }
                else
                {
                    // Reached only when nothing is selected and the remote settings do not allow
                    // guests, including when no settings were cached.
                    Logger.Verbose("It is not allowed to add guests");
                    System.Windows.MessageBox.Show(translationManager.Translate("Sharing_No_Guests").ToString(), configuration.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error KeyEnterCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        private void MouseDblClickCommandInternal(object commandParameter)
        {
            try
            {
                // A double click on a search result takes the same path as Enter. The awaited work
                // inside KeyEnterCommandInternal catches its own errors, so this catch only sees
                // failures that occur before its first await.
                KeyEnterCommandInternal(commandParameter);
            }
            catch (Exception ex)
            {
                Logger.Error("Error MouseDblClickCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        private void QuestionCommandInternal(object commandParameter)
        {
        }

        // Calculate the bits of folder permissions
        private long GetBits(PermissionDialogItem item)
        {
            // Copies the fourteen dialog flags into a new Permission and returns the Bits it
            // produces. Only these flags are set, so a fetched *_Admin flag that showed as an
            // "all" box comes back as CreateSubfolders or AllObjects once a row is recomputed. If
            // copying throws, the Bits of the partly filled Permission is still returned.
            Permission current_rights = new Permission();
            try
            {
                // The folder "all" box maps to Folder_CreateSubfolders only.
                current_rights.Folder_SeeFolder = item.DetailedPermissionFolderViewIsChecked;
                current_rights.Folder_CreateObjects = item.DetailedPermissionFolderCreateObjectsIsChecked;
                current_rights.Folder_CreateSubfolders = item.DetailedPermissionFolderCreateAllIsChecked;
                current_rights.Read_NoPermissions = item.DetailedPermissionReadNoneIsChecked;
                current_rights.Read_OwnObjects = item.DetailedPermissionReadOwnObjectsIsChecked;
                current_rights.Read_AllObjects = item.DetailedPermissionReadAllObjectsIsChecked;
                current_rights.Modify_NoPermissions = item.DetailedPermissionWriteNoneIsChecked;
                current_rights.Modify_OwnObjects = item.DetailedPermissionWriteOwnObjectsIsChecked;
                current_rights.Modify_AllObjects = item.DetailedPermissionWriteAllObjectsIsChecked;
                current_rights.Delete_NoPermissions = item.DetailedPermissionDeleteNoneIsChecked;
                current_rights.Delete_OwnObjects = item.DetailedPermissionDeleteOwnObjectsIsChecked;
                current_rights.Delete_AllObjects = item.DetailedPermissionDeleteAllObjectsIsChecked;
                current_rights.Admin_NoPermissions = item.DetailedPermissionsAdministrativeUserIsChecked;
                current_rights.Admin_ModifyPermissions = item.DetailedPermissionsAdministrativeAdministratorIsChecked;
            }
            catch (Exception ex)
            {
                Logger.Error("Error GetBits: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
            // The Permission type derives this value from the flags set above; this method adds no
            // bits of its own.
            return current_rights.Bits;
        }

        #endregion Private methods
    }
}
