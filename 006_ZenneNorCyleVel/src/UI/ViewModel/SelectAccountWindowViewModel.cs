/*
 * Backs the select-account dialog. It shows the given folder mappings as accounts and returns the
 * chosen one when the dialog closes. The constructor copies the list into an observable collection
 * and loads the account logo from the icon theme. The select command closes the dialog with a
 * result that carries SelectedAccount.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using ZenneNor.PublicUI.WPF.MVVM;
using System.Windows.Input;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    /// <summary>
    /// View model for the select account dialog.
    /// </summary>
    public class SelectAccountWindowViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// The accounts list is copied, so later changes to the caller's list do not show up in the
        /// dialog.
        /// </summary>
        public SelectAccountWindowViewModel(List<FolderMapping> accounts)
        {
            Accounts = new ObservableCollection<FolderMapping>(accounts);

            var iconTheme = IocContainer.Get<IIconTheme>();
            AccountLogo = iconTheme.PreferencesSyncTabKontoSelect;
        }

        /// <summary>
        /// Bound to the view's account list; SelectedAccount is expected to be set from the view's
        /// selection before the select command runs.
        /// </summary>
        public ObservableCollection<FolderMapping> Accounts { get; set; }

        public FolderMapping SelectedAccount { get; set; }

        /// <summary>
        /// Product logo.
        /// </summary>
        public ImageSource IconLogo
        {
            get { return IocContainer.Get<IIconTheme>().CyleVelLogo; }
        }

        /// <summary>
        /// Product name.
        /// </summary>
        public string ProductName
        {
            get { return IocContainer.Get<IConfiguration>().ApplicationName; }
        }

        /// <summary>
        /// Logo of an account.
        /// </summary>
        public ImageSource AccountLogo
        {
            get { return _accountLogo; }
            set
            {
                _accountLogo = value;
                OnPropertyChanged("AccountLogo");
            }
        }

        /// <summary>
        /// Command to select an account.
        /// </summary>
        public ICommand SelectAccount
        {
            // The command is created on the first read and reused afterwards.
            get { return _selectAccount ?? (_selectAccount = new RelayCommand(x => SelectAccountInternal())); }
        }

        private void SelectAccountInternal()
        {
            // The dialog result is always true and wraps the current SelectedAccount in a one-item
            // list, even when that selection is null.
            OnRequestClosing(new DialogResultEventArgs
            {
                DialogResult = true,
                FolderMappings = new List<FolderMapping> {SelectedAccount }
            });
        }
        private ImageSource _accountLogo;
        private ICommand _selectAccount;
    }
}
