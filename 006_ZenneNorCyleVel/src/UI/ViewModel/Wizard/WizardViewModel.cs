/*
 * The setup wizard's window; its title is the one the tray looks for to tell whether the wizard
 * is open.
 */
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public class WizardViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        public WizardViewModel()
        {
            Title = IocContainer.Get<ITranslationManager>().Translate("Wizard_Title").ToString();
        }
    }
}
