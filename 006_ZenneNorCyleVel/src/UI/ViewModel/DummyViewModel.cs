using ZenneNor.Public.Ajax;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Synch;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IO;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.View.Utils;
using ZenneNor.Public.Ajax.RemoteFileSystem;
using ZenneNor.Public.Ajax.Quota;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class DummyViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        public DummyViewModel()
        { }
    }
}
