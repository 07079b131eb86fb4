/*
 * Supplies the texts, logo and OK command for an information window about an update. Its headlines
 * are localized templates from the translation manager, filled with the application name or the
 * new local folder path. The OK command only raises the closing request for the hosting view.
 */
using System.Windows.Input;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class Update200InformationWindowViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly IConfiguration configuration;
        private readonly ITranslationManager translationManager;

        public Update200InformationWindowViewModel(string newLocalFolder)
        {
            this.configuration = IocContainer.Get<IConfiguration>();
            this.translationManager = IocContainer.Get<ITranslationManager>();
            this.NewLocalFolder = newLocalFolder;
            // Headline and HeadlineSub format with this copy instead of reading the configuration
            // again.
            this.ApplicationName = this.configuration.ApplicationName;
        }

        public string NewLocalFolder { get; set; }

        public System.Windows.Media.ImageSource IconLogo
        {
            // Resolved from the container on every read, so it returns the logo of the icon theme
            // registered at that moment.
            get { return IocContainer.Get<IIconTheme>().CyleVelLogo; }
        }

        public string TitleMainWindow
        {
            get { return string.Format(@"{0}", this.configuration.ApplicationName); }
        }

        public string ApplicationName { get; set; }
        private ICommand okCommand;
        public ICommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    // The method group receives the command parameter, which OKCommandInternal
                    // ignores.
                    this.okCommand = new RelayCommand(this.OKCommandInternal);
                }

                return this.okCommand;
            }
        }
		
        public string Headline
        {
            get
            {
                // The translated template has ApplicationName put in place of {0}; a template
                // without {0} is returned unchanged.
                return string.Format(this.translationManager.Translate("Update200_Information_Headline").ToString(), this.ApplicationName);
            }
        }

        public string HeadlineSub
        {
            get
            {
                return string.Format(this.translationManager.Translate("Update200_Information_Sub").ToString(), this.ApplicationName);
            }
        }

        public string HeadlineHint
        {
            get
            {
                // The hint fills its template with NewLocalFolder instead of the application name.
                return string.Format(this.translationManager.Translate("Update200_Information_Hint").ToString(), this.NewLocalFolder);
            }
        }

        private void OKCommandInternal(object obj)
        {
            this.OnRequestClosing(null);
        }
    }
}
