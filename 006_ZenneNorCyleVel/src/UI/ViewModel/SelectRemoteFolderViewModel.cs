/*
 * Backs a dialog in which the user picks or creates a folder in the remote storage described by
 * FolderMapping. FolderTreeBuilder builds the folder tree on a background thread. Refreshing, the
 * loading indicator and the tree collection are set through the Dispatcher, and Refreshing also
 * disables the Refresh command while a build runs. After each build, the previously selected
 * folder or a newly created one is looked up by id and reselected. Apply and Cancel both request
 * closing, but Cancel clears the selection first, so SelectedNode reads null afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteFolders;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View.Dialogs;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{

    public class SelectRemoteFolderViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private ICommand applyCommand;
        private ICommand cancelCommand;
        private ICommand createNewFolderCommand;
        private ImageSource folderImage;
        private Visibility loadingVisibility;
        private ICommand refreshCommand;
        private bool refreshing;
        private FolderNode selectedNode;

        /// <summary>
        /// Acts only on a real change, and re-queries Refresh's CanExecute so the button greys out
        /// during a build; the cast holds because the Refresh getter always creates a RelayCommand.
        /// </summary>
        public bool Refreshing
        {
            get { return refreshing; }
            private set
            {
                if (refreshing != value)
                {
                    refreshing = value;
                    OnPropertyChanged("Refreshing");
                    ((RelayCommand)Refresh).RaiseExecuteChanged();
                }
            }
        }

        public ObservableCollection<FolderNode> TreeElements { get; set; }
        public FolderMapping FolderMapping { get; set; }

        public FolderNode SelectedNode
        {
            get { return selectedNode; }
            // Null assignments are ignored, so a binding that clears the selection keeps the last
            // node; CancelInternal and CreateTree reset the field directly instead.
            set
            {
                if (value == null) return;
                selectedNode = value;
            }
        }

        public ICommand Refresh
        {
            get
            {
                if (refreshCommand == null)
                {
                    // CanCreateTreeAsync blocks a second build while one is in progress.
                    refreshCommand = new RelayCommand(x => CreateTreeAsync(),
                                                      x => CanCreateTreeAsync());
                }
                return refreshCommand;
            }
        }

        public ICommand Apply
        {
            get
            {
                 if (applyCommand == null)
                 {
                    // Apply is enabled only once a node is selected.
                    applyCommand = new RelayCommand(x => ApplyInternal(),
                                                    x => CanApplyInternal());
                 }
                return applyCommand;
            }
        }

        public ICommand Cancel
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(x => CancelInternal());
                }
                return cancelCommand;
            }
        }

        public Visibility LoadingVisibility
        {
            get { return loadingVisibility; }
            set
            {
                loadingVisibility = value; 
                OnPropertyChanged("LoadingVisibility");
            }
        }

        public ICommand CreateNewFolderCommand
        {
            get
            {
                if (createNewFolderCommand == null)
                {
                    createNewFolderCommand = new RelayCommand(x => CreateNewFolderInternal());
                }
                return createNewFolderCommand;
            }
        }

        public ImageSource FolderImage
        {
            get { return folderImage; }
            set
            {
                folderImage = value;
                OnPropertyChanged("FolderImage");
            }
        }

        public SelectRemoteFolderViewModel()
        {
            // In the designer the IoC container is not queried, so no icon is loaded.
            if(!IsDesignMode())
            {
                FolderImage = IocContainer.Get<IIconTheme>().WizardIconFolder;
            }
        }

        private void CancelInternal()
        {
            selectedNode = null;
            OnRequestClosing(null);
        }

        /// <summary>
        /// Finds a title not yet used among the parent's direct children. For example, if "New
        /// folder" exists, the name becomes the template "New folder {0}", and level 1 tests "New
        /// folder (1)". If that is also taken, level 2 tests "New folder (2)", and so on. The first
        /// free title is returned.
        /// </summary>
        private string CreateNewFolderName(string parentId, string name, int level = 0)
        {
            var root = TreeElements[0].FindNodeById(parentId);
            // At level 0 the raw name is compared; at higher levels the name is a format template
            // and is filled with "(level)" before comparing.
            var existing = level == 0 ? root.Children.Find(c => c.Title == name) : root.Children.Find(c => c.Title == string.Format(name, "(" + level + ")"));

            if(existing != null)
            {
                // Braces typed by the user are doubled so that string.Format keeps them literal;
                // for example, "a{b}" ends up as "a{b} (1)".
                if(level == 0)
                    name = name.Replace("{", "{{").Replace("}", "}}") + " {0}";
                return CreateNewFolderName(parentId, name, level + 1);
            }

            return level == 0 ? name : string.Format(name, "(" + level + ")");
        }

        private void CreateNewFolderInternal()
        {
            // No tree has loaded yet, so there is no parent to create under.
            if (TreeElements.Count == 0) return;
            // A new folder goes under the selected node, or under the root when nothing is
            // selected.
            string parentId = selectedNode != null ? selectedNode.Folder.Id : TreeElements[0].Folder.Id;

            var translationManager = IocContainer.Get<ITranslationManager>();
            string oldName = (string)translationManager.Translate("Misc_Btn_NewFolderName");
            var dialog = new InputDialog
                             {
                                 Title = (string)translationManager.Translate("SelectRemoteFolderWindow_NewFolder"),
                                 Caption =
                                     {
                                         Text =
                                             (string)translationManager.Translate("SelectRemoteFolderWindow_NewFolderName")
                                     },
                                 Input =
                                     {
                                         Text = oldName
                                     }
                             };
            dialog.ShowDialog();

            // DialogResult is nullable; only an explicit true continues.
            if(dialog.DialogResult == true)
            {
                var name = dialog.Input.Text;
                name = CreateNewFolderName(parentId, name);
                var folderId = RemoteFolderCreator.CreateRemoteFolder(FolderMapping, name, null, parentId);
                // The tree is rebuilt and the id of the created folder is passed on, so the new
                // folder ends up selected and expanded.
                CreateTreeAsync(folderId);
            }
        }

        private void ApplyInternal()
        {
            OnRequestClosing(null);
        }

        private bool CanApplyInternal()
        {
            return selectedNode != null;
        }

        private bool CanCreateTreeAsync()
        {
            return !Refreshing;
        }

        /// <summary>
        /// Runs on the worker thread; param is the object passed to Thread.Start, a folder id
        /// string or null.
        /// </summary>
        private void CreateTree(object param = null)
        {
            // Invoke is synchronous, so Refreshing is already true on the UI thread before the
            // build starts.
            DispatchedSetRefreshing(true);
            try
            {
                string folderIdToSelect = null;
                if(param != null)
                {
                    folderIdToSelect = (string)param;
                }

                // Remembered before building so the same folder can be reselected in the new tree
                // when no other id was asked for.
                FolderNode oldSelectedNode = selectedNode;

                // The pattern is "^((?!\.drive).)*$", which matches only strings that contain no
                // ".drive".
                var pattern = string.Format("^((?!\\{0}).)*$", ".drive");

                var builder = new FolderTreeBuilder(FolderMapping);
                var rootNode = builder.BuildDefaultFolderTree(new Regex(pattern));
                
                // Queued with BeginInvoke, so the root may reach TreeElements after the selection
                // steps below have run.
                AddTreeElement(rootNode);

                if(folderIdToSelect == null && oldSelectedNode != null)
                {
                    folderIdToSelect = oldSelectedNode.Folder.Id;
                }

                if (folderIdToSelect != null)
                {
                    FolderNode node = rootNode.FindNodeById(folderIdToSelect);
                    // The field is set directly and becomes null if the id is not in the new tree.
                    selectedNode = node;
                    if (node != null)
                    {
                        selectedNode.ExpandParents();
                        selectedNode.IsExpanded = true;
                        selectedNode.IsSelected = true;
                    }
                }

                rootNode.IsExpanded = true;
                rootNode.IsSelected = true;
                DispatchSetLoadingVisibility(Visibility.Collapsed);
            }
            catch(Exception e)
            {
                // The finally block still resets Refreshing, so Refresh becomes usable again after
                // a failed build.
                ShowErrorMessageDispatched(e);
            }
            finally
            {
                DispatchedSetRefreshing(false);
            }
        }

        private void ShowErrorMessageDispatched(Exception e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the worker thread until the message box is closed.
                Dispatcher.Invoke(new Action<Exception>(ShowErrorMessageDispatched), e);
                return;
            }
            Logger.Error(e.Message);
            Logger.Error(e.StackTrace);
            MessageBox.Show(CreateViewService.FindWindow<SelectRemoteFolderViewModel>(), e.Message, string.Empty,
                            MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void DispatchSetLoadingVisibility(Visibility value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<Visibility>(DispatchSetLoadingVisibility), value);
                return;
            }
            LoadingVisibility = value;
        }

        private void DispatchedSetRefreshing(bool value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<bool>(DispatchedSetRefreshing), value);
                return;
            }
            Refreshing = value;
        }

        public void CreateTreeAsync()
        {
            CreateTreeAsync(null);
        }

        private void CreateTreeAsync(string folderIdToSelect)
        {
            DispatchSetLoadingVisibility(Visibility.Visible);
            // A fresh collection empties the tree shown in the view at once, before the worker
            // starts.
            TreeElements = new ObservableCollection<FolderNode>();
            OnPropertyChanged("TreeElements");

            // A background thread does not keep the process alive if the app exits during a build.
            var createTreeThread = new Thread(CreateTree)
                                   {
                                       IsBackground = true,
                                   };
            createTreeThread.Start(folderIdToSelect);
        }

        private void AddTreeElement(FolderNode node)
        {
            // Called from the worker thread, so the add is re-posted to the Dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<FolderNode>(AddTreeElement), node);
                return;
            }
            TreeElements.Add(node);
            OnPropertyChanged("TreeElements");
        }
    }
}
