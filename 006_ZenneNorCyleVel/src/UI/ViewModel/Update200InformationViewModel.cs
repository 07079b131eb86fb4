/*
 * Backs a one-time notice window. The constructor takes configuration and translations from the
 * IoC container. Three texts are translated and formatted, either with the application name or
 * with the local folder path passed in. Running OK closes the window. Each headline is rebuilt on
 * every read and none raises change notifications, so values set after construction show only when
 * the view reads them again.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class Update200InformationViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly IConfiguration configuration;
        private readonly ITranslationManager translationManager;
        private ICommand okCommand;
        private string _applicationName;

        public Update200InformationViewModel(string newLocalFolder)
        {
            configuration = IocContainer.Get<IConfiguration>();
            translationManager = IocContainer.Get<ITranslationManager>();

            NewLocalFolder = newLocalFolder;
            ApplicationName = configuration.ApplicationNameInApp;
        }

        public string NewLocalFolder { get; set; }

        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        public string TitleMainWindow => $"{configuration.ApplicationNameInApp}";

        public string ApplicationName { get; set; }

        public ICommand OKCommand => okCommand ?? (okCommand = new RelayCommand(OKCommandInternal));

        /// <summary>
        /// The translated text is used as a format string, so its {0} placeholder receives the
        /// application name; HeadlineHint below fills it with NewLocalFolder instead.
        /// </summary>
        public string Headline => string.Format(translationManager.Translate("Update200_Information_Headline").ToString(), ApplicationName);

        public string HeadlineSub => string.Format(translationManager.Translate("Update200_Information_Sub").ToString(), ApplicationName);

        public string HeadlineHint => string.Format(translationManager.Translate("Update200_Information_Hint").ToString(), NewLocalFolder);

        private void OKCommandInternal(object obj)
        {
            OnRequestClosing(null);
        }
    }
}
