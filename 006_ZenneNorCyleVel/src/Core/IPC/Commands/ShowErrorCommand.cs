using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class ShowErrorCommand : AbstractIPCCommand
	{
		public override string Execute(string[] parameters)
		{
			var window = (PreferencesWindow)CreateViewService.ShowDialog<PreferencesWindowViewModel>(true);
			window.FocusMessageTabByName("TabItemMessages");

			return string.Empty;
		}

		public override string Caption
		{
			get { return string.Empty; }
		}

		public override bool IsEnabled(string[] parameters)
		{
			return false;
		}

		public override bool IsVisible(string[] parameters)
		{
			return false;
		}
	}
}
