/*
 * Replies "True" or "False", depending on whether DirectoryManager reports the path as a
 * synchronized directory.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class IsSynchronizedItemCommand : AbstractIPCCommand
	{
		public override string Execute(string[] parameters)
		{
			return DirectoryManager.Instance.IsInSynchronizedFolder(parameters[0]).ToString();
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
