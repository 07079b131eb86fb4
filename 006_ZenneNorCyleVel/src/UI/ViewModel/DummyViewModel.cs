/*
 * An empty view model with no state or behaviour, built by a parameterless constructor.
 */
using ZenneNor.Public.Ajax;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.View.Helper;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class DummyViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        public DummyViewModel()
        { }
    }
}
