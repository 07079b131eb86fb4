using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.MVVM;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class ShowErrorCommand : AbstractIPCCommand
	{
		public override string Execute(string parameter)
		{
			var window = (PreferencesWindow)CreateViewService.ShowDialog<PreferencesWindowViewModel>(true);
			window.FocusMessageTab();

			return string.Empty;
		}
	}
}
