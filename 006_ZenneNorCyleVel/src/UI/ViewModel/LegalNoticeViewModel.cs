/*
 * Shows a legal notice text for an account and lets the user open its privacy policy. OK only
 * closes the dialog. The privacy policy command opens the policy from the first available source
 * and then closes the dialog too.
 */
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Legal;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.i18n;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class  LegalNoticeViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        private readonly Account _account;

        /// <summary>
        /// The text is exposed through UpdateText; the account is kept so its legal data can be
        /// looked up later.
        /// </summary>
        public LegalNoticeViewModel(Account account, string text)
        {
            _account = account;
            UpdateText = text;
        }

        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        public string ApplicationName => IocContainer.Get<IConfiguration>().ApplicationNameInApp;

        private ICommand _okCommand;
        private ICommand _privacyPolicyCommand;
        private string _updateText;


        public ICommand PrivacyPolicyCommand
        {
            get
            {
                if (_privacyPolicyCommand == null)
                {
                    _privacyPolicyCommand = new RelayCommand(x =>
                        PrivacyPolicyCommandInternal());
                }
                return _privacyPolicyCommand;
            }
        }

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand(x =>
                        OkCommandInternal());
                }
                return _okCommand;
            }
        }

        public string UpdateText
        {
            get { return _updateText; }
            set
            {
                _updateText = value;
                OnPropertyChanged(nameof(UpdateText));
            }
        }

        private void OkCommandInternal()
        {
            OnRequestClosing(null);
        }

        /// <summary>
        /// Sources are tried in this order: the account's own legal file, then the configured
        /// online URL when PPOnline is set, then a local text file for the current UI culture.
        /// Whichever is chosen is handed to Process.Start, which opens it with the system's
        /// associated program.
        /// </summary>
        private void PrivacyPolicyCommandInternal()
        {
            var config = IocContainer.Get<IConfiguration>();
            var legalData = config.GetLegalData(_account);
            if (!string.IsNullOrEmpty(legalData.LegalFile))
            {
                System.Diagnostics.Process.Start(legalData.LegalFile);
            }
            else if (config.PPOnline)
            {
                System.Diagnostics.Process.Start(config.PPOnlineUrl);
            } 
            else
            {
                // For the culture "de-de", the file looked for is PrivacyPolicy.de-de.txt in the
                // policy directory; if it is missing, PrivacyPolicy.en-us.txt is used instead.
                var culture = IocContainer.Get<ITranslationManager>().CurrentLanguage.TextInfo.CultureName;
                var dir = LegalHelper.GetPolicyDirectory();
                var ppPath = Alphaleonis.Win32.Filesystem.Path.Combine(dir, "PrivacyPolicy." + culture + ".txt");
                
                if (!Alphaleonis.Win32.Filesystem.File.Exists(ppPath))
                    ppPath = Alphaleonis.Win32.Filesystem.Path.Combine(dir, "PrivacyPolicy.en-us.txt");

                System.Diagnostics.Process.Start(ppPath);
            }

            // Reached after any of the three sources, so the dialog always closes once the policy
            // has been opened.
            OnRequestClosing(null);
        }
    }
}
