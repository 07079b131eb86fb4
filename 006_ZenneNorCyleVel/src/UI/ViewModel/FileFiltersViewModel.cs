/*
 * Shows the stored file filters as checkable items and lets the user delete the checked ones after
 * a confirmation. It can also open the create dialog and reload the list afterward. A reload
 * clears the bound collection, then starts a background thread that reads every filter from the
 * repository and subscribes to each item's PropertyChanged. That thread marshals the finished list
 * to the dispatcher before adding it. Checking or unchecking any item re-raises IsFilterChecked,
 * which the remove command's CanExecute reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    class FileFiltersViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        public FileFiltersViewModel()
            : base("File filters")
        {
            this.Filters = new ObservableCollection<CheckBoxItem<CyleVelFileFilter>>();
            // Filters are loaded only in runtime mode; otherwise the collection stays empty.
            if (this.IsRuntimeMode())
            {
                this.LoadFiltersAsync();
            }
        }


        public ObservableCollection<CheckBoxItem<CyleVelFileFilter>> Filters { get; set; }

        private CheckBoxItem<CyleVelFileFilter> selectedFilter;
        public CheckBoxItem<CyleVelFileFilter> SelectedFilter
        {
            get { return selectedFilter; }
            set
            {
                selectedFilter = value;
                this.OnPropertyChanged("SelectedFilter");
                // IsFilterSelected is derived from SelectedFilter, so its change is announced here
                // too.
                this.OnPropertyChanged("IsFilterSelected");
            }
        }

        public bool IsFilterSelected
        {
            get { return SelectedFilter != null; }
        }

        public bool IsFilterChecked
        {
            // Computed on every read; bindings learn of changes because UiFilterPropertyChanged
            // raises this name whenever an item changes.
            get { return this.Filters.Any(f => f.IsChecked); }
        }

        private ICommand createNewFileFilterCommand;
        public ICommand CreateNewFileFilter
        {
            get
            {
                if (createNewFileFilterCommand == null)
                {
                    createNewFileFilterCommand = new RelayCommand(x => this.CreateNewFileFilterInternal());
                }

                return createNewFileFilterCommand;
            }
        }


        private ICommand removeSelectedFiltersCommand;
		
        public ICommand RemoveSelectedFiltersCommand
        {
            get
            {
                if (removeSelectedFiltersCommand == null)
                {
                    // The remove command is enabled only while at least one item is checked.
                    removeSelectedFiltersCommand = new RelayCommand(x => this.RemoveSelectedFiltersInternal(), x => this.IsFilterChecked);
                }

                return removeSelectedFiltersCommand;
            }
        }
        private void CreateNewFileFilterInternal()
        {
            CreateViewService.ShowDialog<CreateFileFilterViewModel>(false, null);
            // The list is reloaded once the dialog call returns, whether or not a filter was
            // created.
            this.LoadFiltersAsync();
        }

        private void RemoveSelectedFiltersInternal()
        {
            // ToList takes a snapshot of the checked items, so the loop below can remove them from
            // Filters without changing the sequence it walks.
            var toBeDeletet = this.Filters.Where(f => f.IsChecked).ToList();
            // With 3 checked items the prompt asks about deleting 3 filters; only Yes proceeds,
            // while No and Cancel change nothing.
            var result = MessageBox.Show(string.Format("Do you really want to delete {0} filters?", toBeDeletet.Count),
                                         "Delete filters", MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                                         MessageBoxResult.Cancel);
            if (result == MessageBoxResult.Yes)
            {
                using (var repository = IocContainer.Get<IUnitOfWork>())
                {
                    foreach (var f in toBeDeletet)
                    {
                        repository.CyleVelFileFilterRepository.Delete(f.Item);
                        this.Filters.Remove(f);
                        // Unsubscribing stops removed items from raising IsFilterChecked.
                        f.PropertyChanged -= this.UiFilterPropertyChanged;
                    }

                    // All deletes are committed by one SaveChanges after the loop, although the
                    // items have already left the visible list.
                    repository.SaveChanges();
                }
            }
        }

        private void LoadFiltersAsync()
        {
            // Clearing first makes a reload replace the list instead of appending to it.
            this.Filters.Clear();
            var t = new Thread(this.LoadFiltersInternal) {IsBackground = true};
            t.Start();
        }

        private void LoadFiltersInternal()
        {
            var uiFilters = new List<CheckBoxItem<CyleVelFileFilter>>();
            // Runs on the background thread; items are built here and handed to the UI in one
            // batch.
            foreach (var f in IocContainer.Get<ICyleVelFileFilterRepository>().GetAll())
            {
                var item = new CheckBoxItem<CyleVelFileFilter>(f);
                item.PropertyChanged += this.UiFilterPropertyChanged;
                uiFilters.Add(item);
            }

            this.AddFiltersToList(uiFilters);
        }

        private void UiFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("IsFilterChecked");
        }

        private void AddFiltersToList(IList<CheckBoxItem<CyleVelFileFilter>> filters)
        {
            // When called from the worker thread, the method posts itself to the dispatcher with
            // BeginInvoke and returns; the second call runs on the UI thread and adds the items to
            // the bound collection there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<IList<CheckBoxItem<CyleVelFileFilter>>>(this.AddFiltersToList), new object[] {filters});
                return;
            }

            foreach (var f in filters)
            {
                this.Filters.Add(f);
            }
        }
    }
}
