/*
 * Backs a what's-new window that binds to the Html string passed in at construction. When the
 * UpdateWhatsNew message is broadcast, it re-reads the content from WhatsNewHelper.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.WhatsNew;
using ZenneNor.PublicUI.WPF.MVVM;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class WhatsNewViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private string _html;

        public WhatsNewViewModel(string htmlFile)
        {
            CommunicationAggregator.OnMessageTransmitted += OnMessageTransmitted;
            Html = htmlFile;
        }

        public string ApplicationName => IocContainer.Get<IConfiguration>().ApplicationNameInApp;

        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        public string Html
        {
            get => _html;
            set
            {
                _html = value;
                OnPropertyChanged("Html");
            }
        }

        #region private methods

        private void OnMessageTransmitted(string obj)
        {
            // Every other broadcast message, such as updateui, is ignored.
            if (obj != "UpdateWhatsNew") return;
            var html = WhatsNewHelper.GetWhatsNewFile();
            // Only a changed value is assigned, so an identical re-read raises no PropertyChanged
            // and the bound view is not refreshed.
            if (Html != html)
                Html = html;
        }

        #endregion
    }
}
