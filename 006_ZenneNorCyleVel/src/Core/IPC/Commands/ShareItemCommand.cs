/*
 * Answers the share command by showing an information box that names the item, then returns an
 * empty reply.
 */
using System.Windows;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class ShareItemCommand : AbstractIPCCommand
	{
		public override string Execute(string parameter)
		{
			MessageBox.Show(string.Format("This function is not implemented yet. Item {0} cannot be shared yet.", parameter), string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);

			return string.Empty;
		}
	}
}
