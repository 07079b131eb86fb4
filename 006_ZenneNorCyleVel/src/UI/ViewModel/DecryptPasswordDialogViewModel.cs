/*
 * Collects the Guard password needed to decrypt one file and how long that password should be
 * kept, then runs the decryption. The constructor stores the target path and selects the first
 * time option. TimeValues supplies translated labels whose positions match the cases in
 * SavePasswordTimeGlobal. OkCommandInternal stops with a message when offline or when the password
 * is rejected; otherwise it records the saving time, decrypts the file with the returned auth and
 * asks the view to close. Cancel closes with DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.Guard;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.i18n;
using ZenneNor.PublicUI.WPF.MVVM;
using ToastNotification;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class DecryptPasswordDialogViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// Path of the file handed to GuardHelper for decryption.
        /// </summary>
        private readonly string _path;
        private readonly ITranslationManager _translationManager;

        public DecryptPasswordDialogViewModel(string path)
        {
            _translationManager = IocContainer.Get<ITranslationManager>();
            // Index 0 is the "no saving" entry, so the password is not kept unless the user picks
            // another option.
            TimeSelectedIndex = 0;
            _path = path;
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        private ICommand _cancelCommand;
        private ICommand _okCommand;
        private int _timeSelectedIndex;
        private List<string> _timeValues;

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(OkCommandInternal));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandInternal));

        public int TimeSelectedIndex
        {
            get { return _timeSelectedIndex; }
            set
            {
                _timeSelectedIndex = value;
                OnPropertyChanged(nameof(TimeSelectedIndex));
            }
        }

        public string Description => _translationManager.Translate("Guard_Decrypt_Password_Description").ToString();
        /// <summary>
        /// Built once on first access. The order of entries must stay in step with the index cases
        /// in SavePasswordTimeGlobal; for example, index 4 is the one-hour label and maps to
        /// PasswordSavingTime.OneHour.
        /// </summary>
        public List<string> TimeValues => _timeValues ?? (_timeValues = new List<string>()
            {
                _translationManager.Translate("Guard_Time_No").ToString(),
                _translationManager.Translate("Guard_Time_tenMinutes").ToString(),
                _translationManager.Translate("Guard_Time_twentyMinutes").ToString(),
                _translationManager.Translate("Guard_Time_thirtyMinutes").ToString(),
                _translationManager.Translate("Guard_Time_oneHour").ToString(),
                _translationManager.Translate("Guard_Time_twoHours").ToString(),
                _translationManager.Translate("Guard_Time_untilSignOut").ToString()
            });

        private void CancelCommandInternal(object obj)
        {
            OnRequestClosing(new DialogResultEventArgs()
            {
                DialogResult = false,
                FolderMappings = null,
            });
        }

        /// <summary>
        /// Runs on the caller's thread; any failure is logged and reported in a message box rather
        /// than rethrown.
        /// </summary>
        private void OkCommandInternal(object obj)
        {
            try
            {
                var conn = IocContainer.Get<IConnectionCheck>();
                // When offline, the handler returns once the message box reports OK, before any
                // password is checked.
                if (!conn.IsConnected())
                {
                    if (MessageBox.Show(_translationManager.Translate("Error_Guard_Network").ToString(), IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
                        return;
                }

                // The chosen saving time is recorded before the password is checked; a rejected
                // password resets it to Never below.
                SavePasswordTimeGlobal();
                string auth = string.Empty;
                var login = GuardHelper.GetGuardAuth(Password);

                // A null result or an Auth of "Bad Password" counts as a rejection. Otherwise the
                // auth is stored as GuardSecret and also kept for the decrypt call.
                if (login != null && login.Auth != "Bad Password")
                {
                    auth = IocContainer.Get<IConfiguration>().GuardSecret = login.Auth;
                }
                else
                {
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.Never;
                    if (MessageBox.Show(_translationManager.Translate("Error_Guard_Decrypt_Password").ToString(),
                        IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
                        return;
                }

                Notify.ShowToastNotification(_translationManager.Translate("Guard_Decrypting").ToString(), IocContainer.Get<IConfiguration>().ApplicationNameInApp, IocContainer.Get<IIconTheme>().AppImageString);
                // Decrypts the file at _path with the auth obtained above. Afterwards, when any
                // saving time other than index 0 was picked, GuardSecret is set to the typed
                // password.
                GuardHelper.EncryptDecryptAction(GuardAction.Decrypt, _path, auth);

                // Set guard secret of user, if he selected a option to save
                if (TimeSelectedIndex != 0)
                    IocContainer.Get<IConfiguration>().GuardSecret = Password;

                // Close decrypt dialog
                var dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
                // Closing goes through the dispatcher when the handler is not on the dispatcher's
                // thread; the close request carries no result arguments.
                if (dispatcher.CheckAccess())
                {
                    OnRequestClosing(null);
                }
                else
                {
                    dispatcher.Invoke(() =>
                    {
                        OnRequestClosing(null);
                    });
                }
                


            }
            catch (Exception ex)
            {
                Logger.Error("Error executing decrypt command in DecryptPasswordDialogViewModel: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
                MessageBox.Show(_translationManager.Translate("Error_Guard_Decrypt_File").ToString(),
                    IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Maps the selected index to a PasswordSavingTime, treating any index outside 0 to 6 as
        /// Never, and stamps DecryptPasswordTimeToCheck with the current local time.
        /// </summary>
        private void SavePasswordTimeGlobal()
        {
            switch (TimeSelectedIndex)
            {
                case 0:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.Never;
                    break;
                case 1:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.TenMinutes;
                    break;
                case 2:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.TwentyMinutes;
                    break;
                case 3:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.ThirtyMinutes;
                    break;
                case 4:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.OneHour;
                    break;
                case 5:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.TwoHours;
                    break;
                case 6:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.SignOut;
                    break;
                default:
                    Globals.DecryptPasswordSavingTime = PasswordSavingTime.Never;
                    break;
            }

            Globals.DecryptPasswordTimeToCheck = DateTime.Now;
        }
    }
}
