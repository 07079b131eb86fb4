/*
 * Backs a dialog that lists who has access to one local file or folder. The constructor checks the
 * path's attributes to decide between folder and file mode, builds the title, and loads the stored
 * permission JSON for that path through a unit of work. Each permission becomes an InviteListEntry
 * with a name, type label, icon, role choices and a selected role, and is added to InviteList on
 * the UI dispatcher. Contact images are downloaded with the executor obtained in the constructor.
 * An "UpdateSharingInviteList" message replaces the list and reruns the same fetch, using the mode
 * that InitializeScreen recorded in _isDirectory.
 */
using Newtonsoft.Json;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.Image;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using FontAwesome.WPF;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class SharingPermissionViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        #region Fields

        /// <summary>
        /// Every user-visible label comes from this manager by key, and each result is turned into
        /// a string with ToString before use.
        /// </summary>
        private readonly ITranslationManager _translationManager = IocContainer.Get<ITranslationManager>();
        /// <summary>
        /// The list is replaced with a new collection on each reload rather than cleared, so the
        /// setter's notification makes the view rebind to the fresh list.
        /// </summary>
        private ObservableCollection<InviteListEntry> _inviteList = null;
        /// <summary>
        /// Supplies the standard account used for the executor and the application name used in
        /// titles and message box captions.
        /// </summary>
        private IConfiguration _configuration = IocContainer.Get<IConfiguration>();
        /// <summary>
        /// Set only in the constructor, before any fetch starts. Every contact image request in
        /// both fetch methods runs through it.
        /// </summary>
        private Executor _executor;
        private string _titleHeader;
        /// <summary>
        /// Starts true and is set to false only by InitializeScreen for a file.
        /// OnMessageTransmitted reads it to choose which fetch method to rerun.
        /// </summary>
        private bool _isDirectory = true;
        private string _description;
        /// <summary>
        /// In folder mode this holds the path with a trailing backslash added, and that form is the
        /// repository lookup key. In file mode it holds the path exactly as given.
        /// </summary>
        private string _sharedItem;
        /// <summary>
        /// The default is Visibility.Visible, because Visible is the enum's zero value, so the list
        /// shows until a fetch finds no permission data.
        /// </summary>
        private Visibility _listVisibility;

        #endregion

        #region Image
        /// <summary>
        /// Resolved from the icon theme on every read instead of being cached in a field.
        /// </summary>
        public System.Windows.Media.ImageSource IconLogo
        {
            get
            {
                // The logo is not stored in this view model, so the value shown follows whatever
                // the registered IIconTheme returns at the moment of the read.
                return IocContainer.Get<IIconTheme>().CyleVelLogo;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Passed as the first format argument of both title strings, and used as the message box
        /// caption in HandleError.
        /// </summary>
        public string ClientProductName
        {
            get
            {
                return _configuration.ApplicationNameInApp;
            }
        }

        /// <summary>
        /// Entries are added from the fetch methods through Application.Current.Dispatcher, so the
        /// bound collection changes on the UI thread.
        /// </summary>
        public ObservableCollection<InviteListEntry> InviteList
        {
            get
            {
                return _inviteList;
            }
            set
            {
                _inviteList = value;
                OnPropertyChanged("InviteList");
            }
        }

        /// <summary>
        /// Set to Visible when permission data is found, and to Collapsed when the stored JSON
        /// deserializes to null.
        /// </summary>
        public Visibility ListVisibility
        {
            get
            {
                return _listVisibility; 
            }
            set
            {
                _listVisibility = value;
                OnPropertyChanged("ListVisibility");
            }
        }

        /// <summary>
        /// Set once by InitializeScreen from a translated format string. The product name is the
        /// first argument and the item name is the second.
        /// </summary>
        public string TitleHeader
        {
            get
            {
                return _titleHeader;
            }
            set
            {
                _titleHeader = value;
                OnPropertyChanged("TitleHeader");
            }
        }

        /// <summary>
        /// Holds a translated description, chosen by whether the item is a folder or a file. It is
        /// set only when permission data exists.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Expects a non-empty path to an existing file or folder. The executor is obtained before
        /// InitializeScreen because the fetches it starts send image requests through _executor.
        /// </summary>
        public SharingPermissionViewModel(string sharedItem)
        {
            if (!string.IsNullOrEmpty(sharedItem))
            {
                // The second argument of GetExecutor is passed as true. The executor is tied to
                // the configuration's standard account.
                _executor = IocContainer.Get<IConnectionManager>().GetExecutor(_configuration.GetStandardAccount(), true);
                // File resolves to Alphaleonis.Win32.Filesystem.File, because System.IO is only
                // used with full names here. The Directory flag then selects folder or file mode.
                System.IO.FileAttributes attr = File.GetAttributes(sharedItem);
                InitializeScreen(sharedItem, attr);

                // The handler is subscribed only after the first load has started, so a message
                // can only trigger a reload.
                CommunicationAggregator.OnMessageTransmitted += OnMessageTransmitted;
            }
            else
            {
                // A null or empty path is rejected before any service is resolved or the file
                // system is touched.
                throw new Exception("Can not find any item to share");
            }
        }

        private void OnMessageTransmitted(string message)
        {
            // Every other message string is ignored. The comparison is exact and case-sensitive.
            if (message == "UpdateSharingInviteList")
            {
                // The new, empty collection is assigned before the fetch starts, so rebuilt
                // entries never mix with old ones. The fetch methods are async void, so this
                // handler returns before loading finishes.
                InviteList = new ObservableCollection<InviteListEntry>();

                if (_isDirectory)
                {
                    FetchDirectoryMetadata();
                }
                else
                {
                    FetchFileMetadata();
                }
            }
        }

        #endregion

        #region Backend functions

        /// <summary>
        /// This will initialize your sharing screen
        /// </summary>
        /// <param name="sharedItem">your absolut path</param>
        /// <param name="attributes">fileAttributes</param>
        private void InitializeScreen(string sharedItem, System.IO.FileAttributes attributes)
        {
            // Stored first so that both fetch methods read the path from the field.
            _sharedItem = sharedItem;
            // Gives the fetch methods an empty collection to add to, before the first permission
            // is processed.
            InviteList = new ObservableCollection<InviteListEntry>();

            // Folder mode leaves _isDirectory at its default of true, so only the file branch
            // needs to change it.
            if (attributes.HasFlag(System.IO.FileAttributes.Directory))
            {
                Logger.Verbose("Item is directory...");
                // For example, C:\Data\Reports becomes C:\Data\Reports\, while a path that already
                // ends in a backslash is kept unchanged.
                _sharedItem = sharedItem.EndsWith(@"\") ? sharedItem : sharedItem + @"\";
                // DirectoryInfo.Name still returns Reports for C:\Data\Reports\, while
                // Path.GetFileName would return an empty string for a path that ends in a
                // separator.
                TitleHeader = string.Format(_translationManager.Translate("SharingPermission_Title_Folder").ToString(), ClientProductName, new System.IO.DirectoryInfo(_sharedItem).Name);
                FetchDirectoryMetadata();
            }
            else
            {
                // Recorded so that a later "UpdateSharingInviteList" message reruns
                // FetchFileMetadata and not the folder fetch.
                _isDirectory = false;
                Logger.Verbose("Item is file...");
                // Path.GetFileName takes the last path segment, so C:\Data\a.txt gives a.txt as
                // the second format argument.
                TitleHeader = string.Format(_translationManager.Translate("SharingPermission_Title_File").ToString(), ClientProductName, System.IO.Path.GetFileName(_sharedItem));
                FetchFileMetadata();
            }
        }

        /// <summary>
        /// Looks up the folder's metadata by its normalized path, deserializes its
        /// ExtendedPermissionJson and turns each permission into an entry. Each image download is
        /// awaited before the next permission is handled, so entries appear one at a time in
        /// permission order.
        /// </summary>
        private async void FetchDirectoryMetadata()
        {
            // The unit of work stays open until the method ends, which includes any time spent
            // awaiting image downloads.
            using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The list is made visible before the lookup and is collapsed again only if the
                // JSON yields no list.
                ListVisibility = Visibility.Visible;

                Core.FileSystem.CyleVelDirectoryMetaData directoryMeta = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(_sharedItem);

                // If the JSON text is the literal null, the list is null and the else branch hides
                // the view. An empty array gives an empty list, so the view stays visible with no
                // entries.
                List<ExtendedPermission> permissions = JsonConvert.DeserializeObject<List<ExtendedPermission>>(directoryMeta.ExtendedPermissionJson);

                if (permissions != null)
                {
                    Description = string.Format(_translationManager.Translate("SharingPermission_Description_Folder").ToString());
                    foreach (ExtendedPermission item in permissions)
                    {
                        bool isCheckBoxEnabled = true;
                        // The second constructor argument is true only for the creator's own
                        // entry. IsFolderOwner is also true when every bit of the mask 403710016
                        // is set in Bits, so Bits of exactly 403710016 counts as an owner even if
                        // the entry is not the creator.
                        InviteListEntry invitelist = new InviteListEntry(isCheckBoxEnabled, directoryMeta.CreatedBy == item.Entity ? true : false, false, false, false)
                        {
                            Type = item.Type, IsFolderOwner = directoryMeta.CreatedBy == item.Entity || (item.Bits & 403710016L) == 403710016L ? true : false, CreatedBy = directoryMeta.CreatedBy
                        };

                        // The recipient type decides the label, the icon, and whether an image
                        // download is tried. Any other type keeps the entry's default values.
                        switch (item.Type)
                        {
                            case RecipientType.Anonymous:
                                // A download is tried only when a contact image URL exists. If it
                                // fails, the error is logged and the entry keeps its current
                                // image.
                                if (item.Contact?.Image1URL != null)
                                {
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(item.Contact.Image1URL);
                                        // GetResponse runs on the thread pool through Task.Run,
                                        // and the method continues on the synchronization context
                                        // captured at the await, if one exists.
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(_executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        // The raw bytes of the response become the entry's image
                                        // through SharingTools.LoadImage.
                                        invitelist.ContactImage = SharingTools.LoadImage(responseImage.RawData);
                                    }
                                    catch (Exception exception)
                                    {
                                        HandleError(exception, "Error getting image (FetchDirectoryMetadata)");
                                    }
                                }

                                invitelist.Type = RecipientType.Anonymous;
                                invitelist.Group = false;

                                // An anonymous permission with a contact email is shown as a
                                // guest, with that email as its address and its name.
                                if (item.Contact != null && !string.IsNullOrEmpty(item.Contact.Email1))
                                {
                                    invitelist.Email = item.Contact.Email1;
                                    invitelist.DisplayName = item.Contact.Email1;
                                    invitelist.TypeString = _translationManager.Translate("Permission_Guest").ToString();
                                }
                                else if (!string.IsNullOrEmpty(item.ShareURL))
                                {
                                    // Without a contact email, the entry is shown as a public
                                    // link. It gets a link icon and the share URL as its type
                                    // text, and it is flagged IsSharingLink, which keeps it out of
                                    // the list unless it is inherited.
                                    invitelist.DisplayName = _translationManager.Translate("Permission_Public_Link").ToString();
                                    invitelist.ContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Link, new SolidColorBrush(Colors.LightGray));
                                    invitelist.TypeString = item.ShareURL;
                                    invitelist.IsSharingLink = true;
                                }
                                else if (string.IsNullOrEmpty(item.ShareURL))
                                {
                                    invitelist.DisplayName = _translationManager.Translate("Permission_Public_Link").ToString();
                                    invitelist.ContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Link, new SolidColorBrush(Colors.LightGray));
                                    invitelist.TypeString = item.ShareURL;
                                    invitelist.IsSharingLink = true;
                                }
                                break;
                            case RecipientType.Group:
                                // A group gets no download. It uses the permission's own
                                // DisplayName and a group icon.
                                invitelist.Group = true;
                                invitelist.DisplayName = item.DisplayName;
                                invitelist.ContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Group, new SolidColorBrush(Colors.LightGray));
                                invitelist.TypeString = _translationManager.Translate("Permission_Group").ToString();
                                break;
                            case RecipientType.Guest:
                                if (item.Contact?.Image1URL != null)
                                {
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(item.Contact.Image1URL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(_executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        invitelist.ContactImage = SharingTools.LoadImage(responseImage.RawData);
                                    }
                                    catch (Exception exception)
                                    {
                                        HandleError(exception, "Error getting image (FetchDirectoryMetadata)");
                                    }
                                }
                                invitelist.Group = false;
                                // Both values come from the contact's email and are null when the
                                // permission has no contact.
                                invitelist.Email = item.Contact?.Email1;
                                invitelist.DisplayName = item.Contact?.Email1;
                                invitelist.TypeString = _translationManager.Translate("Permission_Guest").ToString();
                                break;
                            case RecipientType.User:
                                if (item.Contact?.Image1URL != null)
                                {
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(item.Contact.Image1URL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(_executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        invitelist.ContactImage = SharingTools.LoadImage(responseImage.RawData);
                                    }
                                    catch (Exception exception)
                                    {
                                        HandleError(exception, "Error getting image (FetchDirectoryMetadata)");
                                    }
                                }

                                invitelist.Group = false;
                                // The contact's display name wins when it is non-empty. For
                                // example, a contact name of "" and a permission name of "Sales"
                                // gives "Sales".
                                invitelist.DisplayName = string.IsNullOrEmpty(item.Contact?.DisplayName) ? item.DisplayName : item.Contact.DisplayName;
                                if (string.IsNullOrEmpty(invitelist.DisplayName))
                                {
                                    invitelist.DisplayName = invitelist.Email;
                                }

                                invitelist.TypeString = _translationManager.Translate("Permission_Internal_User").ToString();
                                break;
                        }

                        // Builds the folder-mode choices. An owner gets a single Owner role, and
                        // everyone else gets Viewer, Reviewer, Author and Administrator, in that
                        // order.
                        invitelist.RoleItems = GetContentForRoleComboBox(true, invitelist.IsFolderOwner, invitelist.IsFileOwner, out isCheckBoxEnabled);
                        if (invitelist.IsFolderOwner)
                        {
                            // An owner's only choice is at index 0, and the more menu is hidden,
                            // so the owner row offers no further actions.
                            invitelist.RoleSelectedIndex = 0;
                            invitelist.MoreMenuVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // The role enum value is used directly as an index into RoleItems, so
                            // its order must match the four roles added in
                            // GetContentForRoleComboBox.
                            invitelist.RoleSelectedIndex = (int)SharingHelper.GetRoleFromBits(true, item.Bits);
                            invitelist.MoreMenuVisibility = Visibility.Visible;
                        }

                        invitelist.Entity = item.Entity;
                        invitelist.Bits = item.Bits;
                        // Sharing-link entries are shown only when they are inherited, while every
                        // other entry is always shown. For example, a direct public link is
                        // skipped, but an inherited one is listed.
                        if (!invitelist.IsSharingLink || item.IsInherited)
                        {
                            // Invoke runs the Add on the UI dispatcher and waits for it, so the
                            // bound collection changes only on the thread that owns the view.
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                InviteList.Add(invitelist);
                            }, DispatcherPriority.Normal);
                            OnPropertyChanged("ListViewVisibility");
                        }
                    }
                }
                else
                {
                    ListVisibility = Visibility.Collapsed; 
                }
            }
        }

        /// <summary>
        /// Works like FetchDirectoryMetadata with these differences. It looks up the path as given
        /// with FindByFullName, reads ExtendedObjectPermissionJson, marks ownership through
        /// IsFileOwner, and builds file-mode roles. It also sets each entry's role checkbox state,
        /// and it never shows sharing-link entries.
        /// </summary>
        private async void FetchFileMetadata()
        {
            using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The key is the unmodified path, unlike the folder lookup, which uses the
                // backslash-terminated form.
                Core.FileSystem.CyleVelFileMetaData fileMeta = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(_sharedItem);

                List<ExtendedPermission> permissions = JsonConvert.DeserializeObject<List<ExtendedPermission>>(fileMeta.ExtendedObjectPermissionJson);

                if (permissions != null)
                {
                    // In this method, visibility is set only after non-null permission data is
                    // confirmed.
                    ListVisibility = Visibility.Visible;
                    Description = string.Format(_translationManager.Translate("SharingPermission_Description_File").ToString());
                    foreach (ExtendedPermission permission in permissions)
                    {
                        bool isCheckBoxEnabled = true;
                        // The third constructor argument marks the creator's entry. IsFileOwner
                        // applies the same 403710016 mask test used for folders.
                        InviteListEntry item = new InviteListEntry(false, false, fileMeta.CreatedBy == permission.Entity, false, false)
                        {
                            IsFileOwner = fileMeta.CreatedBy == permission.Entity || (permission.Bits & 403710016L) == 403710016L ? true : false
                        };

                        switch (permission.Type)
                        {
                            case RecipientType.Anonymous:
                                if (permission.Contact?.Image1URL != null)
                                {
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(permission.Contact.Image1URL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(_executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        item.ContactImage = SharingTools.LoadImage(responseImage.RawData);
                                    }
                                    catch (Exception exception)
                                    {
                                        HandleError(exception, "Error getting image (FetchFileMetadata)");
                                    }
                                }

                                // Each case assigns Type explicitly here, because the object
                                // initializer above does not copy the permission's type.
                                item.Type = RecipientType.Anonymous;
                                item.Group = false;
                                if (permission.Contact != null && !string.IsNullOrEmpty(permission.Contact.Email1))
                                {
                                    item.Email = permission.Contact.Email1;
                                    item.DisplayName = permission.Contact.Email1;
                                    item.TypeString = _translationManager.Translate("Permission_Guest").ToString();
                                }
                                else if (!string.IsNullOrEmpty(permission.ShareURL))
                                {
                                    item.DisplayName = _translationManager.Translate("Permission_Public_Link").ToString();
                                    item.ContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Link, new SolidColorBrush(Colors.LightGray));
                                    item.TypeString = permission.ShareURL;
                                    item.IsSharingLink = true;
                                }
                                else if (string.IsNullOrEmpty(permission.ShareURL))
                                {
                                    item.DisplayName = _translationManager.Translate("Permission_Public_Link").ToString();
                                    item.ContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Link, new SolidColorBrush(Colors.LightGray));
                                    item.TypeString = permission.ShareURL;
                                    item.IsSharingLink = true;
                                }
                                break;
                            case RecipientType.Group:
                                item.Type = RecipientType.Group;
                                item.Group = true;
                                item.DisplayName = permission.DisplayName;
                                item.ContactImage = ImageAwesome.CreateImageSource(FontAwesomeIcon.Group, new SolidColorBrush(Colors.LightGray));
                                item.TypeString = _translationManager.Translate("Permission_Group").ToString();
                                break;
                            case RecipientType.Guest:
                                if (permission.Contact?.Image1URL != null)
                                {
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(permission.Contact.Image1URL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(_executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        item.ContactImage = SharingTools.LoadImage(responseImage.RawData);
                                    }
                                    catch (Exception exception)
                                    {
                                        HandleError(exception, "Error getting image (FetchFileMetadata)");
                                    }
                                }

                                item.Type = RecipientType.Guest;
                                item.Group = false;
                                item.Email = permission.Contact?.Email1;
                                item.DisplayName = permission.Contact?.Email1;
                                item.TypeString = _translationManager.Translate("Permission_Guest").ToString();
                                break;
                            case RecipientType.User:
                                if (permission.Contact?.Image1URL != null)
                                {
                                    try
                                    {
                                        Logger.Verbose("Trying to load contact image...");
                                        ImageGetRequest requestImage = new ImageGetRequest(permission.Contact.Image1URL);
                                        ImageGetResponse responseImage = await Task.Run(() => requestImage.GetResponse(_executor));
                                        Logger.Verbose("Response of request: {0}", responseImage.ResponseString);
                                        item.ContactImage = SharingTools.LoadImage(responseImage.RawData);
                                    }
                                    catch (Exception exception)
                                    {
                                        HandleError(exception, "Error getting image (FetchFileMetadata)");
                                    }
                                }

                                item.Type = RecipientType.User;
                                item.Group = false;
                                item.Email = permission.Contact?.Email1;
                                // This is the same name fallback as for folders. Here Email is
                                // filled from the contact first, so an entry with no name falls
                                // back to the contact's email.
                                item.DisplayName = string.IsNullOrEmpty(permission.Contact?.DisplayName) ? permission.DisplayName : permission.Contact.DisplayName;
                                if (string.IsNullOrEmpty(item.DisplayName))
                                {
                                    item.DisplayName = item.Email;
                                }

                                item.TypeString = _translationManager.Translate("Permission_Internal_User").ToString();
                                break;
                        }

                        item.Bits = permission.Bits;

                        item.Entity = permission.Entity;
                        // File mode returns a single Owner role for owners and Viewer then
                        // Reviewer for everyone else. It also produces the initial checkbox flag.
                        item.RoleItems = GetContentForRoleComboBox(false, item.IsFolderOwner, item.IsFileOwner, out isCheckBoxEnabled);
                        // A permission that only has a share URL and no contact gets its checkbox
                        // disabled, whatever role list was built.
                        if (permission.Contact == null && !string.IsNullOrEmpty(permission.ShareURL))
                        {
                            isCheckBoxEnabled = false;
                        }

                        item.IsRoleCheckBoxEnable = isCheckBoxEnabled;
                        // Unlike folder owners, file owners also take their index from their bits
                        // rather than a fixed 0.
                        item.RoleSelectedIndex = (int)SharingHelper.GetRoleFromBits(false, permission.Bits);
                        // Sharing-link entries are never added in file mode, inherited or not.
                        if (!item.IsSharingLink)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                InviteList.Add(item);
                            }, DispatcherPriority.Normal);
                        }
                    }
                }
                else
                {
                    ListVisibility = Visibility.Collapsed; 
                }
            }
        }

        /// <summary>
        /// Returns the role choices for one entry. The order of the Add calls fixes the indexes
        /// that RoleSelectedIndex refers to. The out flag is false when the list holds only the
        /// Owner role and true for the full list.
        /// </summary>
        private ObservableCollection<RoleData> GetContentForRoleComboBox(bool isDirectory, bool isFolderOwner, bool isFileOwner, out bool isCheckBoxEnabled)
        {
            try
            {
                var roles = new ObservableCollection<RoleData>();
                // The isDirectory argument chooses between the folder role set and the file role
                // set, independently of the view model's _isDirectory field.
                if (isDirectory)
                {
                    if (isFolderOwner)
                    {
                        // The Bits here equal the mask that FetchDirectoryMetadata tests to decide
                        // folder ownership.
                        RoleData adminRole = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Owner").ToString(), LongDescription = _translationManager.Translate("Permission_Owner").ToString(), Bits = 403710016 };
                        roles.Add(adminRole);
                        // Owners get a disabled checkbox, because their single role cannot be
                        // switched to another.
                        isCheckBoxEnabled = false;
                    }
                    else
                    {
                        RoleData viewer = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Viewer").ToString(), LongDescriptionTitle = _translationManager.Translate("Permission_Viewer").ToString(), LongDescription = _translationManager.Translate("Permission_Viewer_Detail").ToString(), Bits = 257 };
                        RoleData reviewer = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Reviewer").ToString(), LongDescriptionTitle = _translationManager.Translate("Permission_Reviewer").ToString(), LongDescription = _translationManager.Translate("Permission_Reviewer_Detail").ToString(), Bits = 33025 };
                        RoleData author = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Author").ToString(), LongDescriptionTitle = _translationManager.Translate("Permission_Author").ToString(), LongDescription = _translationManager.Translate("Permission_Author_Detail").ToString(), Bits = 4227332 };
                        // Unlike the other three roles, the administrator role has no
                        // LongDescription set.
                        RoleData admin = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Administrator").ToString(), LongDescriptionTitle = _translationManager.Translate("Permission_Administrator").ToString(), Bits = 272662788 };

                        roles.Add(viewer);
                        roles.Add(reviewer);
                        roles.Add(author);
                        roles.Add(admin);
                        // Non-owners get an enabled checkbox, so they can choose among the four
                        // roles.
                        isCheckBoxEnabled = true;
                    }
                }
                else
                {
                    if (isFileOwner)
                    {
                        // The file owner's list holds only this role, so any selected index other
                        // than 0 falls outside the list.
                        RoleData adminRole = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Owner").ToString(), LongDescription = _translationManager.Translate("Permission_Owner").ToString(), Bits = 1 };
                        roles.Add(adminRole);
                        isCheckBoxEnabled = false;
                    }
                    else
                    {
                        // The file-mode roles use their own Bits values, which differ from the
                        // folder-mode values above.
                        RoleData viewer = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Viewer").ToString(), LongDescriptionTitle = _translationManager.Translate("Permission_Viewer").ToString(), LongDescription = _translationManager.Translate("Permission_Viewer_Detail").ToString(), Bits = 1 };
                        RoleData reviewer = new RoleData() { ShortDescription = _translationManager.Translate("Permission_Reviewer").ToString(), LongDescriptionTitle = _translationManager.Translate("Permission_Reviewer").ToString(), LongDescription = _translationManager.Translate("Permission_Reviewer_Detail").ToString(), Bits = 2 };
                        roles.Add(viewer);
                        roles.Add(reviewer);
                        isCheckBoxEnabled = true;
                    }
                }
                return roles;
            }
            catch (Exception e)
            {
                // If building the list fails, for example in translation, the error is logged and
                // the method returns null with the flag true, and callers store that null in
                // RoleItems.
                HandleError(e, "Error GetContentForRoleComboBox");
                isCheckBoxEnabled = true;
                return null;
            }

        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Logs the context text with the exception message, then the stack trace at verbose level.
        /// The optional error object decides whether to show a message box or close the dialog, and
        /// every call in this class passes only the first two arguments.
        /// </summary>
        private void HandleError(Exception e, string localMessage, OxSharingError error = null)
        {
            Logger.Error(localMessage + ": " + e.Message);
            Logger.Verbose(e.StackTrace);
            if (error != null && error.ShowMessage)
            {
                // The caption is the application name, and the buttons and icon come from the
                // error object.
                MessageBox.Show(error.Message, _configuration.ApplicationNameInApp, error.Button, error.Image);
            }
            if (error != null && error.CloseDialog)
            {
                // This runs after the message box, which blocks until dismissed, so the user sees
                // the message before the close request.
                OnRequestClosing(null);
            }
        }

        #endregion
    }
}
