/*
 * Lets the user choose which of several accounts stays active. The constructor copies the accounts
 * from DirectoryManager and preselects the standard one. Continue makes the selected account the
 * standard, unpaused account, pauses the others, updates their navigation pane icons, saves the
 * accounts and consolidates folders, then closes with true. Cancel closes with false and changes
 * nothing.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Favorites;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.i18n;
using ZenneNor.PublicUI.WPF.MVVM;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class MultiAccountWarningViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        public ObservableCollection<Account> Accounts { get; set; }
       
        /// <summary>
        /// Accounts keep DirectoryManager's order, so the standard account's index matches its
        /// combo box entry. If several accounts are marked standard, the last one wins; if none is,
        /// the index stays 0.
        /// </summary>
        public MultiAccountWarningViewModel()
        {
            Accounts = new ObservableCollection<Account>();
            int index = 0;

            DirectoryManager.Instance.Accounts.ForEach(a => {
                Accounts.Add(a);
                
                // to preset the combobox with the standard account
                if (a.StandardAccount)
                {
                    ComboBoxSelectedIndex = index;
                }
                index++;
            });
        }

        /// <summary>
        /// The logo in the upper left corner
        /// </summary>        
        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;


        /// <summary>
        /// Resolved when the instance is created, before the constructor body runs.
        /// </summary>
        private readonly IConfiguration config = IocContainer.Get<IConfiguration>();
        public string ClientProductName => config.ApplicationNameInApp;

        /// <summary>
        /// Formatted with the product name and a line break as arguments.
        /// </summary>
        public string MultiAccountWarning => IocContainer.Get<ITranslationManager>()
            .Translate("Warning_Deactivation_Multi_Account", ClientProductName, System.Environment.NewLine).ToString();

        public string MultiAccountWarningFooter => IocContainer.Get<ITranslationManager>()
            .Translate("Warning_Deactivation_Multi_Account_Footer", ClientProductName).ToString();
        
        /// <summary>
        /// Set by the constructor to the standard account's position; it raises no change
        /// notification.
        /// </summary>
        public int ComboBoxSelectedIndex { get; set; }

        /// <summary>
        /// Must hold an account when Continue runs, because its Id is compared against each
        /// account.
        /// </summary>
        public Account ComboBoxSelectedItem { get; set; }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(x =>
                        CancelCommandInternal());
                }
                return _cancelCommand;
            }
        }

        private ICommand _continueCommand;
        public ICommand ContinueCommand
        {
            get
            {
                if (_continueCommand == null)
                {
                    _continueCommand = new RelayCommand(x =>
                        ContinueCommandInternal());
                }
                return _continueCommand;
            }
        }        

        private void ContinueCommandInternal()
        {
            // get new standard account
            var newStandardAccount = ComboBoxSelectedItem;

            // set new standard account
            var accounts = DirectoryManager.Instance.Accounts;
            accounts.ForEach(a =>
            {
                if (a.Id == newStandardAccount.Id)
                {
                    a.StandardAccount = true;
                    a.IsPaused = false;
                    NavigationPaneEntry.ChangeNavigationPaneEntryIcon(a.NavPaneGuid, (IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapFrame).Decoder.ToString().Replace("file:///", ""));
                }
                else
                {
                    a.StandardAccount = false;
                    a.IsPaused = true;
                    NavigationPaneEntry.ChangeNavigationPaneEntryIcon(a.NavPaneGuid, (IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapFrame).Decoder.ToString().Replace("file:///", ""));
                }
            });

            // The changed accounts are written to configuration first, and only then does
            // DirectoryManager consolidate its folders.
            config.UpdateAccounts(accounts.ToArray());
            DirectoryManager.Instance.ConsolidateFolders();
                                  
            OnRequestClosing(new DialogResultEventArgs() { DialogResult = true });
            return;
        }

        private void CancelCommandInternal()
        {
            OnRequestClosing(new DialogResultEventArgs() { DialogResult = false });
        }
    }
}
