/*
 * Holds one node of a folder-selection tree as bindable state. Children and Parent link nodes both
 * ways, so a tree can be walked down or up from any node. The check box state, enablement and
 * visibility, the icon and the tooltip raise PropertyChanged on every set, so a bound view redraws
 * them. All other members are plain auto-properties and notify nothing when changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using FontAwesome.WPF;
using ZenneNor.CyleVel.Annotations;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.UI.ViewModel
{
  public class FolderNodeData : INotifyPropertyChanged
  {
    /// <summary>
    /// Nullable so the check box can hold a third, indeterminate state (null) besides true and
    /// false.
    /// </summary>
    private bool? _checkBoxIsChecked;
    private bool _checkBoxIsEnabled;
    private string _toolTip;
    private Visibility _checkBoxVisibility;
    private FontAwesomeIcon _icon;

    public List<FolderNodeData> Children { get; set; }

    public bool IsExpanded { get; set; }
    public bool IsCollapsed { get; set; }

    public bool? CheckBoxIsChecked
    {
      get { return _checkBoxIsChecked; }
      set
      {
        _checkBoxIsChecked = value;
        // Raises on every assignment, with no equality check, so assigning the current value still
        // notifies the view.
        OnPropertyChanged();
      }
    }

    public bool CheckBoxIsEnabled
    {
      get { return _checkBoxIsEnabled; }
      set
      {
        _checkBoxIsEnabled = value;
        OnPropertyChanged();
      }
    }

    public DriveMeta MetaData { get; set; }
    public string Title { get; set; }
    public string OriginalTitle { get; set; }
    public FolderNodeData Parent { get; set; }

    public FontAwesomeIcon Icon
    {
      get { return _icon; }
      set
      {
        _icon = value;
        OnPropertyChanged();
      }
    }

    public Visibility CheckBoxVisibility
    {
      get { return _checkBoxVisibility; }
      set
      {
        _checkBoxVisibility = value;
        OnPropertyChanged();
      }
    }

    public FolderMapping FolderMapping { get; set; }
    /// <summary>
    /// True only when all four links are null; Path, FolderMapping, OriginalTitle and Icon are not
    /// checked, so a node with only a Path set still counts as empty.
    /// </summary>
    public bool IsEmpty => Children == null && MetaData == null && Title == null && Parent == null;

    public string Path { get; set; }
    public bool? OldState { get; set; }

    public string ToolTip
    {
      get { return _toolTip; }
      set
      {
        _toolTip = value;
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Copying the delegate to a local keeps a handler that another thread removes between the
      // null test and the call from causing a NullReferenceException.
      PropertyChangedEventHandler handler = PropertyChanged;
      handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
