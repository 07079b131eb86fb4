/*
 * Holds one recipient row of a sharing-permissions dialog as bindable state. It carries the
 * recipient's image, headline, e-mail, type and entity, the role text, and the checked state of
 * each role-menu and bars-menu item. It also carries detailed rights grouped as folder, read,
 * write, delete and administrative options. Only RoleContent and the IsChecked flags raise
 * PropertyChanged. Visibilities, enabled flags, brushes and recipient data are plain
 * auto-properties, so changing them after binding does not reach the view. Every checked flag is
 * an independent bool, and nothing here keeps sibling options mutually exclusive, so the code that
 * fills an item must set each group consistently.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.InfoStore;

namespace ZenneNor.CyleVel.UI.ViewModel
{
  public class PermissionDialogItem : INotifyPropertyChanged
  {
    #region Permission dialog

    // permission content
    public ImageSource PermissionContactImage { get; set; }
    public string Headline { get; set; }
    public string Subheader { get; set; }
    public Brush SubheaderColor { get; set; }

    // role
    private string roleContent;
    /// <summary>
    /// Notifies on set, unlike the neighbouring RoleContentColor, so the role text can change while
    /// shown but a new colour only appears if the view binds again.
    /// </summary>
    public string RoleContent
    {
      get { return roleContent; }
      set
      {
        roleContent = value;
        OnPropertyChanged();
      }
    }
    public Brush RoleContentColor { get; set; }

    // role context menu
    public bool RoleContextMenuEnabled { get; set; }
    /// <summary>
    /// Visibility takes Visible, Hidden or Collapsed. Hidden keeps the menu's layout space, while
    /// Collapsed removes it.
    /// </summary>
    public Visibility RoleContextMenuVisibility { get; set; }

    public Visibility RoleContextMenuViewerVisibility { get; set; }
    #region RoleContextMenuViewer-IsChecked
    private bool roleContextMenuViewerIsChecked;
    /// <summary>
    /// Setting one role flag leaves the Reviewer, Author and Administrator flags untouched. To show
    /// a single checked role, the other three must be cleared explicitly.
    /// </summary>
    public bool RoleContextMenuViewerIsChecked
    {
      get { return roleContextMenuViewerIsChecked; }
      set
      {
        roleContextMenuViewerIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion
    public Visibility RoleContextMenuReviewerVisibility { get; set; }
    #region RoleContextMenuReviewer-IsChecked
    private bool roleContextMenuReviewerIsChecked;
    public bool RoleContextMenuReviewerIsChecked
    {
      get { return roleContextMenuReviewerIsChecked; }
      set
      {
        roleContextMenuReviewerIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion
    public Visibility RoleContextMenuAuthorVisibility { get; set; }
    #region RoleContextMenuAuthor-IsChecked
    private bool roleContextMenuAuthorIsChecked;
    public bool RoleContextMenuAuthorIsChecked
    {
      get { return roleContextMenuAuthorIsChecked; }
      set
      {
        roleContextMenuAuthorIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion
    public Visibility RoleContextMenuAdministratorVisibility { get; set; }
    #region RoleContextMenuAdministrator-IsChecked
    private bool roleContextMenuAdministratorIsChecked;
    public bool RoleContextMenuAdministratorIsChecked
    {
      get { return roleContextMenuAdministratorIsChecked; }
      set
      {
        roleContextMenuAdministratorIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion
    /// <summary>
    /// Plain property like the other visibilities, so it must be set before the view binds for it
    /// to take effect.
    /// </summary>
    public Visibility RoleContextMenuCaretVisibility { get; set; }

    #region Content

    // Details context menu
    public Visibility DetailsContextMenuVisibility { get; set; }
    public bool DetailsContextMenuEnabled { get; set; }

    // switch context menu
    public Brush BarsColor { get; set; }

    public Visibility BarsContextMenuVisibility { get; set; }
    public bool BarsContextMenuEnabled { get; set; }

    public Visibility BarsContextMenuResendVisibility { get; set; }
    #region BarsContextMenu-Resend-IsChecked
    private bool barsContextMenuResendIsChecked;
    /// <summary>
    /// The Resend, Edit and Revoke flags follow the role-menu pattern: each notifies on its own and
    /// none clears the others.
    /// </summary>
    public bool BarsContextMenuResendIsChecked
    {
      get { return barsContextMenuResendIsChecked; }
      set
      {
        barsContextMenuResendIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Resend-IsChecked
    public Visibility BarsContextMenuEditVisibility { get; set; }
    #region BarsContextMenu-Edit-IsChecked
    private bool barsContextMenuEditIsChecked;
    public bool BarsContextMenuEditIsChecked
    {
      get { return barsContextMenuEditIsChecked; }
      set
      {
        barsContextMenuEditIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Edit-IsChecked
    public Visibility BarsContextMenuRevokeVisibility { get; set; }
    #region BarsContextMenu-Revoke-IsChecked
    private bool barsContextMenuRevokeIsChecked;
    public bool BarsContextMenuRevokeIsChecked
    {
      get { return barsContextMenuRevokeIsChecked; }
      set
      {
        barsContextMenuRevokeIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Revoke-IsChecked
    public Visibility BarsContextMenuSeparatorVisibility { get; set; }

    // type as info entity
    public long Bits { get; set; }
    public RecipientType Type { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// Nullable, so null is kept distinct from false and should be tested for before treating the
    /// value as a plain bool.
    /// </summary>
    public bool? Group { get; set; }

    // folder permissions
    #region Folder-View-IsChecked
    private bool detailedPermissionFolderViewIsChecked;
    /// <summary>
    /// The three folder options are separate bools. For example, View and CreateAll can both be
    /// true at once unless the caller clears one.
    /// </summary>
    public bool DetailedPermissionFolderViewIsChecked
    {
      get { return detailedPermissionFolderViewIsChecked; }
      set
      {
        detailedPermissionFolderViewIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Folder-View-IsChecked
    #region Folder-CreateObjects-IsChecked
    private bool detailedPermissionFolderCreateObjectsIsChecked;
    public bool DetailedPermissionFolderCreateObjectsIsChecked
    {
      get { return detailedPermissionFolderCreateObjectsIsChecked; }
      set
      {
        detailedPermissionFolderCreateObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Folder-CreateObjects-IsChecked
    #region Folder-CreateAll-IsChecked
    private bool detailedPermissionFolderCreateAllIsChecked;
    public bool DetailedPermissionFolderCreateAllIsChecked
    {
      get { return detailedPermissionFolderCreateAllIsChecked; }
      set
      {
        detailedPermissionFolderCreateAllIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Folder-CreateAll-IsChecked

    /// <summary>
    /// Null when no creator value was assigned. The default is null, not 0.
    /// </summary>
    public int? CreatedBy { get; set; }
    public bool IsFolderOwner { get; set; }

    // read permissions
    #region Read-None-IsChecked
    private bool detailedPermissionReadNoneIsChecked;
    /// <summary>
    /// The None, OwnObjects and AllObjects levels are three bools rather than one value. A
    /// consistent item has exactly one of them true, but setting AllObjects to true leaves None as
    /// it was.
    /// </summary>
    public bool DetailedPermissionReadNoneIsChecked
    {
      get { return detailedPermissionReadNoneIsChecked; }
      set
      {
        detailedPermissionReadNoneIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Read-None-IsChecked
    #region Read-OwnObjects-IsChecked
    private bool detailedPermissionReadOwnObjectsIsChecked;
    public bool DetailedPermissionReadOwnObjectsIsChecked
    {
      get { return detailedPermissionReadOwnObjectsIsChecked; }
      set
      {
        detailedPermissionReadOwnObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Read-OwnObjects-IsChecked
    #region Read-AllObjects-IsChecked
    private bool detailedPermissionReadAllObjectsIsChecked;
    public bool DetailedPermissionReadAllObjectsIsChecked
    {
      get { return detailedPermissionReadAllObjectsIsChecked; }
      set
      {
        detailedPermissionReadAllObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Read-AllObjects-IsChecked

    // write permissions
    #region Write-None-IsChecked
    private bool detailedPermissionWriteNoneIsChecked;
    /// <summary>
    /// Same three-level pattern as the read options. The write levels are set independently of the
    /// read levels.
    /// </summary>
    public bool DetailedPermissionWriteNoneIsChecked
    {
      get { return detailedPermissionWriteNoneIsChecked; }
      set
      {
        detailedPermissionWriteNoneIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Write-None-IsChecked
    #region Write-OwnObjects-IsChecked
    private bool detailedPermissionWriteOwnObjectsIsChecked;
    public bool DetailedPermissionWriteOwnObjectsIsChecked
    {
      get { return detailedPermissionWriteOwnObjectsIsChecked; }
      set
      {
        detailedPermissionWriteOwnObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Write-OwnObjects-IsChecked
    #region Write-AllObjects-IsChecked
    private bool detailedPermissionWriteAllObjectsIsChecked;
    public bool DetailedPermissionWriteAllObjectsIsChecked
    {
      get { return detailedPermissionWriteAllObjectsIsChecked; }
      set
      {
        detailedPermissionWriteAllObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Write-AllObjects-IsChecked

    // delete permissions
    #region Delete-None-IsChecked
    private bool detailedPermissionDeleteNoneIsChecked;
    /// <summary>
    /// Same three-level pattern again, independent of both the read and the write levels.
    /// </summary>
    public bool DetailedPermissionDeleteNoneIsChecked
    {
      get { return detailedPermissionDeleteNoneIsChecked; }
      set
      {
        detailedPermissionDeleteNoneIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Delete-None-IsChecked
    #region Delete-OwnObjects-IsChecked
    private bool detailedPermissionDeleteOwnObjectsIsChecked;
    public bool DetailedPermissionDeleteOwnObjectsIsChecked
    {
      get { return detailedPermissionDeleteOwnObjectsIsChecked; }
      set
      {
        detailedPermissionDeleteOwnObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Delete-OwnObjects-IsChecked
    #region Delete-AllObjects-IsChecked
    private bool detailedPermissionDeleteAllObjectsIsChecked;
    public bool DetailedPermissionDeleteAllObjectsIsChecked
    {
      get { return detailedPermissionDeleteAllObjectsIsChecked; }
      set
      {
        detailedPermissionDeleteAllObjectsIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Delete-AllObjects-IsChecked

    // administrative permissions
    #region Administrative-User-IsChecked
    private bool detailedPermissionsAdministrativeUserIsChecked;
    /// <summary>
    /// The User and Administrator flags are a pair with no coupling. Both may be true or both false
    /// unless the caller keeps them apart.
    /// </summary>
    public bool DetailedPermissionsAdministrativeUserIsChecked
    {
      get { return detailedPermissionsAdministrativeUserIsChecked; }
      set
      {
        detailedPermissionsAdministrativeUserIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Administrative-User-IsChecked
    #region Administrative-Administrator-IsChecked
    private bool detailedPermissionsAdministrativeAdministratorIsChecked;
    public bool DetailedPermissionsAdministrativeAdministratorIsChecked
    {
      get { return detailedPermissionsAdministrativeAdministratorIsChecked; }
      set
      {
        detailedPermissionsAdministrativeAdministratorIsChecked = value;
        OnPropertyChanged();
      }
    }
    #endregion Administrative-Administrator-IsChecked

    /// <summary>
    /// Null until assigned, so a zero entity and an absent one stay distinguishable.
    /// </summary>
    public int? Entity { get; set; }
    public string DisplayName { get; set; }

    /// <summary>
    /// These are public fields, not properties. WPF binds only to properties, so these serve code
    /// rather than the view and never raise PropertyChanged.
    /// </summary>
    public ExtendedObjectPermission FileExtendedObjectPermission;
    public ExtendedPermission DirectoryExtendedPermission;

    /// <summary>
    /// The arrays default to null until assigned. Code that reads them must check for null as well
    /// as for an empty array.
    /// </summary>
    public ObjectPermission[] FileObjectPermission;
    public Permission[] DirectoryPermission;
    #endregion Content
    #endregion Permission dialog

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Copying the delegate to a local means a handler that another thread unsubscribes after the
      // null test cannot cause a NullReferenceException. The property name comes from the caller
      // through CallerMemberName.
      PropertyChangedEventHandler handler = PropertyChanged;
      handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
