/*
 * Backs a dialog that lets the user pick which folders of a remote drive account are synchronised
 * under a main local folder. The constructor loads the stored folder mappings that share the main
 * mapping's LinkID and builds the top-level tree nodes from one subfolder request, giving each
 * node its own FolderMapping. Deeper levels are fetched only when a node is expanded, by replacing
 * a single placeholder child. The check and uncheck handlers edit the shared folderMappings list
 * and push tri-state checkbox values up and down the tree, guarded by _checkUncheckActivated. Save
 * hands the current list back through OnRequestClosing, and Cancel closes without it.
 */
using FontAwesome.WPF;
using Microsoft.Practices.Prism.Commands;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.ViewModel {
    /// <summary>
    /// Every FolderNodeData in the tree carries a FolderMapping whose LocalFolderPath is the node's
    /// Path, and the handlers below decide what to sync by adding or removing those objects in
    /// folderMappings.
    /// </summary>
    public class SelectFolderToSynchronizeWindowViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel {
        #region Private instance variables
        private readonly IConfiguration _configuration;
        private readonly Executor _executor;
        private readonly FolderMapping _folderMapping;
        private readonly ITranslationManager _translationManager;
        private readonly ObservableCollection<FolderNodeData> _treeViewElements;
        private ICommand _cancelCommand;
        private DelegateCommand<RoutedEventArgs> _checkCommandWithEventArgs;
        private DelegateCommand<RoutedEventArgs> _collapseCommandWithEventArgs;
        private DelegateCommand<RoutedEventArgs> _expandCommandWithEventArgs;
        private ICommand _saveCommand;
        private DelegateCommand<RoutedEventArgs> _uncheckCommandWithEventArgs;

        #endregion

        #region Custom variable

        /// <summary>
        /// Working set of mappings returned on Save. It starts as the stored mappings for the same
        /// LinkID, and the check handler replaces the whole list object with a filtered copy, so
        /// other code should read the property again rather than keep a reference to an older list.
        /// </summary>
        public List<FolderMapping> folderMappings { get; set; }

        #region Check state variables

        /// <summary>
        /// Cleared around programmatic changes to CheckBoxIsChecked, and restored to true
        /// afterwards. Any check or uncheck handler that runs while it is false skips its mapping
        /// work, so only the user's own click reshapes the list.
        /// </summary>
        private bool _checkUncheckActivated = true;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Any exception is logged and swallowed, so the dialog still opens, showing the nodes
        /// added before the failure; fields assigned after the failing step stay null.
        /// </summary>
        public SelectFolderToSynchronizeWindowViewModel(FolderMapping folderMapping) {
            try {
                Logger.Info("Entering SelectFolderToSnchronize dialog...");
                Logger.Verbose("Main foldermapping is: {0}", folderMapping.ShortDescription);
                // Loads every stored mapping that shares the main mapping's LinkID, so folders
                // that are already synchronised can be shown as checked.
                folderMappings = IocContainer.Get<IConfiguration>().GetAllFolderMappingsWithID(folderMapping.LinkID,false);

                Logger.Verbose("Found overall {0} foldermappings: {1}", folderMappings.Count.ToString(), string.Join(", ", folderMappings.Select(x => x.ShortDescription).ToArray()));

                _folderMapping = folderMapping;
                // The same executor is reused by every later subfolder request made when nodes are
                // expanded.
                _executor = IocContainer.Get<IConnectionManager>().GetExecutor(_folderMapping.Account, true);
                _translationManager = IocContainer.Get<ITranslationManager>();
                _configuration = IocContainer.Get<IConfiguration>();

                _treeViewElements = new ObservableCollection<FolderNodeData>();

                // A null folder id requests the top level of the drive.
                var request = new DriveSubfoldersRequest(null);

                var response = request.GetResponse(_executor);
                // A folder is skipped when the configuration disables its feature, and folders
                // flagged NotSynchronizable are never added.
                foreach (var meta in response.Subfolders) {
                    // Apply configuration to filter out any unused/unwanted folders
                    if (!_configuration.SelectiveSyncMyFilesAvailable && meta.Name == "My files") {
                        Logger.Verbose("Configuration: Disable selective sync of my files...");
                        continue;

                    } else if (!_configuration.SelectiveSyncPublicAvailable && meta.Name == "Public files") {
                        Logger.Verbose("Configuration: Disable selective sync of public files...");
                        continue;

                    } else if (!_configuration.SelectiveSyncSharedAvailable && meta.Name == "Shared files") {
                        Logger.Verbose("Configuration: Disable selective sync of shared files...");
                        continue;
                    }

                    Logger.Verbose("Adding subfolder {0}", meta.Name);

                    if (!meta.NotSynchronizable) {
                            // Path is MainFolderPath plus the folder name plus a trailing
                            // backslash, e.g. "C:\Main" and "My files" give "C:\Main\My files\".
                            // That trailing separator is what the StartsWith prefix tests in the
                            // check handlers rely on.
                            var treeViewItem = new FolderNodeData {
                                IsExpanded = false,
                                CheckBoxIsChecked = false,
                                MetaData = meta,
                                Parent = null,
                                Icon = FontAwesomeIcon.Folder,
                                CheckBoxIsEnabled = true,
                                Path = string.Format(@"{0}\", Path.Combine(folderMapping.MainFolderPath, meta.Name)),
                                Title = meta.LocalizedName ?? meta.Name,
                                OriginalTitle = meta.Name
                            };

                            if (meta.Name == "My files") {
                                // Show checkboxes and only add folder mapping if it already exists (data/config files)
                                treeViewItem.CheckBoxVisibility = Visibility.Visible;
                                // Matching uses exact string equality on the path here, unlike the
                                // normalised comparison used for deeper levels. A hit reuses the
                                // stored mapping object, so it is already in folderMappings and
                                // the node starts checked.
                                FolderMapping fm = folderMappings.Find(x => x.LocalFolderPath == treeViewItem.Path);
                                if (fm != null) {
                                    treeViewItem.FolderMapping = fm;
                                    treeViewItem.CheckBoxIsChecked = true;
                                } else {
                                    // A fresh mapping with a new Guid is built but not added to
                                    // folderMappings; it only enters the list if the user checks
                                    // the node.
                                    treeViewItem.FolderMapping = new FolderMapping(Guid.NewGuid().ToString(), folderMapping.RemoteServer, meta.Id, folderMapping.RemoteFolderName, treeViewItem.Path,
                                    folderMapping.AuthenticationHandler, false, folderMapping.UserID, folderMapping.LinkID,folderMapping.NavPaneGUID,folderMapping.MainFolderPath);
                                    treeViewItem.CheckBoxIsChecked = false;
                                }
                            } else {
                                // Hide checkboxes and always add folder mapping (my files directory)
                                treeViewItem.CheckBoxVisibility = Visibility.Collapsed;
                                // For top-level folders other than "My files", the checkbox is
                                // hidden and a new mapping is attached without being added to the
                                // list.
                                treeViewItem.FolderMapping = new FolderMapping(Guid.NewGuid().ToString(), folderMapping.RemoteServer, meta.Id, folderMapping.RemoteFolderName, treeViewItem.Path,
                                    folderMapping.AuthenticationHandler, false, folderMapping.UserID, folderMapping.LinkID, folderMapping.NavPaneGUID, folderMapping.MainFolderPath);
                            }

                            // A single empty placeholder child makes the tree show an expander
                            // without fetching the subfolders. ExpandCommandWithEventArgsInternal
                            // detects this placeholder through IsEmpty and replaces it with the
                            // real children.
                            if (treeViewItem.MetaData.HasSubfolders == true) {
                                treeViewItem.Children = new List<FolderNodeData> { new FolderNodeData() };
                            }

                            _treeViewElements.Add(treeViewItem);
                            // Raised once per added node so that bindings to TreeViewElements
                            // refresh.
                            OnPropertyChanged("TreeViewElements");
                    }
                }
            } catch (Exception ex) {
                Logger.Error("Error constructor SelectFolderToSynchronize: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Commands are created lazily on first access and then cached in their backing fields.
        /// </summary>
        public ICommand SaveCommand { get { return _saveCommand ?? (_saveCommand = new RelayCommand(SaveCommandInternal)); } }
        public ICommand CancelCommand { get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandInternal)); } }
        public ObservableCollection<FolderNodeData> TreeViewElements { get { return _treeViewElements; } }
        public ImageSource IconLogo { get { return IocContainer.Get<IIconTheme>().CyleVelLogo; } }
        public string TitleMainWindow { get { return string.Format("{0} - {1}", _configuration.ApplicationName, _translationManager.Translate("Permission_Detail_Folder")); } }
        public string TitleText { get { return _translationManager.Translate("Misc_Btn_Share").ToString(); } }
        public DelegateCommand<RoutedEventArgs> ExpandCommandWithEventArgs { get { return _expandCommandWithEventArgs ?? (_expandCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(ExpandCommandWithEventArgsInternal)); } }
        public DelegateCommand<RoutedEventArgs> CollapseCommandWithEventArgs { get { return _collapseCommandWithEventArgs ?? (_collapseCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(CollapseCommandWithEventArgsInternal)); } }
        public DelegateCommand<RoutedEventArgs> CheckCommandWithEventArgs { get { return _checkCommandWithEventArgs ?? (_checkCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(CheckCommandWithEventArgsInternal)); } }
        public DelegateCommand<RoutedEventArgs> UncheckCommandWithEventArgs { get { return _uncheckCommandWithEventArgs ?? (_uncheckCommandWithEventArgs = new DelegateCommand<RoutedEventArgs>(UncheckCommandWithEventArgsInternal)); } }

        #endregion

        #region Private methods

        private void SaveCommandInternal(object obj) {
            Logger.Verbose("Following foldermappings are selected: {0}", string.Join(", ", folderMappings.Select(x => x.ShortDescription).ToArray()));

            // The list returned is whatever folderMappings holds at this moment, including every
            // change made by the check and uncheck handlers.
            OnRequestClosing(new DialogResultEventArgs {
                DialogResult = true,
                FolderMappings = folderMappings
            });
        }

        /// <summary>
        /// Collects, depth first, the nodes whose checkbox is exactly true. Indeterminate (null)
        /// nodes are not added, but their children are still visited.
        /// </summary>
        private void GetAllCheckedFolders(List<FolderNodeData> list, FolderNodeData fnd) {
            if (fnd.CheckBoxIsChecked == true) {
                list.Add(fnd);
            }

            if (fnd.Children != null && fnd.Children.Count > 0) {
                foreach (var treeViewItem in fnd.Children) {
                    GetAllCheckedFolders(list, treeViewItem);
                }
            }
        }

        /// <summary>
        /// Closes the dialog with a false result and no mappings, so changes made to folderMappings
        /// are not handed back.
        /// </summary>
        private void CancelCommandInternal(object obj) {
            OnRequestClosing(new DialogResultEventArgs {
                DialogResult = false
            });
        }

        /// <summary>
        /// Handles a TreeViewItem Expanded event and loads the real children the first time a node
        /// is opened.
        /// </summary>
        private void ExpandCommandWithEventArgsInternal(RoutedEventArgs obj) {
            try {
                var fnd = (obj.OriginalSource as TreeViewItem).Header as FolderNodeData;
                // Expanded is a bubbling routed event, so marking it handled stops the ancestors'
                // TreeViewItems from running this handler again for the same expansion.
                obj.Handled = true;

                if (fnd != null) {
                    fnd.IsCollapsed = false;
                    fnd.IsExpanded = true;
                    fnd.Icon = FontAwesomeIcon.FolderOpen;

                    // Children are fetched only while the placeholder is still the sole child, so
                    // later expansions reuse the loaded nodes. The new children inherit the node's
                    // CheckBoxIsEnabled value.
                    if (fnd.Children.Count == 1 && fnd.Children[0].IsEmpty) {
                        createNodeNonIterate(fnd, fnd.CheckBoxIsEnabled);
                    }
                }
            } catch (Exception ex) {
                Logger.Error("Error expanding node: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the Collapsed event: the folder icon is reset on the parent of the event's node
        /// when it has one, and otherwise on the node itself.
        /// </summary>
        private void CollapseCommandWithEventArgsInternal(RoutedEventArgs obj) {
            try {
                var fnd = (obj.OriginalSource as TreeViewItem).Header as FolderNodeData;

                if (fnd != null) {
                    if (fnd.Parent != null) {
                        fnd.Parent.IsCollapsed = true;
                        fnd.Parent.IsExpanded = false;
                        fnd.Parent.Icon = FontAwesomeIcon.Folder;
                    } else {
                        fnd.Icon = FontAwesomeIcon.Folder;
                    }
                }
                obj.Handled = true;
            } catch (Exception ex) {
                Logger.Error("Error collapsing node: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs when the user ticks a checkbox. The checked folder's single mapping replaces any
        /// mappings for the folder itself and for its subfolders, so one mapping covers the whole
        /// subtree.
        /// </summary>
        private void CheckCommandWithEventArgsInternal(RoutedEventArgs obj) {
            try {
                if (_checkUncheckActivated) {
                    var fnd = (obj.OriginalSource as CheckBox).CommandParameter as FolderNodeData;
                    obj.Handled = true;

                    // Remove all children of current folder mapping
                     var removeParents = folderMappings.Where(x => x.LocalFolderPath.StartsWith(fnd.FolderMapping.LocalFolderPath)).ToList();
                    // With the trailing-backslash paths, checking "C:\Main\My files\A\" removes
                    // the mappings for "...\A\" and "...\A\B\" but not for "...\AB\". Except
                    // returns a new list, so folderMappings now refers to a different object.
                    folderMappings = folderMappings.Except(removeParents).ToList();

                    // This guards against adding the same mapping twice.
                    if (!folderMappings.Contains(fnd.FolderMapping)) {
                        folderMappings.Add(fnd.FolderMapping);
                    }

                    // The placeholder child is not null, so it gets ticked too. When that node is
                    // expanded later, its loaded children start checked because the parent is
                    // checked.
                    if (fnd.Children != null && fnd.Children.Count > 0 && fnd.Children[0] != null) {
                        foreach (var treeViewItem in fnd.Children) {
                            // With the guard off, the Checked events raised on child checkboxes
                            // skip the list logic, so descendants are ticked visually without
                            // adding their own mappings.
                            _checkUncheckActivated = false;
                            CheckAllSubNodes(treeViewItem);
                            _checkUncheckActivated = true;
                        }
                    }

                    // Each ancestor is shown as indeterminate, because only part of its subtree
                    // has been selected.
                    if (fnd.Parent != null) {
                        _checkUncheckActivated = false;
                        IndeterminateParentNodes(fnd);
                        _checkUncheckActivated = true;
                    }
                }
            } catch (Exception ex) {
                Logger.Error("Error checking node: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Unchecking has two paths. If the node has its own mapping, that mapping is simply
        /// removed. Otherwise the node is covered by an ancestor's mapping, and that ancestor's
        /// mapping is dropped instead.
        /// </summary>
        private void UncheckCommandWithEventArgsInternal(RoutedEventArgs obj) {
            try {
                var fnd = (obj.OriginalSource as CheckBox).CommandParameter as FolderNodeData;

                // Delete directly from, folder mappings, if its one
                if (folderMappings.Contains(fnd.FolderMapping)) {
                    // The node owned a mapping, so removing it deselects this folder without
                    // touching its ancestors.
                    folderMappings.Remove(fnd.FolderMapping);
                } else {
                    if (_checkUncheckActivated) {
                        bool found = false;
                        // Find parent which is already in mapping and remove that
                        var parent = fnd.Parent;
                        // The loop walks upward one parent at a time until it finds the ancestor
                        // whose mapping is in the list. Every parent visited on the way, including
                        // that ancestor, is unchecked along with its whole loaded subtree.
                        while (!found) {
                            if (folderMappings.Contains(parent.FolderMapping)) {
                                folderMappings.Remove(parent.FolderMapping);
                                found = true;                                
                            } 
                            // The guard keeps the Unchecked events from these programmatic changes
                            // from re-entering this handler.
                            _checkUncheckActivated = false;
                            parent.CheckBoxIsChecked = false;
                            UncheckAllSubNodes(parent);
                            _checkUncheckActivated = true;
                            parent = parent.Parent;
                        }
                    }
                }

                // This rest of the handler runs only for a user click. It clears descendants and
                // then tidies up the parents.
                if (_checkUncheckActivated) {

                    if (fnd.Children != null && fnd.Children.Count > 0 && fnd.Children[0] != null) {
                        // ToList takes a snapshot so that entries can be removed from
                        // folderMappings while looping. Every mapping under this folder's path
                        // prefix is dropped.
                        foreach (var f in folderMappings.ToList()) {
                            if (f.LocalFolderPath.StartsWith(fnd.FolderMapping.LocalFolderPath)) {
                                folderMappings.Remove(f);
                            }
                        }
                        foreach (var treeViewItem in fnd.Children) {
                            _checkUncheckActivated = false;
                            UncheckAllSubNodes(treeViewItem);
                            _checkUncheckActivated = true;
                        }
                    }

                    obj.Handled = true;

                    // A parent is unchecked only when none of its children is still exactly true.
                    // Indeterminate siblings do not count as checked here.
                    if (fnd.Parent != null) {
                        var anySiblingChecked = false;
                        foreach (var sibling in fnd.Parent.Children) {
                            if (sibling.CheckBoxIsChecked == true) {
                                anySiblingChecked = true;
                                break;
                            }
                        }

                        if (!anySiblingChecked) {
                            _checkUncheckActivated = false;
                            // Walks up from this node, removing each mapping it passes and
                            // unchecking every checked or indeterminate ancestor.
                            UncheckParentNodes(fnd);
                            _checkUncheckActivated = true;
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.Error("Error unchecking node: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Recursively sets every ancestor to null, the indeterminate state, working upward until a
        /// node has no parent.
        /// </summary>
        private void IndeterminateParentNodes(FolderNodeData folderNodeData) {
            try {
                if (folderNodeData.Parent != null) {
                    // True and false both become null. An ancestor that is already null keeps that
                    // value, but the recursion still continues past it.
                    if (folderNodeData.Parent.CheckBoxIsChecked == false || folderNodeData.Parent.CheckBoxIsChecked == true) {
                        folderNodeData.Parent.CheckBoxIsChecked = null;
                    }
                }

                if (folderNodeData.Parent != null) {
                    IndeterminateParentNodes(folderNodeData.Parent);
                }
            } catch (Exception ex) {
                Logger.Error("Error indeterminate parent nodes: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the node's own mapping, then moves to its parent. Each step removes that
        /// parent's mapping and unchecks it, so the whole chain up to the root ends unchecked.
        /// </summary>
        private void UncheckParentNodes(FolderNodeData folderNodeData) {
            try {
                // Remove from folder mapping, when parents get unchecked
                if (folderMappings.Contains(folderNodeData.FolderMapping)) {
                    folderMappings.Remove(folderNodeData.FolderMapping);
                }

                if (folderNodeData.Parent != null) {
                    if (folderNodeData.Parent.CheckBoxIsChecked == true || !folderNodeData.Parent.CheckBoxIsChecked.HasValue) {
                        folderNodeData.Parent.CheckBoxIsChecked = false;
                    }
                }

                if (folderNodeData.Parent != null) {
                    UncheckParentNodes(folderNodeData.Parent);
                }
            } catch (Exception ex) {
                Logger.Error("Error unchecking parent nodes: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the mapping of the node and of every loaded descendant, and clears their
        /// checkboxes. It does not descend into subtrees that still hold only the placeholder.
        /// </summary>
        private void UncheckAllSubNodes(FolderNodeData folderNodeData) {
            try {
                // Remove from folder mapping, when parents get unchecked
                if (folderMappings.Contains(folderNodeData.FolderMapping)) {
                    folderMappings.Remove(folderNodeData.FolderMapping);
                }

                // Both true and null (indeterminate) become false, so a partly selected subtree is
                // cleared completely.
                if (folderNodeData.CheckBoxIsChecked == true || !folderNodeData.CheckBoxIsChecked.HasValue) {
                    folderNodeData.CheckBoxIsChecked = false;
                }

                if (folderNodeData.Children != null && folderNodeData.Children.Count > 0 && !folderNodeData.Children[0].IsEmpty) {
                    foreach (var treeViewItem in folderNodeData.Children) {
                        UncheckAllSubNodes(treeViewItem);
                    }
                }

            } catch (Exception ex) {
                Logger.Error("Error unchecking all subnodes: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }
       
        /// <summary>
        /// Ticks the node and its loaded descendants without touching folderMappings. It stops at
        /// subtrees whose only child is the placeholder.
        /// </summary>
        private void CheckAllSubNodes(FolderNodeData folderNodeData) {
            // With a bool? value, only false becomes true. Comparing null with false yields false,
            // so an indeterminate node stays null.
            if ((folderNodeData.CheckBoxIsChecked == false) == true) {
                folderNodeData.CheckBoxIsChecked = true;
            }
            if (folderNodeData.Children != null && folderNodeData.Children.Count > 0 && !folderNodeData.Children[0].IsEmpty) {
                foreach (var tv in folderNodeData.Children) {
                    CheckAllSubNodes(tv);
                }
            }
        }

        /// <summary>
        /// Builds the whole subtree eagerly, sending one subfolder request per folder and recursing
        /// into every folder that has subfolders. The nodes it creates get no Path or
        /// FolderMapping, and their titles are not localized.
        /// </summary>
        private void createNode(FolderNodeData folderNodeData, bool checkboxesEnabled) {
            folderNodeData.Children = new List<FolderNodeData>();

            var request = new DriveSubfoldersRequest(folderNodeData.MetaData.Id);

            var response = request.GetResponse(_executor);

            foreach (var meta in response.Subfolders) {
                var treeViewItem = new FolderNodeData {
                    IsExpanded = false,
                    IsCollapsed = true,
                    CheckBoxIsChecked = false,
                    MetaData = meta,
                    Parent = folderNodeData,
                    Title = meta.Name,
                    Icon = FontAwesomeIcon.Folder,
                    CheckBoxIsEnabled = checkboxesEnabled
                };

                // When checkboxes are disabled, every child is shown as checked, with the guard
                // off so no handler reacts.
                if (!checkboxesEnabled) {
                    _checkUncheckActivated = false;
                    treeViewItem.CheckBoxIsChecked = true;
                    _checkUncheckActivated = true;
                }


                folderNodeData.Children.Add(treeViewItem);

                if (treeViewItem.MetaData.HasSubfolders == true) {
                    createNode(treeViewItem, checkboxesEnabled);
                }
            }
        }
       
        /// <summary>
        /// Loads one level of children for a node that is being expanded. Each child gets its own
        /// Path and FolderMapping, both derived from the parent, and its initial check state.
        /// </summary>
        private void createNodeNonIterate(FolderNodeData folderNodeData, bool checkboxesEnabled) {
            try {
                 folderNodeData.IsExpanded = true;
                 // Clearing the list removes the placeholder before the real children are added.
                 folderNodeData.Children.Clear();

                 var request = new DriveSubfoldersRequest(folderNodeData.MetaData.Id);
                 var response = request.GetResponse(_executor);

                 foreach (var meta in response.Subfolders) {
                     var treeViewItem = new FolderNodeData {
                         IsExpanded = false,
                         IsCollapsed = true
                         };

                     // The first state is taken from checkboxesEnabled: disabled means checked,
                     // enabled means unchecked. Both assignments are made with the guard off.
                     if (!checkboxesEnabled) {
                         _checkUncheckActivated = false;
                         treeViewItem.CheckBoxIsChecked = true;
                         _checkUncheckActivated = true;
                     } else {
                         _checkUncheckActivated = false;
                         treeViewItem.CheckBoxIsChecked = false;
                         _checkUncheckActivated = true;
                     }
                     treeViewItem.MetaData = meta;
                     treeViewItem.Parent = folderNodeData;
                     treeViewItem.Title = meta.LocalizedName ?? meta.Name;
                     treeViewItem.OriginalTitle = meta.Name;
                     treeViewItem.Icon = FontAwesomeIcon.Folder;
                     treeViewItem.CheckBoxVisibility = Visibility.Visible;
                     treeViewItem.CheckBoxIsEnabled = checkboxesEnabled;
                     // Appends the folder name to the parent's path, e.g. "C:\Main\My files\" and
                     // "A" give "C:\Main\My files\A\".
                     treeViewItem.Path = string.Format(@"{0}\", Path.Combine(treeViewItem.Parent.Path, meta.Name));
                     // Paths are compared after normalisation, so differences in case or a
                     // trailing separator do not matter. If two stored mappings normalise to the
                     // same path, SingleOrDefault throws, and the catch then leaves the node with
                     // only the children added so far.
                     var fm = folderMappings.SingleOrDefault(x => NormalizePath(x.LocalFolderPath) == NormalizePath(treeViewItem.Path));
                     // A stored mapping's Id is reused so the rebuilt mapping carries the same
                     // identity; otherwise a new Guid is used.
                     string fmID = fm != null ? fm.Id : Guid.NewGuid().ToString();
                     treeViewItem.FolderMapping = new FolderMapping(fmID, treeViewItem.Parent.FolderMapping.RemoteServer, meta.Id, treeViewItem.Parent.FolderMapping.RemoteFolderName, treeViewItem.Path,
                                                                    treeViewItem.Parent.FolderMapping.AuthenticationHandler, false, treeViewItem.Parent.FolderMapping.UserID,
                                                                    treeViewItem.Parent.FolderMapping.LinkID, treeViewItem.Parent.FolderMapping.NavPaneGUID, treeViewItem.Parent.FolderMapping.MainFolderPath);
                     // If folderMappings holds a mapping equal to the rebuilt one, the child
                     // starts checked. This assignment runs with the guard active.
                     if (folderMappings.Contains(treeViewItem.FolderMapping)) {
                         treeViewItem.CheckBoxIsChecked = true;
                     }

                     // A checked parent means its mapping covers this child, so the child is shown
                     // as checked too.
                     if (treeViewItem.Parent.CheckBoxIsChecked == true) {
                         _checkUncheckActivated = false;
                         treeViewItem.CheckBoxIsChecked = true;
                         _checkUncheckActivated = true;
                     }

                     // A child with subfolders gets its own placeholder, so it is loaded lazily
                     // the same way when it is expanded.
                     if (treeViewItem.MetaData.HasSubfolders == true) {
                         treeViewItem.Children = new List<FolderNodeData> { new FolderNodeData() };
                     }

                     folderNodeData.Children.Add(treeViewItem);
                 }
                 OnPropertyChanged("TreeViewElements");
            } catch (Exception ex) {
                Logger.Error("Error creating node: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Produces the comparison key used for matching stored mappings. For example, "C:\Main\My
        /// files\A\" becomes "C:\MAIN\MY FILES\A". A path that Uri cannot parse throws, and the
        /// calling method's catch handles it.
        /// </summary>
        private string NormalizePath(string path) {
            return Path.GetFullPath(new Uri(path).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }
        #endregion
    }
}
