/*
 * Backs a WPF dialog that shows who can access one synced file and lets the user add, re-role,
 * remove or re-notify recipients before saving. The constructor resolves the local file, its root
 * folder mapping, an executor and cached remote settings. It then starts an asynchronous metadata
 * fetch that turns each existing permission into a PermissionDialogItem. Enter or a double click
 * adds recipients from the search provider or from typed text, and context-menu commands edit the
 * selected row. The share command sends the whole list back in one update request, starts a
 * synchronization and closes the window. PermissionDialogItems is the shared state that every
 * command reads or edits.
 */
namespace ZenneNor.CyleVel.UI.ViewModel {
    using Microsoft.Practices.Prism.Commands;
    using ZenneNor.CyleVel.Configuration;
    using ZenneNor.CyleVel.Core.RemoteSettings;
    using ZenneNor.CyleVel.i18n;
    using ZenneNor.CyleVel.Resources.Intellibox;
    using ZenneNor.CyleVel.UI.Theming;
    using ZenneNor.CyleVel.UI.View;
    using ZenneNor.Public.Ajax;
    using ZenneNor.Public.Ajax.Contacts;
    using ZenneNor.Public.Ajax.Drive;
    using ZenneNor.Public.Ajax.Image;
    using ZenneNor.Public.Ajax.InfoStore;
    using ZenneNor.PublicUI.WPF.MVVM;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.FileSystem.Util;
    using ZenneNor.CyleVel.Core.Requests;
    using System.Windows.Controls;
    using FontAwesome.WPF;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// View model for <see cref="SharingInviteFileWindow"/> (MVVM).
    /// </summary>
    public class SharingInviteFileWindowViewModel : ViewModel {
        #region Members

        /// <summary>
        /// Flag indicates if internal users and groups can be invited
        /// </summary>
        readonly bool canInviteUsersAndGroups;

        /// <summary>
        /// Flag indicates if guests can be invited
        /// </summary>
        readonly bool canInviteGuests;

        /// <summary>
        /// The current application configuration.
        /// </summary>
        private readonly IConfiguration configuration;

        /// <summary>
        /// The current executor.
        /// </summary>
        private readonly Executor executor;

        /// <summary>
        /// The <see cref="CyleVelFile"/> file.
        /// </summary>
        private readonly CyleVelFile file;

        /// <summary>
        /// File to share
        /// </summary>
        private readonly FileVersionWithPath fileToShare;

        /// <summary>
        /// The item (file or folder) to share.
        /// </summary>
        private readonly string itemToShare;

        /// <summary>
        /// Remote capabilities
        /// </summary>
        private readonly IRemoteSettings remoteSettings;

        /// <summary>
        /// Save the rootFolderID for later
        /// </summary>
        private readonly string rootFolderID;

        /// <summary>
        /// The current <see cref="ITranslationManager"/>.
        /// </summary>
        private readonly ITranslationManager translationManager;

        /// <summary>
        /// Raw text in the recipient box. When no recipient is selected, KeyEnterCommandInternal
        /// treats it as a guest's e-mail and headline, and clears it after each handled Enter.
        /// </summary>
        private string autoCompleteContent;

        /// <summary>
        /// This and the other command fields are built on the first read of their property and then
        /// reused, so the view always binds to one instance per command.
        /// </summary>
        private ICommand cancelCommand;

        /// <summary>
        /// The directory meta
        /// </summary>
        private DriveMeta directoryMeta;

        /// <summary>
        /// The file meta
        /// </summary>
        private FileMeta fileMeta;

        /// <summary>
        /// Backs the mouse-up handler for a row's bars icon, which opens that icon's context menu.
        /// </summary>
        private DelegateCommand<MouseButtonEventArgs> imageBarsMouseUpCommandWithEventArgs;

        private bool includeSubfoldersChecked;

        /// <summary>
        /// Its handler, KeyEnterCommandInternal, is also called directly on double click, so both
        /// gestures add recipients the same way.
        /// </summary>
        private ICommand keyEnterCommand;

        /// <summary>
        /// Backs the mouse-up handler for a row's role label or role icon, which opens the role
        /// context menu.
        /// </summary>
        private DelegateCommand<MouseButtonEventArgs> labelRoleMouseUpCommandWithEventArgs;

        /// <summary>
        /// Searchprovider message 
        /// </summary>
        private string message;

        /// <summary>
        /// The mouse dbl click command
        /// </summary>
        private ICommand mouseDblClickCommand;

        /// <summary>
        /// Edit opens the link window, revoke removes the selected row from the list, and resend
        /// sends a notification for the selected row's entity.
        /// </summary>
        private ICommand optionsEditClickedCommand;

        private ICommand optionsResendClickedCommand;

        private ICommand optionsRevokeClickedCommand;

        /// <summary>
        /// Rows shown in the dialog, one per recipient. fetchFileMetadata and
        /// KeyEnterCommandInternal fill it, the revoke option prunes it, and ShareCommandInternal
        /// reads it in order to build the update request. It is created only in the constructor's
        /// item branch.
        /// </summary>
        private ObservableCollection<PermissionDialogItem> permissionDialogItems;

        private ICommand questionCommand;

        /// <summary>
        /// All role commands act on SelectedListviewItem, not on an element passed with the
        /// command.
        /// </summary>
        private ICommand roleAdministratorClickedCommand;

        private ICommand roleAuthorClickedCommand;

        /// <summary>
        /// The searchprovider role content
        /// </summary>
        private string roleContent;

        private ICommand roleReviewerClickedCommand;

        private ICommand roleViewerClickedCommand;

        /// <summary>
        /// Row painter for the autocomplete list; RowColorizer sets both of its brushes to white.
        /// </summary>
        private FeserWard.Controls.IntelliboxAlternateRowColorizer rowColorizer;

        /// <summary>
        /// SearchProvider for recipients
        /// </summary>
        private SearchProvider searchProviderRecipients;

        /// <summary>
        /// Recipient picked in the autocomplete. Null means the user has only typed text.
        /// </summary>
        private Recipient selectedItem;

        /// <summary>
        /// Passed unchanged to DriveUpdateFileMetadataRequest by ShareCommandInternal.
        /// </summary>
        private bool sendNotificationChecked;

        private ICommand shareCommand;

        /// <summary>
        /// The black color
        /// </summary>
        private readonly Brush BlackColor = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// The back ground color for the header
        /// </summary>
        private readonly Brush OXColor = new SolidColorBrush(Color.FromArgb(255, 60, 115, 170));

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SharingInviteFileWindowViewModel"/> class.
        /// </summary>
        /// <param name="ItemToShare">The item (file or directory) to share.</param>        
        public SharingInviteFileWindowViewModel(string ItemToShare) {
            // Every step below sits in one try block. A failure, such as File.GetAttributes
            // throwing for a path that does not exist, is logged, and the constructor returns
            // normally. Any readonly field not yet set stays null or false.
            try {
                Logger.Verbose("Entering sharing invite file dialog...");
                this.itemToShare = ItemToShare;

                // Get instances of these singeltons via IOC
                this.translationManager = IocContainer.Get<ITranslationManager>();
                this.configuration = IocContainer.Get<IConfiguration>();

                FolderMapping rootFolder = null;
                this.fileToShare = null;

                #region Get file and root folder

                // A null or empty path skips all loading. The dialog then has no executor and no
                // settings, and PermissionDialogItems is null.
                if (!string.IsNullOrEmpty(this.itemToShare)) {
                    Logger.Verbose("Determing if \"{0}\" is a file or a directory...", this.itemToShare);
                    // Attributes are read from disk, so the path must exist locally. A directory
                    // takes the else branch, which only logs an error and leaves file and
                    // fileToShare null.
                    var itemAttributes = File.GetAttributes(this.itemToShare);
                    if (!itemAttributes.HasFlag(FileAttributes.Directory)) {
                        Logger.Verbose("\"{0}\" is a file...", this.itemToShare);

                        Logger.Verbose("Getting CyleVelFile...");
                        // Looks the file up in the repository by its full local path. A miss is
                        // only logged here.
                        this.file = IocContainer.Get<ICyleVelFileRepository>().FindByFullName(this.itemToShare);
                        if (this.file != null) {
                            Logger.Verbose("CyleVelFile found...");
                        } else {
                            Logger.Error("CyleVelFile not found...");
                        }

                        Logger.Verbose("Getting rootfolder...");
                        // Finds the synced root mapping. Its account, remote folder id and link id
                        // feed the executor, rootFolderID and remote settings below.
                        rootFolder = DirectoryManager.Instance.GetRootFolderForItem(this.file);
                        if (rootFolder != null) {
                            Logger.Verbose("Rootfolder found. Local folder path is \"{0}\"", rootFolder.LocalFolderPath);
                        } else {
                            Logger.Error("Rootfolder not found...");
                        }

                        Logger.Verbose("Getting file version with path...");
                        // Converts the local file to its Client-type version with path. Every
                        // Drive request in this class sends this value to identify the file.
                        fileToShare = this.file.ToFileVersionWithPath(CyleVelFileExtension.FileVersionType.Client);
                        if (fileToShare != null) {
                            Logger.Verbose("File version found. Path: \"{0}\" Checksum: \"{1}\"", this.fileToShare.Path, this.fileToShare.Checksum);
                        } else {
                            Logger.Error("File version not found");
                        }

                    } else {
                        Logger.Error("\"{0}\" seems to not to be a file. {1} not file attribute.", this.itemToShare, itemAttributes.ToString());
                    }

                    Logger.Verbose("Getting executor...");
                    // Asks the connection manager for an executor tied to the root folder's
                    // account. Every request below and in the commands runs through it.
                    this.executor = IocContainer.Get<IConnectionManager>().GetExecutor(rootFolder.Account, true);
                    if (executor == null) {
                        Logger.Error("Executor not found...");
                    }

                    // Kept for the metadata, notify and update requests, which all send it
                    // together with fileToShare.
                    this.rootFolderID = rootFolder.RemoteFolderId;

                    Logger.Verbose("Getting remotesettings from cache for {0}", rootFolder.ShortDescription);
                    // Remote settings are read from the global cache, keyed by the mapping's
                    // LinkID, rather than fetched here.
                    this.remoteSettings = Globals.RemoteCapabilities[rootFolder.LinkID];
                    if (this.remoteSettings != null) {
                        // These two flags gate the search provider and KeyEnterCommandInternal.
                        // When no settings come back, both keep their default of false: the search
                        // provider is then built with false for both, and typed text without a
                        // selected recipient is refused.
                        this.canInviteUsersAndGroups = this.remoteSettings.CanInviteUsersAndGroups;
                        this.canInviteGuests = this.remoteSettings.CanInviteGuests;
                    }
                    Logger.Verbose(remoteSettings != null ? "Remotesettings found..." : "No remotesettings found...");

                    #region Fetch the files metadata

                    // Created before the fetch starts, so the view has a list to bind to and
                    // fetched rows have somewhere to go.
                    this.permissionDialogItems = new ObservableCollection<PermissionDialogItem>();

                    Logger.Verbose("Trying to fetch Metadata");

                    // fetchFileMetadata is async void, so the constructor returns at its first
                    // await. Existing permissions then appear as rows are added later.
                    if (fileToShare!=null)
                        fetchFileMetadata(fileToShare);

                    #endregion
                } else {
                    Logger.Error("Item to share is null or empty, can not invite people...");
                }

                #endregion
            } catch (Exception ex) {
                // Only the message and the stack trace are logged; the code that created the view
                // model gets no signal that construction failed.
                Logger.Error("Error SharingInviteFileWindowViewModel: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the icon logo.
        /// </summary>
        /// <value>
        /// The icon logo.
        /// </value>
        public ImageSource IconLogo {
            get {
                // Resolved from the container on every read rather than cached in a field.
                return IocContainer.Get<IIconTheme>().CyleVelLogo;
            }
        }

        /// <summary>
        /// Gets the title main window.
        /// </summary>
        /// <value>
        /// The "Share" title text.
        /// </value>
        public string TitleMainWindow {
            get {
                // Joins the application name and the translated share label with " - ". For
                // example, "App" and "Share" give "App - Share".
                return string.Format("{0} - {1}", this.configuration.ApplicationName, this.translationManager.Translate("ShellExtension_Context_Share"));
            }
        }

        /// <summary>
        /// Gets the title text naming the item to share.
        /// </summary>
        public string TitleText {
            get {
                // Builds the title as the translated share label followed by the full path in
                // quotes, then shortens long results so the header fits.
                if (!string.IsNullOrEmpty(this.itemToShare)) {
                    var shareText = string.Empty;
                    Size shareTextSize = new Size();

                    shareText = string.Format("{0} \"{1}\"", this.translationManager.Translate("Misc_Btn_Share"), this.itemToShare);
                    // Measures the text's width with VMTools. Text wider than 580 is shortened
                    // with a target of 560, which leaves a margin below the threshold. For
                    // example, a width of 700 is shortened, while a width of 575 is kept as is.
                    shareTextSize = VMTools.MeasureString(shareText);

                    if (shareTextSize.Width > 580) {
                        shareText = VMTools.ShortenString(shareText, 560);
                    }

                    return shareText;
                } else {
                    // Throws instead of returning an empty string, so the exception reaches
                    // whatever reads this property when no item path was given.
                    throw new Exception("Error getting title text for window. No file selected.");
                }
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message {
            get {
                return this.message;
            }
            set {
                // Message is the note sent with the update request in ShareCommandInternal and
                // with the resend notification.
                this.message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Gets or sets the search provider for recipients.
        /// </summary>
        /// <value>
        /// The search provider recipients.
        /// </value>
        public SearchProvider SearchProviderRecipients {
            get {
                // Built lazily on first read, which comes after the constructor has set the invite
                // flags and the executor it copies. Later reads return the same provider.
                if (this.searchProviderRecipients == null) {
                    this.searchProviderRecipients = new SearchProvider(canInviteUsersAndGroups, canInviteGuests);
                    this.searchProviderRecipients.Executor = this.executor;
                }
                return this.searchProviderRecipients;
            }
        }

        /// <summary>
        /// Gets the row colorizer.
        /// </summary>
        /// <value>
        /// The row colorizer.
        /// </value>
        public FeserWard.Controls.IntelliboxAlternateRowColorizer RowColorizer {
            get {
                if (this.rowColorizer == null) {
                    // Odd and even rows get the same white brush, so the autocomplete list shows
                    // no alternating color.
                    this.rowColorizer = new FeserWard.Controls.IntelliboxAlternateRowColorizer();
                    this.rowColorizer.OddRowBrush = new SolidColorBrush(Colors.White);
                    this.rowColorizer.EvenRowBrush = new SolidColorBrush(Colors.White);
                }
                return this.rowColorizer;
            }
        }

        /// <summary>
        /// Gets or sets the selected listview item.
        /// </summary>
        /// <value>
        /// The selected listview item.
        /// </value>
        public PermissionDialogItem SelectedListviewItem { get; set; }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public Recipient SelectedItem {
            get {
                return this.selectedItem;
            }
            set {
                // Raising the change notification lets the view follow KeyEnterCommandInternal
                // when it resets the selection to null.
                this.selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets or sets the permission dialog items.
        /// </summary>
        /// <value>
        /// The permission dialog items.
        /// </value>
        public ObservableCollection<PermissionDialogItem> PermissionDialogItems {
            get {
                return this.permissionDialogItems;
            }
            set {
                // Replacing the collection notifies the view. fetchFileMetadata and
                // KeyEnterCommandInternal add to whatever instance this property currently holds.
                this.permissionDialogItems = value;
                OnPropertyChanged("PermissionDialogItems");
            }
        }

        /// <summary>
        /// Gets or sets the content of the auto complete.
        /// </summary>
        /// <value>
        /// The content of the auto complete.
        /// </value>
        public string AutoCompleteContent {
            get {
                return this.autoCompleteContent;
            }
            set {
                // Raises the change notification so bound controls see the clearing done after
                // Enter.
                this.autoCompleteContent = value;
                OnPropertyChanged("AutoCompleteContent");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [send notification checked].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [send notification checked]; otherwise, <c>false</c>.
        /// </value>
        public bool SendNotificationChecked {
            get {
                return this.sendNotificationChecked;
            }
            set {
                this.sendNotificationChecked = value;
                OnPropertyChanged("SendNotificationChecked");
            }
        }

        /// <summary>
        /// Gets the share command.
        /// </summary>
        /// <value>
        /// The share command.
        /// </value>
        public ICommand ShareCommand {
            get {
                return this.shareCommand ?? (this.shareCommand = new RelayCommand(ShareCommandInternal));
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand {
            get {
                return this.cancelCommand ?? (this.cancelCommand = new RelayCommand(CancelCommandInternal));
            }
        }

        /// <summary>
        /// Gets the key enter command.
        /// </summary>
        /// <value>
        /// The key enter command.
        /// </value>
        public ICommand KeyEnterCommand {
            get {
                return this.keyEnterCommand ?? (this.keyEnterCommand = new RelayCommand(KeyEnterCommandInternal));
            }
        }

        /// <summary>
        /// Gets the mouse dbl click command.
        /// </summary>
        /// <value>
        /// The mouse dbl click command.
        /// </value>
        public ICommand MouseDblClickCommand {
            get {
                // Double click reuses the Enter handler to add the highlighted recipient.
                return this.mouseDblClickCommand ?? (this.mouseDblClickCommand = new RelayCommand(MouseDblClickCommandInternal));
            }
        }

        /// <summary>
        /// Gets the question command.
        /// </summary>
        /// <value>
        /// The question command.
        /// </value>
        public ICommand QuestionCommand {
            get {
                // The handler has an empty body, so running this command does nothing.
                return this.questionCommand ?? (this.questionCommand = new RelayCommand(QuestionCommandInternal));
            }
        }

        /// <summary>
        /// Gets the role viewer clicked command.
        /// </summary>
        /// <value>
        /// The role viewer clicked command.
        /// </value>
        public ICommand RoleViewerClickedCommand {
            get {
                return this.roleViewerClickedCommand ?? (this.roleViewerClickedCommand = new RelayCommand(RoleViewerClickedCommandInternal));
            }
        }

        /// <summary>
        /// Gets the label role mouse up command.
        /// </summary>
        /// <value>
        /// The label role mouse up command.
        /// </value>
        public DelegateCommand<MouseButtonEventArgs> LabelRoleMouseUpCommandWithEventArgs {
            get {
                // The Prism DelegateCommand is typed on MouseButtonEventArgs, so the handler
                // receives the pressed button and the element that raised the event.
                return this.labelRoleMouseUpCommandWithEventArgs ?? (this.labelRoleMouseUpCommandWithEventArgs = new DelegateCommand<MouseButtonEventArgs>(LabelRoleMouseUpCommandInternal));
            }
        }

        /// <summary>
        /// Gets the image bars mouse up command.
        /// </summary>
        /// <value>
        /// The image bars mouse up command.
        /// </value>
        public DelegateCommand<MouseButtonEventArgs> ImageBarsMouseUpCommandWithEventArgs {
            get {
                // Same lazy pattern as above, routed to ImageBarsMousUpCommandInternal.
                return this.imageBarsMouseUpCommandWithEventArgs ?? (this.imageBarsMouseUpCommandWithEventArgs = new DelegateCommand<MouseButtonEventArgs>(ImageBarsMousUpCommandInternal));
            }
        }

        /// <summary>
        /// Gets the role reviewer clicked command.
        /// </summary>
        /// <value>
        /// The role reviewer clicked command.
        /// </value>
        public ICommand RoleReviewerClickedCommand {
            get {
                return this.roleReviewerClickedCommand ?? (this.roleReviewerClickedCommand = new RelayCommand(RoleReviewerClickedCommandInternal));
            }
        }

        /// <summary>
        /// Gets the role author clicked command.
        /// </summary>
        /// <value>
        /// The role author clicked command.
        /// </value>
        public ICommand RoleAuthorClickedCommand {
            get {
                return this.roleAuthorClickedCommand ?? (this.roleAuthorClickedCommand = new RelayCommand(RoleAuthorClickedCommandInternal));
            }
        }

        /// <summary>
        /// Gets the role administrator clicked command.
        /// </summary>
        /// <value>
        /// The role administrator clicked command.
        /// </value>
        public ICommand RoleAdministratorClickedCommand {
            get {
                return this.roleAdministratorClickedCommand ?? (this.roleAdministratorClickedCommand = new RelayCommand(RoleAdministratorClickedCommandInternal));
            }
        }

        /// <summary>
        /// Gets the options edit clicked command.
        /// </summary>
        /// <value>
        /// The options edit clicked command.
        /// </value>
        public ICommand OptionsEditClickedCommand {
            get {
                return this.optionsEditClickedCommand ?? (this.optionsEditClickedCommand = new RelayCommand(OptionsEditClickedCommandInternal));
            }
        }

        /// <summary>
        /// Gets the options revoke clicked command.
        /// </summary>
        /// <value>
        /// The options revoke clicked command.
        /// </value>
        public ICommand OptionsRevokeClickedCommand {
            get {
                return this.optionsRevokeClickedCommand ?? (this.optionsRevokeClickedCommand = new RelayCommand(OptionsRevokeClickedCommandInternal));
            }
        }

        /// <summary>
        /// Gets the options resend clicked command.
        /// </summary>
        /// <value>
        /// The options resend clicked command.
        /// </value>
        public ICommand OptionsResendClickedCommand {
            get {
                return this.optionsResendClickedCommand ?? (this.optionsResendClickedCommand = new RelayCommand(OptionsResendClickedCommandInternal));
            }
        }

        #endregion

        #region Member methods

        /// <summary>
        /// Fetches the file metadata.
        /// </summary>
        private async void fetchFileMetadata(FileVersionWithPath fileToShare) {
            // The request and the whole loop are guarded together. A failed request or a null
            // result logs an error and keeps any rows already added.
            try {
                Logger.Verbose("Trying to fetch file metadata...");
                // Builds the metadata request from the root folder id and the file version
                // resolved in the constructor.
                DriveGetFileMetadataRequest request = new DriveGetFileMetadataRequest(5, this.rootFolderID, fileToShare);
                // The blocking GetResponse runs on a thread-pool thread. The await resumes on the
                // captured context, so when the constructor ran on the UI thread, the rows below
                // are added there.
                DriveGetFileMetadataResponse getMetaDataResponse = await Task.Run(() => request.GetResponse(this.executor));
                Logger.Verbose("Response of request: {0}", getMetaDataResponse.ResponseString);

                this.fileMeta = getMetaDataResponse.Result;

                // Creates one row per extended permission. Each row starts from shared defaults:
                // black subheader, colored role text and bars, both menus enabled, and the author
                // and administrator entries hidden. The type switch then overrides these defaults.
                foreach (ExtendedObjectPermission newExtendedObjectPermission in this.fileMeta.ExtendedObjectPermissions) {
                    PermissionDialogItem dialogItem = new PermissionDialogItem();
                    // Every row gets the file-level ObjectPermissions, not just its own entry.
                    dialogItem.FileObjectPermission = this.fileMeta.ObjectPermissions;
                    dialogItem.SubheaderColor = this.BlackColor;
                    dialogItem.RoleContentColor = this.OXColor;
                    dialogItem.BarsColor = this.OXColor;
                    dialogItem.RoleContextMenuEnabled = true;
                    dialogItem.BarsContextMenuEnabled = true;
                    dialogItem.RoleContextMenuAuthorVisibility = System.Windows.Visibility.Collapsed;
                    dialogItem.RoleContextMenuAdministratorVisibility = System.Windows.Visibility.Collapsed;

                    // Types other than the four handled here keep only the defaults, with no
                    // headline, entity or type, but the row is still added.
                    switch (newExtendedObjectPermission.Type) {
                        // A public link row shows the share URL as its subheader, disables its
                        // role menu, and hides the resend entry and the role caret.
                        case RecipientType.Anonymous:
                            dialogItem.Headline = this.translationManager.Translate("Permission_Public_Link").ToString();
                            dialogItem.Subheader = newExtendedObjectPermission.ShareURL;
                            dialogItem.SubheaderColor = this.OXColor;
                            dialogItem.RoleContentColor = this.BlackColor;
                            dialogItem.RoleContextMenuEnabled = false;
                            dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Link, new SolidColorBrush(Colors.LightGray));
                            dialogItem.BarsContextMenuResendVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.RoleContextMenuCaretVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.Type = RecipientType.Anonymous;
                            dialogItem.Group = false;
                            dialogItem.Entity = newExtendedObjectPermission.Entity;
                            dialogItem.Email = newExtendedObjectPermission.Contact?.Email1;
                            break;
                        // Groups hide the edit, resend and separator entries of the bars menu.
                        // Group = true is what ShareCommandInternal sends as the group flag.
                        case RecipientType.Group:
                            dialogItem.Headline = newExtendedObjectPermission.DisplayName;
                            dialogItem.Subheader = this.translationManager.Translate("Permission_Group").ToString();
                            dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Users, new SolidColorBrush(Colors.LightGray));
                            dialogItem.BarsContextMenuEditVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.BarsContextMenuResendVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.BarsContextMenuSeparatorVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.Type = RecipientType.Group;
                            dialogItem.Group = true;
                            dialogItem.Entity = newExtendedObjectPermission.Entity;
                            if (newExtendedObjectPermission.Contact != null)
                                dialogItem.Email = newExtendedObjectPermission.Contact.Email1;
                            break;
                        // Guests are headed by their contact e-mail and hide only the edit entry,
                        // so resend stays available.
                        case RecipientType.Guest:
                            dialogItem.Headline = newExtendedObjectPermission.Contact?.Email1;
                            dialogItem.Subheader = this.translationManager.Translate("Permission_Guest").ToString();
                            dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                            dialogItem.BarsContextMenuEditVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.Type = RecipientType.Guest;
                            dialogItem.Group = false;
                            dialogItem.Entity = newExtendedObjectPermission.Entity;
                            dialogItem.Email = newExtendedObjectPermission.Contact?.Email1;
                            break;
                        case RecipientType.User:
                            // Users show "LastName, FirstName" when contact data exists, and the
                            // display name otherwise.
                            dialogItem.Headline = newExtendedObjectPermission.Contact != null ? string.Format("{0}, {1}", newExtendedObjectPermission.Contact.LastName, newExtendedObjectPermission.Contact.FirstName) : newExtendedObjectPermission.DisplayName;
                            dialogItem.Subheader = this.translationManager.Translate("Permission_Internal_User").ToString();
                            // The contact picture is downloaded for each user before the loop
                            // moves on, so rows appear one at a time. A failed download leaves the
                            // row without an image, but the row is still added.
                            if (newExtendedObjectPermission.Contact != null && newExtendedObjectPermission.Contact.Image1URL != null) {
                                try {
                                    Logger.Verbose("Trying to load contact image...");
                                    ImageGetRequest requestImage = new ImageGetRequest(newExtendedObjectPermission.Contact.Image1URL);
                                    ImageGetResponse getImageResponse = await Task.Run(() => requestImage.GetResponse(this.executor));
                                    Logger.Verbose("Response of request: {0}", getImageResponse.ResponseString);

                                    // SharingTools.LoadImage turns the raw response bytes into the
                                    // row's image.
                                    dialogItem.PermissionContactImage = SharingTools.LoadImage(getImageResponse.RawData);
                                } catch (Exception ex) {
                                    Logger.Error("Error getting image: {0}", ex.Message);
                                    Logger.Verbose(ex.StackTrace);                                    
                                }
                            } else {
                                dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                            }
                            dialogItem.BarsContextMenuEditVisibility = System.Windows.Visibility.Collapsed;
                            dialogItem.Entity = newExtendedObjectPermission.Entity;
                            dialogItem.Type = RecipientType.User;
                            dialogItem.Group = false;
                            if (newExtendedObjectPermission.Contact != null)
                                dialogItem.Email = newExtendedObjectPermission.Contact.Email1;
                            break;
                        default:
                            break;
                    }
                    // Bits is kept as fetched, so saving sends it back unchanged unless the role
                    // menu edits it. Bits 1 shows Viewer, and Bits 2 or 4 both show Reviewer. Any
                    // other value, such as 8, leaves RoleContent unset and no entry checked.
                    dialogItem.Bits = newExtendedObjectPermission.Bits;
                    switch (newExtendedObjectPermission.Bits) {
                        case 1:
                            dialogItem.RoleContent = this.translationManager.Translate("Permission_Viewer").ToString();
                            dialogItem.RoleContextMenuViewerIsChecked = true;
                            break;
                        case 2:
                        case 4:
                            dialogItem.RoleContent = this.translationManager.Translate("Permission_Reviewer").ToString();
                            dialogItem.RoleContextMenuReviewerIsChecked = true;
                            break;
                    }

                    // The raw permission is kept on the row alongside the fields copied from it.
                    dialogItem.FileExtendedObjectPermission = newExtendedObjectPermission;
                    // Added through the property, so the bound list shows each row as soon as it
                    // is built.
                    PermissionDialogItems.Add(dialogItem);
                }
            } catch (Exception ex) {
                Logger.Error("Error fetching file metadata: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }

        }

        /// <summary>
        /// Labels the role mouse up command internal.
        /// </summary>
        /// <param name="args">The args.</param>
        private void LabelRoleMouseUpCommandInternal(MouseButtonEventArgs args) {
            try {
                // Only left clicks open a menu, and only when the selected row's
                // RoleContextMenuEnabled is true; a selected public link row never opens one. A
                // null selection throws, and the error is logged.
                if (args.ChangedButton == MouseButton.Left && this.SelectedListviewItem.RoleContextMenuEnabled) {
                    Label sourceLabel = args.Source as Label;

                    if (sourceLabel != null) {
                        ContextMenu sourceContextMenu = sourceLabel.ContextMenu;
                        // PlacementTarget anchors the menu to the clicked element before it opens.
                        // A Label source is tried first, then an ImageAwesome source.
                        sourceContextMenu.PlacementTarget = sourceLabel;
                        sourceContextMenu.IsOpen = true;
                    } else {
                        ImageAwesome sourceImage = args.Source as ImageAwesome;
                        if (sourceImage != null) {
                            ContextMenu sourceContextMenu = sourceImage.ContextMenu;
                            sourceContextMenu.PlacementTarget = sourceImage;
                            sourceContextMenu.IsOpen = true;
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.Error("Error LabelRoleMouseUpCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Images the bars mous up command internal.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ImageBarsMousUpCommandInternal(MouseButtonEventArgs args) {
            try {
                // Same gating as the role label, but using BarsContextMenuEnabled, and only an
                // ImageAwesome source opens its menu.
                if (args.ChangedButton == MouseButton.Left && this.SelectedListviewItem.BarsContextMenuEnabled) {
                    ImageAwesome sourceImage = args.Source as ImageAwesome;

                    if (sourceImage != null) {
                        ContextMenu sourceContextMenu = sourceImage.ContextMenu;
                        sourceContextMenu.PlacementTarget = sourceImage;
                        sourceContextMenu.IsOpen = true;
                    }
                }
            } catch (Exception ex) {
                Logger.Error("Error ImageBarsMousUpCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Autoes the complete preview key down command with event args internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void AutoCompletePreviewKeyDownCommandWithEventArgsInternal(KeyEventArgs obj) {
        }

        /// <summary>
        /// Roles viewer clicked command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void RoleViewerClickedCommandInternal(object obj) {
            try {
                // Each role handler checks one entry, clears the other three so exactly one role
                // stays marked, and updates the label text. Bits changes are only sent when Share
                // runs. Viewer writes Bits 1.
                this.SelectedListviewItem.RoleContextMenuViewerIsChecked = true;
                this.SelectedListviewItem.RoleContent = this.translationManager.Translate("Permission_Viewer").ToString();
                this.SelectedListviewItem.RoleContextMenuReviewerIsChecked = this.SelectedListviewItem.RoleContextMenuAuthorIsChecked = this.SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                this.SelectedListviewItem.Bits = 1;
            } catch (Exception ex) {
                Logger.Error("Error RoleViewerClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Roles the reviewer clicked command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void RoleReviewerClickedCommandInternal(object obj) {
            try {
                this.SelectedListviewItem.RoleContextMenuReviewerIsChecked = true;
                this.SelectedListviewItem.RoleContent = this.translationManager.Translate("Permission_Reviewer").ToString();
                this.SelectedListviewItem.RoleContextMenuViewerIsChecked = this.SelectedListviewItem.RoleContextMenuAuthorIsChecked = this.SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                // Reviewer writes Bits 2, which fetchFileMetadata maps back to the Reviewer label.
                this.SelectedListviewItem.Bits = 2;
            } catch (Exception ex) {
                Logger.Error("Error RoleReviewerClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Roles the author clicked command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void RoleAuthorClickedCommandInternal(object obj) {
            try {
                this.SelectedListviewItem.RoleContextMenuAuthorIsChecked = true;
                this.SelectedListviewItem.RoleContent = this.translationManager.Translate("Permission_Author").ToString();
                this.SelectedListviewItem.RoleContextMenuViewerIsChecked = this.SelectedListviewItem.RoleContextMenuReviewerIsChecked = this.SelectedListviewItem.RoleContextMenuAdministratorIsChecked = false;
                this.SelectedListviewItem.Bits = 2;
            } catch (Exception ex) {
                Logger.Error("Error RoleAuthorClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Roles the administrator clicked command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void RoleAdministratorClickedCommandInternal(object obj) {
            try {
                this.SelectedListviewItem.RoleContextMenuAdministratorIsChecked = true;
                this.SelectedListviewItem.RoleContent = this.translationManager.Translate("Permission_Administrator").ToString();
                this.SelectedListviewItem.RoleContextMenuViewerIsChecked = this.SelectedListviewItem.RoleContextMenuReviewerIsChecked = this.SelectedListviewItem.RoleContextMenuAuthorIsChecked = false;
                this.SelectedListviewItem.Bits = 2;
            } catch (Exception ex) {
                Logger.Error("Error RoleAdministratorClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Options the edit clicked command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OptionsEditClickedCommandInternal(object obj) {
            try {
                // Opens the link window modally for the same path. When it closes, control returns
                // here without the rows being refreshed.
                SharingLinkWindow sharingWindow = new SharingLinkWindow(this.itemToShare);
                sharingWindow.ShowDialog();
            } catch (Exception ex) {
                Logger.Error("Error OptionsEditClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                // The translated message is a format string that receives a line break and the
                // exception text.
                MessageBox.Show(string.Format(this.translationManager.Translate("Error_Sharing_Open_Link").ToString(), Environment.NewLine, ex.Message), this.configuration.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Revokes the command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OptionsRevokeClickedCommandInternal(object obj) {
            try {
                // Only the local list changes. Remove on a null or missing item returns false
                // without throwing. The removal reaches the server only through the list that
                // ShareCommandInternal sends.
                this.PermissionDialogItems.Remove(this.SelectedListviewItem);
            } catch (Exception ex) {
                Logger.Error("Error OptionsRevokeClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Options the resend clicked command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void OptionsResendClickedCommandInternal(object obj) {
            try {
                Logger.Verbose("trying to resend invitation...");
                // Sends a notification for one entity with the current Message, and only logs the
                // response. For a row without an entity, Entity.Value throws, and the error is
                // logged.
                DriveNotifyRequest request = new DriveNotifyRequest(this.fileToShare, this.rootFolderID, new int[] { SelectedListviewItem.Entity.Value }, this.Message, 5);
                DriveNotifyResponse notifyResponse = await Task.Run(() => request.GetResponse(this.executor));
                Logger.Verbose("Response of request: {0}", notifyResponse.ResponseString);
            } catch (Exception ex) {
                Logger.Error("Error OptionsResendClickedCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Shares the command internal.
        /// </summary>
        /// <param name="commandParamerter">The command paramerter.</param>
        private async void ShareCommandInternal(object commandParamerter) {
            try {
                Logger.Verbose("Trying to update directory metadata...");
                // Converts every row, in list order, into an UpdatePermission, so the request
                // carries the full list rather than only the changes.
                List<UpdatePermission> permissions = new List<UpdatePermission>();
                foreach (PermissionDialogItem dialogItem in this.PermissionDialogItems) {
                    UpdatePermission permission = new UpdatePermission();

                    // Rows with an entity that are not guests are sent by entity id with bits and
                    // group flag. Every other row, including fetched guests that do have an
                    // entity, is sent as type "guest" with display name, e-mail and bits.
                    if (dialogItem.Entity != null && dialogItem.Type != RecipientType.Guest) {
                        permission.entity = dialogItem.Entity;

                        permission.bits = dialogItem.Bits;
                        permission.group = dialogItem.Group;
                    } else {
                        permission.type = "guest";
                        permission.bits = dialogItem.Bits;
                        permission.display_name = dialogItem.DisplayName;
                        permission.email_address = dialogItem.Email;
                    }

                    permissions.Add(permission);
                }
                // One request carries the permissions, the Message and the notification checkbox
                // value.
                DriveUpdateFileMetadataRequest request = new DriveUpdateFileMetadataRequest(this.rootFolderID, this.fileToShare, 5, permissions, this.Message, this.SendNotificationChecked);
                DriveUpdateFileMetadataResponse updateMetaDataResponse = await Task.Run(() => request.GetResponse(this.executor));
                Logger.Verbose("Response of request: {0}", updateMetaDataResponse.ResponseString);

                var synchronizationManager = IocContainer.Get<ISynchronizationManager>();

                // Not awaited, so synchronization starts and the dialog closes without waiting for
                // it.
                synchronizationManager.SynchronizeAllAsync();
                
                // Reached only when the request returns without an exception. On failure, the
                // catch shows an error box and the window stays open.
                this.OnRequestClosing(null);
            } catch (Exception ex) {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                MessageBox.Show(
                    string.Format(this.translationManager.Translate("Error_Sharing_Save").ToString(), Environment.NewLine, ex.Message),
                    this.configuration.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }



        /// <summary>
        /// Cancels the command internal.
        /// </summary>
        /// <param name="commandParamerter">The command paramerter.</param>
        private void CancelCommandInternal(object commandParamerter) {
            try {
                // Closes without sending anything, so local edits are never submitted.
                this.OnRequestClosing(null);
            } catch (Exception ex) {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                MessageBox.Show(
                    string.Format(this.translationManager.Translate("Error_Sharing_Close").ToString(), Environment.NewLine, ex.Message),
                    this.configuration.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Keys the enter command internal.
        /// </summary>
        /// <param name="commandParamerter">The command paramerter.</param>
        private async void KeyEnterCommandInternal(object commandParamerter) {
            try {
                Logger.Verbose("Trying to add user to permission list...");
                // Snapshot of the selection. The lambda below still reads the field selectedItem.
                Recipient recipient = selectedItem;
                // A selected recipient is always accepted. Typed text alone is accepted only when
                // guests may be invited; otherwise a warning box is shown.
                if (recipient != null || this.canInviteGuests) {
                    // Looks for a row that already represents this recipient. With a selection, it
                    // matches by user id, by e-mail, by the ID string when UserID equals
                    // int.MinValue, or by headline for rows without an entity. Without a
                    // selection, it matches rows without an entity whose headline equals the typed
                    // text. SingleOrDefault throws if two rows match, and the catch logs it.
                    PermissionDialogItem dialogItem = PermissionDialogItems.SingleOrDefault(x => (this.selectedItem != null && ((recipient.UserID != null && x.Entity == recipient.UserID) || x.Email == recipient.Email || ((x.Entity.ToString() == recipient.ID) && recipient.UserID == int.MinValue) || ((x.Entity == null) && ((x.Headline == string.Format("{0}, {1}", recipient.LastName, recipient.FirstName)) || (x.Headline == string.Format("{0}", recipient.DisplayName)))))) || (this.selectedItem == null && (x.Entity == null) && (x.Headline == string.Format("{0}", this.AutoCompleteContent))));
                    // A match adds nothing, but the selection and the typed text are still cleared
                    // below.
                    if (dialogItem == null) {
                        dialogItem = new PermissionDialogItem();

                        // New rows start as Viewer with the role menu enabled, the author and
                        // administrator entries hidden, and the edit, resend and separator entries
                        // of the bars menu hidden.
                        dialogItem.BarsColor = this.OXColor;
                        dialogItem.BarsContextMenuEnabled = true;
                        dialogItem.BarsContextMenuEditVisibility = System.Windows.Visibility.Visible;
                        dialogItem.BarsContextMenuEditVisibility = System.Windows.Visibility.Collapsed;
                        dialogItem.BarsContextMenuResendVisibility = System.Windows.Visibility.Collapsed;
                        dialogItem.BarsContextMenuSeparatorVisibility = System.Windows.Visibility.Collapsed;
                        dialogItem.DetailsContextMenuEnabled = false;
                        dialogItem.DetailsContextMenuVisibility = System.Windows.Visibility.Collapsed;
                        dialogItem.SubheaderColor = this.BlackColor;
                        dialogItem.RoleContentColor = this.OXColor;
                        dialogItem.RoleContent = this.translationManager.Translate("Permission_Viewer").ToString();
                        dialogItem.RoleContextMenuViewerIsChecked = true;
                        dialogItem.RoleContextMenuEnabled = true;
                        dialogItem.RoleContextMenuVisibility = System.Windows.Visibility.Visible;
                        dialogItem.RoleContextMenuAuthorVisibility = System.Windows.Visibility.Collapsed;
                        dialogItem.RoleContextMenuAdministratorVisibility = System.Windows.Visibility.Collapsed;

                        dialogItem.Entity = null;
                        // A recipient with a UserID is a user when User is true. Otherwise it is a
                        // group whose entity is parsed from ID; Convert.ToInt32 throws on
                        // non-numeric text, and the error is logged.
                        if (recipient != null && recipient.UserID != null) {
                            if (recipient.User) {
                                dialogItem.Headline = string.Format("{0}, {1}", recipient.LastName, recipient.FirstName);
                                dialogItem.Subheader = this.translationManager.Translate("Permission_Internal_User").ToString();

                                if (recipient.ImageURL != null) {
                                    try {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(recipient.ImageURL);
                                        // The image download is awaited before the row is added,
                                        // so the row appears only after the picture arrives or
                                        // fails.
                                        ImageGetResponse getImageResponse = await Task.Run(() => requestImage.GetResponse(this.executor));
                                        Logger.Verbose("Response of request: {0}", getImageResponse.ResponseString);

                                        dialogItem.PermissionContactImage = SharingTools.LoadImage(getImageResponse.RawData);
                                    } catch (Exception ex) {
                                        Logger.Error("Error getting contact image: {0}", ex.Message);
                                        Logger.Verbose(ex.StackTrace);
                                    }
                                } else {
                                    dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                                }
                                dialogItem.Entity = recipient.UserID;
                                dialogItem.Type = RecipientType.User;
                                dialogItem.Group = false;
                            } else {
                                // Groups are headed by their display name and are marked with
                                // Group = true for the share request.
                                dialogItem.Headline = string.Format("{0}", recipient.DisplayName);
                                dialogItem.Subheader = this.translationManager.Translate("Permission_Group").ToString();
                                dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Users, new SolidColorBrush(Colors.LightGray));
                                dialogItem.Entity = Convert.ToInt32(recipient.ID);
                                dialogItem.Type = RecipientType.Group;
                                dialogItem.Group = true;
                            }
                        } else {
                            // With nothing selected and nothing typed, the method returns without
                            // clearing anything.
                            if (recipient == null && string.IsNullOrEmpty(this.autoCompleteContent)) {
                                return;
                            }
                            Logger.Verbose("Checking if email already exists in case search provider has not finished...");
                            // Compares only the typed text against row e-mails, because the search
                            // provider may not have produced a recipient yet. For example, if a
                            // row holds "a@x" and "a@x" is typed, nothing is added and both inputs
                            // are cleared.
                            if (PermissionDialogItems.All(x => x.Email != this.autoCompleteContent)) {
                                // Typed text takes precedence for the headline and display name,
                                // while the recipient's e-mail takes precedence for Email when it
                                // is present.
                                dialogItem.Headline = !string.IsNullOrEmpty(this.autoCompleteContent) ? this.autoCompleteContent : recipient.Email;
                                dialogItem.Subheader = this.translationManager.Translate("Permission_Guest").ToString();
                                dialogItem.PermissionContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.User, new SolidColorBrush(Colors.LightGray));
                                dialogItem.Type = RecipientType.Guest;
                                // For example, typed "a@x" with no recipient selected gives Email
                                // "a@x", Headline "a@x" and DisplayName "a@x".
                                dialogItem.Email = recipient != null && !string.IsNullOrEmpty(recipient.Email) ? recipient.Email : this.autoCompleteContent;
                                dialogItem.DisplayName = !string.IsNullOrEmpty(this.autoCompleteContent) ? this.autoCompleteContent : recipient.Email;
                            } else {
                                Logger.Verbose("\"{0}\" already exists, not adding guest", autoCompleteContent);
                                this.SelectedItem = null;
                                this.AutoCompleteContent = string.Empty;
                                return;
                            }
                        }
                        // New user, group and guest rows all start at Bits 1, which matches the
                        // Viewer label set above.
                        dialogItem.Bits = 1;
                        PermissionDialogItems.Add(dialogItem);
                    }
                    // Clears both inputs through their properties so the view updates and the next
                    // Enter starts fresh.
                    this.SelectedItem = null;
                    this.AutoCompleteContent = string.Empty;
                } else {
                    Logger.Verbose("It is not allowed to add guests");
                    // Reached when nothing is selected and guests are not allowed.
                    MessageBox.Show(this.translationManager.Translate("Sharing_No_Guests").ToString(), this.configuration.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            } catch (Exception ex) {
                Logger.Error("Error KeyEnterCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Mouses the dbl click command internal.
        /// </summary>
        /// <param name="commandParamerter">The command paramerter.</param>
        private void MouseDblClickCommandInternal(object commandParamerter) {
            try {
                // KeyEnterCommandInternal is async void and catches its own errors, so this call
                // returns at its first await and this catch sees nothing from the later steps.
                KeyEnterCommandInternal(null);
            } catch (Exception ex) {
                Logger.Error("Error MouseDblClickCommandInternal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Questions the command internal.
        /// </summary>
        /// <param name="commandParameter">The command parameter.</param>
        private void QuestionCommandInternal(object commandParameter) {
        }
        #endregion
    }
}
