/*
 * Keeps a checkable list of stored synchronization errors for a WPF view, and lets the user mark
 * the checked ones as resolved. The list is reloaded when the view model is built, when a
 * synchronization cycle finishes and when the watched file system changes. Each load reads the
 * error repository on a worker thread and passes the results back through the Dispatcher, so the
 * ObservableCollection is only changed on the UI thread. The view binds to ErrorsViewSource, whose
 * grouping follows GroupedBy. The grouping choices and their translated labels are rebuilt
 * whenever the language changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    /// <summary>
    /// Implements IWeakEventListener so the translation manager's language-change event reaches
    /// ReceiveWeakEvent without the manager holding a strong reference to this view model.
    /// </summary>
    internal class ErrorViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel, IWeakEventListener
    {
        /// <summary>
        /// Each error is wrapped in a CheckBoxItem so the view can tick it; the wrapped record is
        /// reached through Item, which GroupBy's property paths rely on.
        /// </summary>
        private readonly ObservableCollection<CheckBoxItem<CyleVelSynchronizationErrorData>> errorList;
        private readonly CollectionViewSource errorsViewSource;
        private readonly ITranslationManager translationManager;
        private List<string> groupByItems;
        private Dictionary<string, string> groupByMapping;
        /// <summary>
        /// Name of a property on the wrapped error record to group by; an empty string means no
        /// grouping.
        /// </summary>
        private string groupedBy;
        private ICommand markAsResolvedCommand;
        private CheckBoxItem<CyleVelSynchronizationErrorData> selectedError;

        public ErrorViewModel()
        {
            // Fetched first because CreateGroupByMapping, called below, translates its labels
            // through it.
            translationManager = IocContainer.Get<ITranslationManager>();
            LanguageChangedEventManager.AddListener(translationManager, this);

            CreateGroupByItems();
            CreateGroupByMapping();

            // Set on the field, not the property, because the setter calls GroupBy, and
            // errorsViewSource does not exist until the next steps.
            groupedBy = "Directory";

            errorList = new ObservableCollection<CheckBoxItem<CyleVelSynchronizationErrorData>>();
            errorsViewSource = new CollectionViewSource();
            errorsViewSource.Source = errorList;
            GroupBy(GroupedBy);

            IocContainer.Get<ISynchronizationManager>().FinishedCycle += FinishedCycle;
            IocContainer.Get<IFileSystemWatcher>().FilesystemChanged += FilesystemChanged;
            LoadItemsAsync();
        }

        private void CreateGroupByItems()
        {
            // Entries are property names of the error record and match the keys of GroupByMapping;
            // the trailing empty entry lets the user switch grouping off.
            GroupByItems = new List<string>
            {
                "Message",
                "Directory",
                "ShortCreatedOnString",
                string.Empty
            };
        }

        ~ErrorViewModel()
        {
            LanguageChangedEventManager.RemoveListener(translationManager, this);
        }

        private void CreateGroupByMapping()
        {
            // Maps each grouping property name to a translated label; the empty no-grouping entry
            // has no key here.
            GroupByMapping =
                new Dictionary<string, string>
                {
                    {"Message",(string)translationManager.Translate("ErrorView_GroupErrorsByDescription")},
                    {"Directory",(string)translationManager.Translate("ErrorView_GroupErrorsByDirectory")},
                    {"ShortCreatedOnString",(string)translationManager.Translate("ErrorView_GroupErrorsByDate")}
                };
        }

        private void FinishedCycle(object sender, FinishedCycleEventArgs e)
        {
            LoadItemsAsync();
        }

        public ObservableCollection<CheckBoxItem<CyleVelSynchronizationErrorData>> ErrorList
        {
            get { return errorList; }
        }

        public CollectionViewSource ErrorsViewSource
        {
            get { return errorsViewSource; }
        }

        public CheckBoxItem<CyleVelSynchronizationErrorData> SelectedError
        {
            get { return selectedError; }
            // IsItemSelected is derived from this field, so both notifications are raised
            // together.
            set
            {
                selectedError = value;
                OnPropertyChanged("SelectedError");
                OnPropertyChanged("IsItemSelected");
            }
        }

        public bool IsItemSelected
        {
            get { return selectedError != null; }
        }

        public string GroupedBy
        {
            get { return groupedBy; }
            set
            {
                groupedBy = value;
                GroupBy(groupedBy);
                OnPropertyChanged("GroupedBy");
            }
        }

        public List<string> GroupByItems
        {
            get { return groupByItems; }
            set
            {
                groupByItems = value;
                OnPropertyChanged("GroupByItems");
            }
        }

        public Dictionary<string, string> GroupByMapping
        {
            get { return groupByMapping; }
            set
            {
                groupByMapping = value;
                OnPropertyChanged("GroupByMapping");
            }
        }

        public ICommand MarkAsResolved
        {
            get
            {
                if (markAsResolvedCommand == null)
                {
                    // Created once on first access; CanMarkAsResolved enables it only while at
                    // least one error is checked.
                    markAsResolvedCommand = new RelayCommand(x => MarkAsResolvedCommandInternal(),
                                                             x => CanMarkAsResolved());
                }
                return markAsResolvedCommand;
            }
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                // Items and mapping are re-created with the new language's labels, then the saved
                // grouping is restored.
                var oldGroupBy = groupedBy;
                CreateGroupByItems();
                CreateGroupByMapping();
                // Passing through the empty value clears the group descriptions and then rebuilds
                // them for the saved property, raising GroupedBy twice so bindings re-read it
                // against the new items and mapping.
                GroupedBy = "";
                GroupedBy = oldGroupBy;
                return true;
            }

            // False tells the weak event manager that this listener did not handle that event
            // type.
            return false;
        }

        private void MarkAsResolvedCommandInternal()
        {
            // Copied with ToList because ResolveErrors removes these items from ErrorList while it
            // walks them.
            var toResolve = ErrorList.Where(q => q.IsChecked).ToList();

            // Cancel is the default button; only Yes changes anything, and No and Cancel both
            // leave the list as it is.
            var result = MessageBox.Show(
                (string)translationManager.Translate("ErrorView_ResolveMessage", toResolve.Count),
                (string)translationManager.Translate("ErrorView_ResolveMessageTitle"),
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question,
                MessageBoxResult.Cancel
            );

            if (result == MessageBoxResult.Yes)
            {
                ResolveErrors(toResolve);
                IocContainer.Get<ISynchronizationManager>().SynchronizeAllAsync();
            }
        }

        private void ResolveErrors(IEnumerable<CheckBoxItem<CyleVelSynchronizationErrorData>> toResolve)
        {
            var errorsToResolve = new List<CyleVelSynchronizationErrorData>();
            foreach (var error in toResolve)
            {
                ErrorList.Remove(error);
                errorsToResolve.Add(error.Item);
            }

            // When no items were checked, the resolver is not called.
            if (errorsToResolve.Count > 0)
            {
                CyleVelSynchronizationErrorResolver.Resolve(errorsToResolve.ToArray());
            }
        }

        private bool CanMarkAsResolved()
        {
            return errorList.Any(q => q.IsChecked);
        }

        private void FilesystemChanged(object sender, EventArgs e)
        {
            LoadItemsAsync();
        }

        /// <summary>
        /// Clears the visible list at once, then reads the repository on a new foreground thread.
        /// </summary>
        private void LoadItemsAsync()
        {
            ClearItems();
            var worker = new Thread(LoadItemsInternal);
            worker.Start();
        }

        private void ClearItems()
        {
            // May be called from a non-UI thread, so it re-posts itself to the Dispatcher and
            // returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ClearItems));
                return;
            }
            ErrorList.Clear();
        }

        /// <summary>
        /// Runs on the worker thread and builds the whole list before touching the UI.
        /// </summary>
        private void LoadItemsInternal()
        {
            var itemList = new List<CheckBoxItem<CyleVelSynchronizationErrorData>>();
            foreach (var error in IocContainer.Get<ICyleVelSynchronizationErrorRepository>().GetAll())
            {
                var item = new CheckBoxItem<CyleVelSynchronizationErrorData>(error);
                itemList.Add(item);
            }

            AddErrorsToList(itemList);
        }

        private void AddErrorsToList(IEnumerable<CheckBoxItem<CyleVelSynchronizationErrorData>> errors)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<IList<CheckBoxItem<CyleVelSynchronizationErrorData>>>(AddErrorsToList), errors);
                return;
            }
            // Cleared again on the UI thread so each load replaces the list rather than adding to
            // it.
            errorList.Clear();
            foreach (var error in errors)
            {
                errorList.Add(error);
            }
            OnPropertyChanged("Collection");
        }

        private void GroupBy(string by)
        {
            // For example, "ShortCreatedOnString" becomes the path "Item.ShortCreatedOnString";
            // null or empty removes all grouping.
            string groupDesription = string.IsNullOrEmpty(by) ? null : "Item." + by;

            errorsViewSource.GroupDescriptions.Clear();
            if (groupDesription != null)
                errorsViewSource.GroupDescriptions.Add(new PropertyGroupDescription(groupDesription));
        }
    }
}
