/*
 * The quota-exceeded notice for one account: shows the account's server and quota, can open the
 * server's page for more storage, and closes with a dialog result. True (Retry) asks the caller to
 * try the failed upload again; Close gives no result.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class QuotaExceededViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly Account account;
        private QuotaPrettyPrinter quotaPrettyPrinter;
        private ICommand retryCommand;
        private ICommand buyQuotaCommand;

        public QuotaExceededViewModel(Account account)
        {
            this.account = account;
            Title = IocContainer.Get<ITranslationManager>().Translate("Quota_Warning_Title").ToString();
            LoadQuota();
        }

        /// <summary>
        /// The notice shown to the user, with the used share of the account's quota (100% until the server has answered).
        /// </summary>
        public string Text => string.Format("{0}: {1}", account?.RemoteServer, IocContainer.Get<ITranslationManager>().Translate("Quota_Warning_Text",
            IocContainer.Get<IConfiguration>().ApplicationName, QuotaPrettyPrinter?.Quota.UsedPercent ?? 100));

        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        /// <summary>
        /// The account's quota as texts, null until the server has answered.
        /// </summary>
        public QuotaPrettyPrinter QuotaPrettyPrinter
        {
            get { return quotaPrettyPrinter; }
            private set
            {
                quotaPrettyPrinter = value;
                OnPropertyChanged(nameof(QuotaPrettyPrinter));
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Closes the notice with the result true: the caller retries.
        /// </summary>
        public ICommand RetryCommand
        {
            get
            {
                return retryCommand ?? (retryCommand = new RelayCommand(x =>
                    OnRequestClosing(new DialogResultEventArgs { DialogResult = true })));
            }
        }

        /// <summary>
        /// Opens the server's page for more storage, when the server names one.
        /// </summary>
        public ICommand BuyQuotaCommand
        {
            get
            {
                return buyQuotaCommand ?? (buyQuotaCommand = new RelayCommand(x => BuyQuota(),
                    x => QuotaPrettyPrinter != null && !string.IsNullOrEmpty(QuotaPrettyPrinter.Quota.Link)));
            }
        }

        private async void LoadQuota()
        {
            if (account == null)
            {
                return;
            }
            try
            {
                var settings = await RemoteSettingsCache.GetUpdatedRemoteSettingsAsync(account);
                if (settings?.Quota != null)
                {
                    QuotaPrettyPrinter = QuotaPrettyPrinterFactory.CreatePrettyPrinter(settings.Quota);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        private void BuyQuota()
        {
            Uri uri;
            if (Uri.TryCreate(QuotaPrettyPrinter.Quota.Link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
            else
            {
                Logger.Error("Quota link is not a web address: {0}", QuotaPrettyPrinter.Quota.Link);
            }
        }
    }
}
