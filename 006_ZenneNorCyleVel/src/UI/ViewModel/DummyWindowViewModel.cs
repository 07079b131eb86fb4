/*
 * Empty view model with no state or commands beyond the base ViewModel.
 */
using ZenneNor.PublicUI.WPF.MVVM;


namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class DummyWindowViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        public DummyWindowViewModel()
        {            
        }
    }
}
