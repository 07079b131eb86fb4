/*
 * Backs a WPF dialog in which the user picks which remote drive folders of an account are
 * synchronised, keeping a working copy of the account's folder mappings in step with a lazily
 * loaded tree of FolderNodeData nodes. The constructor fetches the top-level folders through the
 * account's executor and marks each node checked, unchecked or indeterminate from the existing
 * mappings. It also gives each folder that reports subfolders a placeholder child. Expanding a
 * node replaces that placeholder with one level of real children. The check and uncheck commands
 * edit FolderMappings so that a checked folder's mapping replaces those below it, and unchecking
 * inside a mapped folder splits that mapping into mappings for the siblings along the path. Save
 * closes the dialog with the current mapping list, and cancel closes it without one.
 */
namespace ZenneNor.CyleVel.UI.ViewModel
{
    using Alphaleonis.Win32.Filesystem;
    using Microsoft.Practices.Prism.Commands;
    using ZenneNor.CyleVel.Configuration;
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.Util.Graphic;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.CyleVel.i18n;
    using ZenneNor.CyleVel.UI.Theming;
    using ZenneNor.Public.Ajax;
    using ZenneNor.Public.Ajax.Drive;
    using ZenneNor.PublicUI.WPF.MVVM;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using BaseRequest = Public.Ajax.BaseRequest<Public.Ajax.Drive.DriveSubfoldersResponse>;

    public class SelectFolderToSynchronizeViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        /// The account whose mappings are edited; its MainFolderPath roots every node path and its
        /// Id goes into each new FolderMapping.
        /// </summary>
        private readonly Account _account;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Executor obtained from the connection manager and used for every subfolder request, both
        /// in the constructor and on each expand.
        /// </summary>
        private readonly Executor _executor;
        private readonly ITranslationManager _translationManager;
        /// <summary>
        /// Re-entrancy guard: while false, the check and uncheck command handlers do nothing, so
        /// checkbox changes made by the code itself (cascading to children or parents) are not
        /// treated as user clicks. Each place that clears it sets it back to true afterwards.
        /// </summary>
        private bool _checkUncheckActivated = true;
        private ICommand _cancelCommand;
        /// <summary>
        /// These commands take the raw RoutedEventArgs so the handlers can read OriginalSource to
        /// find the node and set Handled.
        /// </summary>
        private DelegateCommand<RoutedEventArgs> _checkCommandWithEventArgs;
        private DelegateCommand<RoutedEventArgs> _collapseCommandWithEventArgs;
        private DelegateCommand<RoutedEventArgs> _expandCommandWithEventArgs;
        private DelegateCommand<RoutedEventArgs> _uncheckCommandWithEventArgs;

        private ICommand _singleClickCommand;
        /// <summary>
        /// Backing field for OkButtonEnabled; it is true only while at least one mapping is
        /// selected and is recomputed after each check or uncheck.
        /// </summary>
        private bool _okButtonEnabled;
        private ICommand _saveCommand;
        private int _treeViewMaxHeight;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectFolderToSynchronizeViewModel"/> class.
        /// </summary>
        /// <param name="account">The account.</param>
        public SelectFolderToSynchronizeViewModel(Account account)
        {
            // Any failure while building the tree, including the subfolder request, is caught
            // below and shown in a message box. The constructor still completes, so the dialog
            // opens with whichever nodes were added before the failure.
            try
            {
                // A true result from the helper gives the tree a maximum height of 450, and false
                // gives 600.
                bool is_4K_resolution = ScalingHelper.GetScalingFactor();
                this.TreeViewMaxHeight = (is_4K_resolution ? 450 : 600);

                Logger.Info("Entering SelectFolderToSynchronize dialog...");
                this._account = account;
                Logger.Verbose("Main foldermapping is: {0}", this._account.ShortDescription);
                // The account's list is copied into a new list, so adding or removing mappings
                // here does not change the account's own list. The FolderMapping objects
                // themselves are shared with the account.
                this.FolderMappings = new List<FolderMapping>(this._account.FolderMappings);
                // An account without mappings opens with OK disabled.
                this.OkButtonEnabled = this.FolderMappings.Count > 0;
                Logger.Verbose("Found overall {0} foldermappings: {1}", this.FolderMappings.Count.ToString(), string.Join(", ", this.FolderMappings.Select((x) => x.ShortDescription).ToArray()));
                this._translationManager = IocContainer.Get<ITranslationManager>();
                this._configuration = IocContainer.Get<IConfiguration>();
                this._executor = IocContainer.Get<Core.Authentication.IConnectionManager>().GetExecutor(this._account, true);

                this.TreeViewElements = new ObservableCollection<FolderNodeData>();

                // Missing credentials are taken from the account's handler when it is a
                // CredentialAuthenticationHandler; for any other handler type the null-conditional
                // yields null.
                if (string.IsNullOrEmpty(this._executor.Settings.Username))
                    this._executor.Settings.Username = (account.AuthenticationHandler as CredentialAuthenticationHandler)?.Username;
                if (string.IsNullOrEmpty(this._executor.Settings.Password))
                    this._executor.Settings.Password = (account.AuthenticationHandler as CredentialAuthenticationHandler)?.Password;

                // A null folder id requests the top-level folders; the call is made synchronously
                // inside the constructor.
                var driveSubfoldersRequest = new DriveSubfoldersRequest(null);
                var driveSubfoldersResponse = driveSubfoldersRequest.GetResponse(this._executor);

                foreach (var f in driveSubfoldersResponse.Subfolders)
                {
                    // Three named top-level folders can be hidden by configuration flags; a
                    // skipped folder gets no node at all.
                    if (!this._configuration.SelectiveSyncMyFilesAvailable && f.Name == "My files")
                    {
                        Logger.Verbose("Configuration: Disable selective sync of my files...");
                        continue;
                    }

                    if (!this._configuration.SelectiveSyncPublicAvailable && f.Name == "Public files")
                    {
                        Logger.Verbose("Configuration: Disable selective sync of public files...");
                        continue;
                    }

                    if (!this._configuration.SelectiveSyncSharedAvailable && f.Name == "Shared files")
                    {
                        Logger.Verbose("Configuration: Disable selective sync of shared files...");
                        continue;
                    }

                    Logger.Verbose("Adding subfolder {0}", f.Name);

                    // Top-level nodes have no parent; they start unchecked and their state is
                    // refined from the mappings below.
                    var folderNodeData = new FolderNodeData();
                    folderNodeData.IsExpanded = false;
                    folderNodeData.CheckBoxIsChecked = false;
                    folderNodeData.OldState = false;
                    folderNodeData.MetaData = f;
                    folderNodeData.Parent = null;
                    folderNodeData.CheckBoxIsEnabled = true;
                    // Paths always end with a backslash so the StartsWith tests compare whole
                    // folder names. For example, with main folder "D:\Sync", "D:\Sync\Docs2\" does
                    // not start with "D:\Sync\Docs\".
                    folderNodeData.Path = Path.Combine(this._account.MainFolderPath, f.Name) + @"\";
                    folderNodeData.Title = f.LocalizedName ?? f.Name;
                    folderNodeData.OriginalTitle = f.Name;
                    // Folders flagged NotSynchronizable stay in the tree for browsing but show no
                    // checkbox.
                    folderNodeData.CheckBoxVisibility = f.NotSynchronizable ? Visibility.Collapsed : Visibility.Visible;

                    // An exact path match means this whole folder is already mapped. The existing
                    // mapping object is reused, so later Contains and Remove calls on
                    // FolderMappings find it.
                    var folderMapping = this.FolderMappings.Find(x => x.LocalFolderPath == folderNodeData.Path);

                    if (folderMapping != null)
                    {
                        folderNodeData.FolderMapping = folderMapping;
                        folderNodeData.CheckBoxIsChecked = true;
                        folderNodeData.OldState = true;
                    }
                    else
                    {
                        // An unmapped folder still gets a ready mapping (fresh GUID, remote id,
                        // name, local path and account id). Checking it later then only needs to
                        // add this object to FolderMappings.
                        folderNodeData.FolderMapping = new FolderMapping(Guid.NewGuid().ToString(), f.Id, f.Name, folderNodeData.Path, this._account.Id);

                        // The node is indeterminate when some mapping lies below this folder. For
                        // example, a mapping for "D:\Sync\My files\Reports\" makes "D:\Sync\My
                        // files\" show null.
                        if (this.FolderMappings.Any(x => x.LocalFolderPath.StartsWith(folderNodeData.Path)))
                        {
                            folderNodeData.CheckBoxIsChecked = null;
                            folderNodeData.OldState = null;
                        }
                        else
                        {
                            folderNodeData.CheckBoxIsChecked = false;
                            folderNodeData.OldState = false;
                        }
                    }

                    // A single empty FolderNodeData stands in for the children that are not yet
                    // loaded. ExpandCommandWithEventArgsInternal detects this lone placeholder and
                    // replaces it with real children through CreateNodeNonIterate.
                    if (folderNodeData.MetaData.HasSubfolders == true) // HasSubfolders == true may not be always the correct case
                    {
                        folderNodeData.Children = new List<FolderNodeData> { new FolderNodeData() };
                    }

                    // For "Public files", when the configured Company equals the literal in the
                    // code, the checkbox is disabled. Its state then only shows whether something
                    // below is mapped (null) or not (false), and the tooltip comes from the
                    // translation manager.
                    if (f.Name == "Public files" && IocContainer.Get<IConfiguration>().Company == "ZenneNor")
                    {
                        if (this.FolderMappings.Any(x => x.LocalFolderPath.StartsWith(folderNodeData.Path)))
                        {
                            folderNodeData.CheckBoxIsEnabled = false;
                            folderNodeData.CheckBoxIsChecked = null;
                            folderNodeData.OldState = null;
                        }
                        else
                        {
                            folderNodeData.CheckBoxIsEnabled = false;
                            folderNodeData.CheckBoxIsChecked = false;
                            folderNodeData.OldState = false;
                        }

                        folderNodeData.ToolTip = IocContainer.Get<ITranslationManager>().Translate("SelectFolderToSynchronize_Public_ToolTip").ToString(); ;
                    }

                    if (folderNodeData.MetaData.HasSubfolders == true) // HasSubfolders == true may not be always the correct case
                    {
                        folderNodeData.Children = new List<FolderNodeData>();
                        folderNodeData.Children.Add(new FolderNodeData());
                    }

                    // TreeViewElements is observable, so each Add already notifies the view; the
                    // explicit property notification follows each addition as well.
                    this.TreeViewElements.Add(folderNodeData);
                    this.OnPropertyChanged(nameof(this.TreeViewElements));
                }

                // The test runs over the full response, so a "Shared files" folder hidden by
                // configuration above still prevents this extra node.
                if (driveSubfoldersResponse.Subfolders.All((x) => x.Name != "Shared files"))
                {
                    // The condition reads the standard account from DirectoryManager rather than
                    // this dialog's account, and looks for a mapping with remote folder id "10".
                    // Only then is a node with that id built locally.
                    if (DirectoryManager.Instance.StandardAccount.FolderMappings.Any((x) => x.RemoteFolderId == "10"))
                    {
                        var folderNodeData = new FolderNodeData();
                        folderNodeData.IsExpanded = false;
                        folderNodeData.CheckBoxIsChecked = false;
                        folderNodeData.OldState = false;

                        const string id = "10";
                        var name = Globals.MySharesString;
                        var localizedName = this._translationManager.Translate("SpecialDirectory_Caption_Shared").ToString();
                        const bool hasSubfolders = false;
                        const bool notSynchronizable = false;

                        // The metadata is built here rather than fetched and has no subfolders, so
                        // this node gets no placeholder child and cannot be expanded.
                        folderNodeData.MetaData = new DriveMeta { HasSubfolders = hasSubfolders, Id = id, Name = name, LocalizedName = localizedName };
                        folderNodeData.Parent = null;
                        folderNodeData.CheckBoxIsEnabled = true;
                        folderNodeData.Path = Path.Combine(this._account.MainFolderPath, name) + @"\";
                        folderNodeData.Title = localizedName ?? name;
                        folderNodeData.OriginalTitle = name;
                        folderNodeData.CheckBoxVisibility = notSynchronizable ? Visibility.Collapsed : Visibility.Visible;

                        // The mapping state of this node is derived exactly as for the fetched
                        // top-level folders above: exact match, then a mapping below, then
                        // unchecked.
                        var folderMapping = this.FolderMappings.Find(x => x.LocalFolderPath == folderNodeData.Path);

                        if (folderMapping != null)
                        {
                            folderNodeData.FolderMapping = folderMapping;
                            folderNodeData.CheckBoxIsChecked = true;
                            folderNodeData.OldState = true;
                        }
                        else
                        {
                            folderNodeData.FolderMapping = new FolderMapping(Guid.NewGuid().ToString(), id, name, folderNodeData.Path, this._account.Id);

                            if (this.FolderMappings.Any(x => x.LocalFolderPath.StartsWith(folderNodeData.Path)))
                            {
                                folderNodeData.CheckBoxIsChecked = null;
                                folderNodeData.OldState = null;
                            }
                            else
                            {
                                folderNodeData.CheckBoxIsChecked = false;
                                folderNodeData.OldState = false;
                            }
                        }

                        if (folderNodeData.MetaData.HasSubfolders == true) // HasSubfolders == true may not be always the correct case
                        {
                            folderNodeData.Children = new List<FolderNodeData> { new FolderNodeData() };
                        }

                        if (folderNodeData.MetaData.HasSubfolders == true) // HasSubfolders == true may not be always the correct case
                        {
                            folderNodeData.Children = new List<FolderNodeData>();
                            folderNodeData.Children.Add(new FolderNodeData());
                        }

                        this.TreeViewElements.Add(folderNodeData);
                        this.OnPropertyChanged(nameof(this.TreeViewElements));
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message and stack trace are logged; the user sees the exception message
                // with the application name as caption.
                Logger.Error("Error constructor SelectFolderToSynchronize: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                MessageBox.Show(e.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the folder mappings.
        /// </summary>
        /// <value>
        /// The folder mappings.
        /// </value>
        public List<FolderMapping> FolderMappings { get; set; }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public ICommand SaveCommand
        {
            // Each command is created on first access and cached in its field, so bindings always
            // receive the same instance.
            get { return this._saveCommand ?? (this._saveCommand = new RelayCommand(this.SaveCommandInternal)); }
        }

        /// <summary>
        /// Gets the cancell command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand
        {
            get { return this._cancelCommand ?? (this._cancelCommand = new RelayCommand(this.CancelCommandInternal)); }
        }

        /// <summary>
        /// Gets the tree view elements.
        /// </summary>
        /// <value>
        /// The tree view elements.
        /// </value>
        public ObservableCollection<FolderNodeData> TreeViewElements { get; }

        /// <summary>
        /// Gets the icon logo.
        /// </summary>
        /// <value>
        /// The icon logo.
        /// </value>
        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        /// <summary>
        /// Gets the title main window.
        /// </summary>
        /// <value>
        /// The title main window.
        /// </value>
        public string TitleMainWindow => $"{this._configuration.ApplicationNameInApp} - {this._translationManager.Translate("Permission_Detail_Folder")}";

        /// <summary>
        /// Gets the title text.
        /// </summary>
        /// <value>
        /// The title text.
        /// </value>
        public string TitleText => this._translationManager.Translate("Misc_Btn_Share").ToString();

        /// <summary>
        /// Gets the expand command with event arguments.
        /// </summary>
        /// <value>
        /// The expand command with event arguments.
        /// </value>
        public DelegateCommand<RoutedEventArgs> ExpandCommandWithEventArgs
        {
            get { return this._expandCommandWithEventArgs ?? (this._expandCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(this.ExpandCommandWithEventArgsInternal)); }
        }

        /// <summary>
        /// Gets the collapse command with event arguments.
        /// </summary>
        /// <value>
        /// The collapse command with event arguments.
        /// </value>
        public DelegateCommand<RoutedEventArgs> CollapseCommandWithEventArgs
        {
            get { return this._collapseCommandWithEventArgs ?? (this._collapseCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(this.CollapseCommandWithEventArgsInternal)); }
        }

        /// <summary>
        /// Gets the check command with event arguments.
        /// </summary>
        /// <value>
        /// The check command with event arguments.
        /// </value>
        public DelegateCommand<RoutedEventArgs> CheckCommandWithEventArgs
        {
            get { return this._checkCommandWithEventArgs ?? (this._checkCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(this.CheckCommandWithEventArgsInternal)); }
        }

        /// <summary>
        /// Gets the uncheck command with event arguments.
        /// </summary>
        /// <value>
        /// The uncheck command with event arguments.
        /// </value>
        public DelegateCommand<RoutedEventArgs> UncheckCommandWithEventArgs
        {
            get { return this._uncheckCommandWithEventArgs ?? (this._uncheckCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(this.UncheckCommandWithEventArgsInternal)); }
        }

        /// <summary>
        /// Gets the single click command.
        /// </summary>
        /// <value>
        /// The single click command.
        /// </value>
        public ICommand SingleClickCommand
        {
            // Typed as object because the handler itself tests whether the parameter is a
            // FolderNodeData and ignores anything else.
            get { return this._singleClickCommand ?? (this._singleClickCommand = new DelegateCommand<object>(this.SingleClickCommandInternal)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ok button enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [ok button enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool OkButtonEnabled
        {
            get => this._okButtonEnabled;
            set
            {
                this._okButtonEnabled = value;
                this.OnPropertyChanged(nameof(this.OkButtonEnabled));
            }
        }

        /// <summary>
        /// Set once in the constructor from the scaling result; the setter notifies so the view
        /// picks up the value.
        /// </summary>
        public int TreeViewMaxHeight
        {
            get => this._treeViewMaxHeight;
            set
            {
                this._treeViewMaxHeight = value;
                this.OnPropertyChanged(nameof(this.TreeViewMaxHeight));
            }
        }

        #endregion Properties

        #region Internal Methods

        /// <summary>
        /// Saves the command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SaveCommandInternal(object obj)
        {
            Logger.Verbose("Following foldermappings are selected: {0}", string.Join(", ", this.FolderMappings.Select((x) => x.ShortDescription).ToArray()));
            // The list handed back is the current FolderMappings, which the check command may have
            // replaced with a new List instance. The receiver therefore has to take it from the
            // event arguments rather than from the account.
            this.OnRequestClosing(new DialogResultEventArgs { DialogResult = true, FolderMappings = this.FolderMappings });
        }

        /// <summary>
        /// Depth-first, pre-order collection of every node under fnd (fnd included) whose checkbox
        /// is true. Nodes that are false or indeterminate are not added, but their children are
        /// still searched.
        /// </summary>
        private void GetAllCheckedFolders(List<FolderNodeData> list, FolderNodeData fnd)
        {
            if (fnd.CheckBoxIsChecked == true)
                list.Add(fnd);

            if (fnd.Children != null && fnd.Children.Count > 0)
            {
                foreach (var fndSub in fnd.Children)
                {
                    this.GetAllCheckedFolders(list, fndSub);
                }
            }
        }

        /// <summary>
        /// Cancels the command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void CancelCommandInternal(object obj)
        {
            // Closing with false and no mappings leaves the account's own list untouched, since
            // all edits were made on the copy.
            this.OnRequestClosing(new DialogResultEventArgs { DialogResult = false });
        }

        /// <summary>
        /// Expands the command with event arguments internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExpandCommandWithEventArgsInternal(RoutedEventArgs obj)
        {
            try
            {
                var folderNodeData = (obj.OriginalSource as TreeViewItem)?.Header as FolderNodeData;

                // Marking the event handled keeps handlers further up the bubbling route, such as
                // those of ancestor TreeViewItems, from treating it as their own expand.
                obj.Handled = true;

                if (folderNodeData != null)
                {
                    // A node without any children, not even a placeholder, has nothing to show, so
                    // its state is left as it is.
                    if (folderNodeData.Children == null || folderNodeData.Children.Count == 0) return;

                    folderNodeData.IsCollapsed = false;
                    folderNodeData.IsExpanded = true;

                    // An expanded parent that is not checked shows plain unchecked rather than
                    // indeterminate, because its children now show their own states; collapsing
                    // turns it back to null. The flag is cleared so the resulting checkbox event
                    // is not taken as the user unchecking the folder.
                    if (folderNodeData.CheckBoxIsChecked != true)
                    {
                        if (this.CheckIfChildrenAreSelected(folderNodeData))
                        {
                            this._checkUncheckActivated = false;
                            folderNodeData.CheckBoxIsChecked = false;
                            this._checkUncheckActivated = true;
                        }
                        else if (folderNodeData.Children.Count > 0 && folderNodeData.Children.FirstOrDefault() != null)
                        {
                            // A node whose first child is still the placeholder is also set to
                            // false before its children are loaded.
                            if (folderNodeData.Children.FirstOrDefault()?.IsEmpty == true)
                            {
                                this._checkUncheckActivated = false;
                                folderNodeData.CheckBoxIsChecked = false;
                                this._checkUncheckActivated = true;
                            }
                        }
                    }

                    // Children load only on the first expand; once real children replace the lone
                    // placeholder, this test fails on later expands.
                    if (folderNodeData.Children?.Count == 1 && folderNodeData.Children[0].IsEmpty == true)
                    {
                        // Create node
                        this.CreateNodeNonIterate(folderNodeData, folderNodeData.CheckBoxIsEnabled);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error expanding node: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Collapses with event arguments internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void CollapseCommandWithEventArgsInternal(RoutedEventArgs obj)
        {
            try
            {
                if ((obj.OriginalSource as TreeViewItem)?.Header is FolderNodeData folderNodeData)
                {
                    folderNodeData.IsCollapsed = true;
                    folderNodeData.IsExpanded = false;

                    // A collapsed node with a selection somewhere below shows indeterminate. Both
                    // CheckBoxIsChecked and OldState become null, which the uncheck handler later
                    // treats as a request to check the node.
                    if (folderNodeData.CheckBoxIsChecked != true)
                    {
                        if (this.CheckIfChildrenAreSelected(folderNodeData))
                        {
                            folderNodeData.CheckBoxIsChecked = null;
                            folderNodeData.OldState = null;
                        }
                    }
                }
                obj.Handled = true;
            }
            catch (Exception e)
            {
                Logger.Error("Error collapsing node: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Determines whether [check children are selected] [the specified parent].
        /// </summary>
        /// <param name="fnd">The parent.</param>
        private bool CheckIfChildrenAreSelected(FolderNodeData fnd)
        {
            // A direct child counts as selected when it is checked, or when it is indeterminate
            // and is not the unloaded placeholder (IsEmpty false).
            if (fnd.Children?.Any((x) => x.CheckBoxIsChecked == true || (x.CheckBoxIsChecked == null && x.IsEmpty == false)) == true) return true;

            // Otherwise the search recurses, so a checked grandchild under an unchecked child also
            // yields true. A null Children list ends that branch with false.
            return fnd.Children != null && fnd.Children.Any(this.CheckIfChildrenAreSelected);
        }

        /// <summary>
        /// Checks the command with event arguments internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void CheckCommandWithEventArgsInternal(RoutedEventArgs obj)
        {
            try
            {
                // When the flag is cleared the mapping and display update is skipped, but the OK
                // state is still re-evaluated below.
                if (this._checkUncheckActivated)
                {
                    var folderNodeData = (obj.OriginalSource as CheckBox)?.CommandParameter as FolderNodeData;

                    obj.Handled = true;

                    // Every mapping at or below the checked folder is collected (its own path is a
                    // prefix of itself) and replaced by this folder's single mapping. For example,
                    // with mappings "...\My files\A\" and "...\My files\B\", checking "...\My
                    // files\" leaves only "...\My files\".
                    var others = this.FolderMappings.Where((x) => folderNodeData != null && x.LocalFolderPath.StartsWith(folderNodeData.FolderMapping.LocalFolderPath)).ToList();

                    // Except returns a new list, so FolderMappings refers to a different List
                    // instance after every check.
                    this.FolderMappings = this.FolderMappings.Except(others).ToList();

                    // If the folder's own mapping was already in the list, it was removed with the
                    // others, so it is added back here.
                    if (!this.FolderMappings.Contains(folderNodeData.FolderMapping))
                        this.FolderMappings.Add(folderNodeData.FolderMapping);

                    folderNodeData.OldState = true;
                    folderNodeData.CheckBoxIsChecked = true;

                    // Children are ticked for display only; they get no mappings of their own
                    // because the parent's mapping covers them.
                    if (folderNodeData.Children != null && folderNodeData.Children.Count > 0 && folderNodeData.Children[0] != null)
                    {
                        foreach (var child in folderNodeData.Children)
                        {
                            this._checkUncheckActivated = false;
                            CheckAllSubNodes(child);
                            this._checkUncheckActivated = true;
                        }
                    }

                    // Every ancestor is shown unchecked, since a selected folder is stored as its
                    // own mapping and not through its parents.
                    if (folderNodeData.Parent != null)
                    {
                        this._checkUncheckActivated = false;
                        this.UncheckParentNodes(folderNodeData);
                        this._checkUncheckActivated = true;
                    }
                }

                this.OkButtonEnabled = this.FolderMappings.Count > 0;
            }
            catch (Exception e)
            {
                Logger.Error("Error checking node: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Display-only counterpart of CheckAllSubNodes: it sets the node and its loaded
        /// descendants to false without touching FolderMappings. The condition holds for both true
        /// and null. Recursion stops at a node whose first child is the placeholder.
        /// </summary>
        private static void UncheckAllSubNodes(FolderNodeData folderNodeData)
        {
            try
            {
                if (folderNodeData.CheckBoxIsChecked != false || folderNodeData.CheckBoxIsChecked == null)
                {
                    folderNodeData.CheckBoxIsChecked = false;
                    folderNodeData.OldState = false;
                }

                if (folderNodeData.Children != null && folderNodeData.Children.Count > 0 && !folderNodeData.Children[0].IsEmpty)
                    foreach (var child in folderNodeData.Children)
                    {
                        UncheckAllSubNodes(child);
                    }
            }
            catch (Exception e)
            {
                Logger.Error("Error unchecking all subnodes: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Same walk as UncheckAllSubNodes, but each visited node's mapping is also removed from
        /// FolderMappings, so the whole loaded subtree ends up unselected and unmapped.
        /// </summary>
        private void UncheckAllSubNodesAndRemoveFolderMappings(FolderNodeData folderNodeData)
        {
            try
            {
                if (this.FolderMappings.Contains(folderNodeData.FolderMapping))
                    this.FolderMappings.Remove(folderNodeData.FolderMapping);

                if (folderNodeData.CheckBoxIsChecked != false || folderNodeData.CheckBoxIsChecked == null)
                {
                    folderNodeData.CheckBoxIsChecked = false;
                    folderNodeData.OldState = false;
                }

                if (folderNodeData.Children != null && folderNodeData.Children.Count > 0 && !folderNodeData.Children[0].IsEmpty)
                    foreach (var child in folderNodeData.Children)
                    {
                        this.UncheckAllSubNodesAndRemoveFolderMappings(child);
                    }
            }
            catch (Exception e)
            {
                Logger.Error("Error unchecking all subnodes: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Walks up from the node's parent to the first ancestor whose mapping is in
        /// FolderMappings. It returns that ancestor and the node directly below it on the path,
        /// which is the starting node when the parent itself is mapped. For example, in Root &gt; A
        /// &gt; A1 with only Root mapped, starting at A1 returns (Root, A). Without a mapped
        /// ancestor, the first item is null and the second is the topmost ancestor.
        /// </summary>
        private Tuple<FolderNodeData, FolderNodeData> FindRootFolder(FolderNodeData folderNodeData)
        {
            try
            {
                var parentFolderNodeData = folderNodeData.Parent;
                var prevParentFolderNodeData = folderNodeData;

                while (parentFolderNodeData != null)
                {
                    if (this.FolderMappings.Contains(parentFolderNodeData.FolderMapping))
                    {
                        break;
                    }

                    prevParentFolderNodeData = parentFolderNodeData;

                    parentFolderNodeData = parentFolderNodeData.Parent;
                }
                return Tuple.Create(parentFolderNodeData, prevParentFolderNodeData);
            }
            catch (Exception e)
            {
                Logger.Error("Error finding root folder: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                // On an exception both items are null, which the uncheck handler treats as having
                // no mapped ancestor.
                return Tuple.Create<FolderNodeData, FolderNodeData>(null, null);
            }
        }

        /// <summary>
        /// Walks from folderNodeData's parent up to rootFolderNodeData, excluding the root, which
        /// must be an ancestor as returned by FindRootFolder. Each ancestor with more than one
        /// child loses its selection display, and its children other than the one leading down to
        /// the unchecked node get mappings.
        /// </summary>
        private void DeselectParents(FolderNodeData folderNodeData, FolderNodeData rootFolderNodeData)
        {
            var parentFolderNodeData = folderNodeData.Parent;
            var prevParentFolderNodeData = folderNodeData;

            while (parentFolderNodeData != rootFolderNodeData)
            {
                // An ancestor with a single child has no siblings to keep, so the walk only passes
                // through it.
                if (parentFolderNodeData.Children.Count > 1)
                {
                    // Expanded ancestors show unchecked and collapsed ones indeterminate, matching
                    // the expand and collapse handlers.
                    parentFolderNodeData.CheckBoxIsChecked = parentFolderNodeData.IsExpanded ? (bool?)false : null;
                    parentFolderNodeData.OldState = parentFolderNodeData.IsExpanded ? (bool?)false : null;

                    this.CreateNewFolderMappings(parentFolderNodeData, prevParentFolderNodeData);

                    // Children that now hold mappings, together with their loaded descendants, are
                    // shown checked.
                    foreach (var child in parentFolderNodeData.Children.Where(fnd => this.FolderMappings.Contains(fnd.FolderMapping)))
                    {
                        CheckAllSubNodes(child);
                    }
                }

                prevParentFolderNodeData = parentFolderNodeData;

                parentFolderNodeData = parentFolderNodeData.Parent;
            }
        }

        /// <summary>
        /// Adds the mapping of every child of rootFolderNodeData except exceptioFolderNodeData,
        /// without checking whether a mapping is already in the list.
        /// </summary>
        private void CreateNewFolderMappings(FolderNodeData rootFolderNodeData, FolderNodeData exceptioFolderNodeData)
        {
            foreach (var fnd in rootFolderNodeData.Children.Where(folderNodeData => folderNodeData != exceptioFolderNodeData))
            {
                this.FolderMappings.Add(fnd.FolderMapping);
            }
        }

        /// <summary>
        /// Unchecks the command with event arguments internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void UncheckCommandWithEventArgsInternal(RoutedEventArgs obj)
        {
            try
            {
                if (this._checkUncheckActivated)
                {
                    var folderNodeData = (obj.OriginalSource as CheckBox)?.CommandParameter as FolderNodeData;

                    // OldState null means the node was indeterminate before this event. That case
                    // goes to the check handler in the else branch, so clicking a partly selected
                    // folder selects it wholly.
                    if (folderNodeData != null && folderNodeData.OldState != null)
                    {
                        folderNodeData.OldState = folderNodeData.CheckBoxIsChecked;
                        // Direct case: the folder itself is mapped, so removing its mapping is
                        // enough. The parents are then re-evaluated, and the subtree is shown
                        // unchecked afterwards.
                        if (this.FolderMappings.Contains(folderNodeData.FolderMapping))
                        {
                            this.FolderMappings.Remove(folderNodeData.FolderMapping);

                            if (folderNodeData.Parent != null)
                            {
                                this._checkUncheckActivated = false;
                                this.CheckIndeterminateParentNodes(folderNodeData.Parent);
                                this._checkUncheckActivated = true;
                            }

                            this._checkUncheckActivated = false;
                            UncheckAllSubNodes(folderNodeData);
                            this._checkUncheckActivated = true;
                        }
                        else
                        {
                            // Inherited case: the folder appears checked only because an ancestor
                            // is mapped, so that mapping is dropped and replaced by mappings for
                            // the siblings along the path. For example, with Root mapped, Root
                            // holding A and B, and A holding A1 and A2, unchecking A1 finds (Root,
                            // A), removes Root and adds B. DeselectParents then adds A2, leaving B
                            // and A2.
                            this._checkUncheckActivated = false;

                            var (rootFolderNodeData, prevParentFolderNodeData) = this.FindRootFolder(folderNodeData);

                            if (rootFolderNodeData != null)
                            {
                                // The whole subtree of the mapped ancestor is cleared first; the
                                // siblings that get mappings are re-checked below.
                                UncheckAllSubNodes(rootFolderNodeData);
                                this.FolderMappings.Remove(rootFolderNodeData.FolderMapping);
                                // A root with a single child has only the path child, so there is
                                // nothing to remap at this level.
                                if (rootFolderNodeData.Children.Count > 1)
                                {
                                    this.CreateNewFolderMappings(rootFolderNodeData, prevParentFolderNodeData);
                                }

                                // The DeselectParents walk runs only when the unchecked node has
                                // siblings; it starts at the node's parent and stops at the root.
                                if (folderNodeData.Parent.Children.Count > 1)
                                {
                                    this.DeselectParents(folderNodeData, rootFolderNodeData);
                                }

                                // The root no longer has a mapping, so it is shown unchecked.
                                rootFolderNodeData.CheckBoxIsChecked = false;
                                rootFolderNodeData.OldState = false;

                                // Children that now hold mappings are shown checked again, along
                                // with their loaded descendants, after UncheckAllSubNodes cleared
                                // the root's subtree.
                                foreach (var child in rootFolderNodeData.Children)
                                {
                                    if (this.FolderMappings.Contains(child.FolderMapping))
                                    {
                                        CheckAllSubNodes(child);
                                    }
                                }

                                // When the node is an only child, the ancestors are re-evaluated
                                // upward by CheckIndeterminateParentNodes instead.
                                if (folderNodeData.Parent.Children.Count == 1)
                                {
                                    rootFolderNodeData.CheckBoxIsChecked = false;
                                    rootFolderNodeData.OldState = false;

                                    if (folderNodeData.Parent != null)
                                    {
                                        this._checkUncheckActivated = false;
                                        this.CheckIndeterminateParentNodes(folderNodeData.Parent);
                                        this._checkUncheckActivated = true;
                                    }
                                }
                            }

                            // The guard is restored here, after all cascading display changes of
                            // the inherited case.
                            this._checkUncheckActivated = true;
                        }
                    }
                    else
                    {
                        this.CheckCommandWithEventArgsInternal(obj);
                    }

                    // OK is re-evaluated from the final list, and the event is marked handled only
                    // when the guard was active.
                    this.OkButtonEnabled = this.FolderMappings.Count > 0;
                    obj.Handled = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error unchecking node: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Singles the click command internal.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SingleClickCommandInternal(object obj)
        {
            if (obj is FolderNodeData folderNodeData)
            {
                // A click on a disabled, collapsed or hidden checkbox is ignored.
                if (folderNodeData.CheckBoxIsEnabled == false)
                    return;

                if (folderNodeData.CheckBoxVisibility == Visibility.Collapsed || folderNodeData.CheckBoxVisibility == Visibility.Hidden)
                    return;

                // A click on an indeterminate node sets it to unchecked and stops; otherwise the
                // value is toggled. Only CheckBoxIsChecked changes here; any mapping change
                // depends on the check and uncheck commands reacting to the checkbox.
                if (folderNodeData.CheckBoxIsChecked == null)
                {
                    folderNodeData.CheckBoxIsChecked = false;
                    return;
                }

                folderNodeData.CheckBoxIsChecked = folderNodeData.CheckBoxIsChecked == null ? (bool?)null : !folderNodeData.CheckBoxIsChecked.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Walks upward setting ancestors to unchecked. A node with one child (or none) is always
        /// set to false. A node with several children is set only when all of them are false, and
        /// the walk stops at the first node with any checked or indeterminate child. For example, a
        /// parent whose children are A (false) and B (true) stays as it is, and its own parents are
        /// not visited.
        /// </summary>
        private void CheckIndeterminateParentNodes(FolderNodeData fnd)
        {
            try
            {
                if (fnd.Children.Count > 1)
                {
                    if (fnd.Children.All((f) => f.CheckBoxIsChecked == false))
                    {
                        fnd.CheckBoxIsChecked = false;
                        fnd.OldState = false;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    fnd.CheckBoxIsChecked = false;
                    fnd.OldState = false;
                }
                if (fnd.Parent != null)
                    this.CheckIndeterminateParentNodes(fnd.Parent);
            }
            catch (Exception e)
            {
                Logger.Error("Error checking indeterminate parent nodes: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Sets every ancestor that is true or false to indeterminate, up to the top level.
        /// Ancestors that are already null are left unchanged, and the walk continues past them.
        /// </summary>
        private void IndeterminateParentNodes(FolderNodeData folderNodeData)
        {
            try
            {
                if (folderNodeData.Parent != null)
                {
                    if (folderNodeData.Parent.CheckBoxIsChecked == true ||
                        folderNodeData.Parent.CheckBoxIsChecked == false)
                    {
                        folderNodeData.Parent.CheckBoxIsChecked = null;
                        folderNodeData.Parent.OldState = null;
                    }
                }

                if (folderNodeData.Parent != null)
                    this.IndeterminateParentNodes(folderNodeData.Parent);
            }
            catch (Exception e)
            {
                Logger.Error("Error indeterminate parent nodes: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Sets every ancestor to false up to the top level; the condition holds for both true and
        /// null.
        /// </summary>
        private void UncheckParentNodes(FolderNodeData folderNodeData)
        {
            try
            {
                if (folderNodeData.Parent != null)
                {
                    if (folderNodeData.Parent.CheckBoxIsChecked != false ||
                        folderNodeData.Parent.CheckBoxIsChecked == null)
                    {
                        folderNodeData.Parent.CheckBoxIsChecked = false;
                        folderNodeData.Parent.OldState = false;
                    }
                }

                if (folderNodeData.Parent != null)
                    this.UncheckParentNodes(folderNodeData.Parent);
            }
            catch (Exception e)
            {
                Logger.Error("Error unchecking parent nodes: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Sets the node and every loaded descendant to checked, stopping where the first child is
        /// the placeholder. Unloaded branches get their state when CreateNodeNonIterate lets
        /// children inherit a checked parent. FolderMappings is not changed.
        /// </summary>
        private static void CheckAllSubNodes(FolderNodeData folderNodeData)
        {
            if (folderNodeData.CheckBoxIsChecked != true || folderNodeData.CheckBoxIsChecked == null)
            {
                folderNodeData.CheckBoxIsChecked = true;
                folderNodeData.OldState = true;
            }

            if (folderNodeData.Children != null && folderNodeData.Children.Count > 0 && !folderNodeData.Children[0].IsEmpty)
            {
                foreach (var child in folderNodeData.Children)
                {
                    CheckAllSubNodes(child);
                }
            }
        }

        /// <summary>
        /// Loads the whole remote subtree eagerly, sending one request per folder that reports
        /// subfolders and recursing without a depth limit. The nodes get no Path or FolderMapping
        /// here. When checkboxes are disabled, each child is shown checked while the guard is
        /// cleared.
        /// </summary>
        private void CreateNode(FolderNodeData folderNodeData, bool checkboxesEnabled)
        {
            folderNodeData.Children = new List<FolderNodeData>();
            var driveSubfoldersRequest = new DriveSubfoldersRequest(folderNodeData.MetaData.Id);
            var driveSubfoldersResponse = driveSubfoldersRequest.GetResponse(this._executor);

            foreach (var f in driveSubfoldersResponse.Subfolders)
            {
                var fnd = new FolderNodeData
                {
                    IsExpanded = false,
                    IsCollapsed = true,
                    CheckBoxIsChecked = false,
                    OldState = false,
                    MetaData = f,
                    Parent = folderNodeData,
                    Title = f.Name,
                    CheckBoxIsEnabled = checkboxesEnabled
                };

                // Set state of observing checkboxes without listener
                if (!checkboxesEnabled)
                {
                    this._checkUncheckActivated = false;
                    fnd.CheckBoxIsChecked = true;
                    fnd.OldState = true;
                    this._checkUncheckActivated = true;
                }

                folderNodeData.Children.Add(fnd);

                if (fnd.MetaData.HasSubfolders == true) // HasSubfolders == true may not be always the correct case
                {
                    this.CreateNode(fnd, checkboxesEnabled);
                }
            }
        }

        /// <summary>
        /// Loads one level of children for folderNodeData, replacing its placeholder. Each child
        /// that reports subfolders gets a placeholder of its own, so deeper levels load on their
        /// own expand.
        /// </summary>
        private void CreateNodeNonIterate(FolderNodeData folderNodeData, bool checkboxesEnabled)
        {
            try
            {
                folderNodeData.IsExpanded = true;
                // Clear removes the placeholder; Children must not be null here, which the expand
                // handler checks before calling.
                folderNodeData.Children.Clear();

                var driveSubfoldersRequest = new DriveSubfoldersRequest(folderNodeData.MetaData.Id);
                var driveSubfoldersResponse = driveSubfoldersRequest.GetResponse(this._executor);

                foreach (var f in driveSubfoldersResponse.Subfolders)
                {
                    var fnd = new FolderNodeData
                    {
                        IsExpanded = false,
                        IsCollapsed = true
                    };

                    // The initial unchecked state is set with the guard cleared, so no command
                    // reacts to it.
                    this._checkUncheckActivated = false;
                    fnd.CheckBoxIsChecked = false;
                    fnd.OldState = false;
                    this._checkUncheckActivated = true;
                    fnd.MetaData = f;
                    fnd.Parent = folderNodeData;
                    // Localized names are shown only when the parent path contains
                    // Globals.MyFilesString; elsewhere the remote name is used.
                    fnd.Title = (((fnd.Parent.Path.Contains(Globals.MyFilesString)) && f.LocalizedName != null) ? f.LocalizedName : f.Name);
                    fnd.OriginalTitle = f.Name;
                    fnd.CheckBoxVisibility = Visibility.Visible;
                    fnd.CheckBoxIsEnabled = true;
                    // The trailing backslash is kept as for top-level nodes so the prefix tests
                    // stay folder-exact.
                    fnd.Path = Path.Combine(fnd.Parent.Path, f.Name) + @"\";

                    // Paths are compared in normalized form, so case and trailing separators do
                    // not matter. SingleOrDefault throws if two mappings normalize to the same
                    // path; the catch then logs the error and the remaining children are not
                    // loaded.
                    var folderMapping = this.FolderMappings.SingleOrDefault(x => NormalizePath(x.LocalFolderPath) == NormalizePath(fnd.Path));

                    // A new mapping object is built even when a match exists, reusing only its Id.
                    // The remote name joins the parent's name with "/", e.g. "My files" and
                    // "Reports" give "My files/Reports". Whether Contains or Remove on
                    // FolderMappings treats it as the existing mapping depends on FolderMapping's
                    // equality.
                    fnd.FolderMapping = new FolderMapping(folderMapping?.Id ?? Guid.NewGuid().ToString(), f.Id, $"{fnd.Parent.FolderMapping.RemoteFolderName}/{f.Name}", fnd.Path, this._account.Id);

                    // A child is checked when some mapping has the same remote folder id.
                    // Otherwise it is indeterminate when a mapping lies below its path, and
                    // otherwise it stays false as set above.
                    if (this.FolderMappings.Find(x => x.RemoteFolderId == fnd.FolderMapping.RemoteFolderId) != null)
                    {
                        fnd.CheckBoxIsChecked = true;
                        fnd.OldState = true;
                    }
                    else if (this.FolderMappings.Any(x => x.LocalFolderPath.StartsWith(fnd.FolderMapping.LocalFolderPath)))
                    {
                        fnd.CheckBoxIsChecked = null;
                        fnd.OldState = null;
                    }

                    // A child of a checked parent is always shown checked, since the parent's
                    // mapping already covers it.
                    if (fnd.Parent.CheckBoxIsChecked == true)
                    {
                        this._checkUncheckActivated = false;
                        fnd.CheckBoxIsChecked = true;
                        fnd.OldState = true;
                        this._checkUncheckActivated = true;
                    }

                    // NotSynchronizable children stay visible for browsing but lose their
                    // checkbox, as at the top level.
                    if (f.NotSynchronizable)
                        fnd.CheckBoxVisibility = Visibility.Collapsed;

                    if (fnd.MetaData.HasSubfolders == true) // HasSubfolders == true may not be always the correct case
                    {
                        fnd.Children = new List<FolderNodeData> { new FolderNodeData() };
                    }

                    folderNodeData.Children.Add(fnd);
                }

                // The children were added to an ordinary List inside an existing node, so the tree
                // property is announced again after the load.
                this.OnPropertyChanged(nameof(this.TreeViewElements));
            }
            catch (Exception e)
            {
                Logger.Error("Error creating node: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Builds the canonical form used for path comparison: the Uri yields the local path,
        /// GetFullPath resolves it, trailing separators are trimmed, and the text is upper-cased
        /// invariantly. For example, "D:\Sync\My files\Reports\" becomes "D:\SYNC\MY
        /// FILES\REPORTS". A relative path makes the Uri constructor throw.
        /// </summary>
        private static string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }

        #endregion Internal Methods
    }
}
