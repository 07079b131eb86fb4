/*
 * Answers the share command by showing an information box that names the item, then returns an
 * empty reply.
 */
using System.Windows;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class ShareItemCommand : AbstractIPCCommand
	{
		public override string Execute(string[] parameters)
		{
			MessageBox.Show(string.Format("This function is not implemented yet. Item {0} cannot be shared yet.", parameters[0]), string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);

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
