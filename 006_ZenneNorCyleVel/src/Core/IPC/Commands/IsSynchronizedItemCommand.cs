/*
 * Replies "True" or "False", depending on whether DirectoryManager reports the path as a
 * synchronized directory.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class IsSynchronizedItemCommand : AbstractIPCCommand
	{
		public override string Execute(string parameter)
		{
			return DirectoryManager.Instance.IsSynchronizedDirectory(parameter).ToString();
		}
	}
}
