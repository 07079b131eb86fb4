/*
 * Holds the state behind one invitee row in the sharing dialog: contact fields, owner flags, link
 * settings, the role list and the permission bits of the chosen role. Setting RoleSelectedIndex
 * looks up that index in RoleItems, copies its Bits into Bits and then raises RoleChanged.
 * RoleDescription reads the same RoleItems entry. RoleItems must therefore be assigned before
 * RoleSelectedIndex is set or RoleDescription is read. Only replacing StackPanelItems raises
 * PropertyChanged; the other auto-properties change silently.
 */
namespace ZenneNor.CyleVel.UI.View.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Media;
    using ZenneNor.CyleVel.i18n;
    using IoC;
    using UI.ViewModel;
    using ZenneNor.Public.Ajax.Drive;

    /// <summary>
    /// InviteListEntry is used as to give details of Invited users/groups.
    /// </summary>
    public class InviteListEntry : IInviteListEntry, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Both owner flags are set by the constructor and can be changed afterwards without any
        /// notification.
        /// </summary>
        public bool IsFolderOwner { get; set; }
        public bool IsFileOwner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether role combobox is enabled
        /// </summary>
        public bool IsRoleCheckBoxEnable { get; set; }

        /// <summary>
        /// A plain auto-property: assigning it after a binding has read it raises no
        /// PropertyChanged, so a bound control keeps the old value.
        /// </summary>
        public Visibility MoreMenuVisibility { get; set; }

        public bool IsSharingLink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether include subfolder check is enabled
        /// </summary>
        public bool IncludeSubfolders { get; set; }

        /// <summary>
        /// Set the directory permission which is used for roles and display
        /// </summary>
        public ZenneNor.Public.Ajax.Folders.ExtendedPermission DirectoryExtendedPermission;

        /// <summary>
        /// Set the directory permission which is used for roles and display
        /// </summary>
        public ZenneNor.Public.Ajax.Folders.Permission[] DirectoryPermission;

        /// <summary>
        /// Set the file permission which is used for roles and display
        /// </summary>
        public ZenneNor.Public.Ajax.InfoStore.ExtendedObjectPermission FileExtendedObjectPermission;

        /// <summary>
        /// Set the file permission which is used for roles and display
        /// </summary>
        public ZenneNor.Public.Ajax.InfoStore.ObjectPermission[] FileObjectPermission;

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Int32? CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the entity.
        /// </summary>
        /// <value>
        /// The entity.
        /// </value>
        public Int32? Entity { get; set; }

        /// <summary>
        /// Gets or sets the bits.
        /// </summary>
        /// <value>
        /// The bits.
        /// </value>
        public Int64 Bits { get; set; }

        /// <summary>
        /// Describes about invitee type
        /// </summary>
        public bool? Group { get; set; }

        /// <summary>
        /// tell us if invite list entry is for new user
        /// </summary>
        public bool IsNewInvite { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        /// <value>
        /// The expiry date.
        /// </value>
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// Set only by the constructor and never changed afterwards.
        /// </summary>
        private readonly bool _isDirectory;

        /// <summary>
        /// Resolved from the IoC container in the constructor, so the container must already be
        /// able to supply an ITranslationManager when an entry is created.
        /// </summary>
        private readonly ITranslationManager _translationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="InviteListEntry"/> class.
        /// </summary>
        /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
        /// <param name="isFolderOwner">if set to <c>true</c> [is folder owner].</param>
        /// <param name="isFileOwner">if set to <c>true</c> [is file owner].</param>
        /// <param name="isNewInvite">if set to <c>true</c> [is new invite].</param>
        /// <param name="includeSubfolders">if set to <c>true</c> [include subfolders].</param>
        public InviteListEntry(bool isDirectory, bool isFolderOwner, bool isFileOwner, bool isNewInvite, bool includeSubfolders = false)
        {
            // Created first so a binding never reads a null collection. Going through the property
            // setter raises PropertyChanged, but no handler can be attached yet at this point.
            StackPanelItems = new ObservableCollection<FrameworkElement>();
            _isDirectory = isDirectory;
            IsFolderOwner = isFolderOwner;
            IsFileOwner = isFileOwner;
            _translationManager = IocContainer.Get<ITranslationManager>();

            IsFolderOwner = isFolderOwner;
            IsNewInvite = isNewInvite;
            IncludeSubfolders = includeSubfolders;
        }

        /// <summary>
        /// Gets or sets the contact image.
        /// </summary>
        /// <value>
        /// The contact image.
        /// </value>
        public ImageSource ContactImage { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Role should not be used when RoleItems is available
        /// </summary>
        public SharingRole Role { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public RecipientType Type { get; set; }

        public string TypeString { get; set; }

        /// <summary>
        /// Starts at 0, so RoleDescription and the first setter call refer to RoleItems[0] until
        /// another index is chosen.
        /// </summary>
        private int _roleSelectedIndex;

        /// <summary>
        /// Gets or sets the index of the role selected.
        /// </summary>
        /// <value>
        /// The index of the role selected.
        /// </value>
        public int RoleSelectedIndex
        {
            get
            {
                return _roleSelectedIndex;
            }
            set
            {
                // The index is stored before the lookup because the next line reads
                // RoleSelectedIndex through the getter. If RoleItems is null or the index is out
                // of range, that lookup throws after the field has changed. Bits then keeps its
                // old value and RoleChanged is not raised.
                _roleSelectedIndex = value;
                // For example, choosing index 2 replaces Bits with RoleItems[2].Bits. Any earlier
                // value of Bits is overwritten.
                Bits = RoleItems[RoleSelectedIndex].Bits;
                // Raised only after Bits is updated, so handlers already see the new bits.
                OnRoleChanged();
            }
        }
        private ObservableCollection<FrameworkElement> _stackPanelItems;

        /// <summary>
        /// Gets or sets the stack panel items.
        /// </summary>
        /// <value>
        /// The stack panel items.
        /// </value>
        public ObservableCollection<FrameworkElement> StackPanelItems
        {
            get
            {
                return _stackPanelItems;
            }
            set
            {
                // Replacing the whole collection needs this notification. Adding to or removing
                // from the existing collection is reported by ObservableCollection itself.
                _stackPanelItems = value;
                OnPropertyChanged(nameof(StackPanelItems));
            }
        }

        /// <summary>
        /// Gets the role description.
        /// </summary>
        /// <value>
        /// The role description.
        /// </value>
        public string RoleDescription
        {
            get
            {
                // Computed on every read and never announced through PropertyChanged, so a view
                // has to re-read it when RoleChanged fires.
                return RoleItems[RoleSelectedIndex].ShortDescription;
            }
        }

        /// <summary>
        /// List of roles items .
        /// </summary>
        /// <value>
        /// The role items.
        /// </value>
        public ObservableCollection<RoleData> RoleItems { get; set; }

        private void OnRoleChanged()
        {
            // Invoked with a null sender and null arguments, so a handler cannot tell from the
            // call which entry changed. It has to keep its own reference to the entry.
            RoleChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips the event when nobody subscribes. CallerMemberName
            // supplies the calling member's name when no name is passed.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on every RoleSelectedIndex assignment, even when the same index is assigned
        /// again.
        /// </summary>
        public event EventHandler RoleChanged;
    }
}
