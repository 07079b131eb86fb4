/*
 * Tells a pipe client whether a path lies inside a synchronized folder by answering "True" or
 * "False" from DirectoryManager. The command is always enabled and visible.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public class GetIsDriveFolderCommand: AbstractIPCCommand
    {
        #region Overrides of AbstractIPCCommand

        public override string Caption
        {
            get { return Name; }
        }

        public override string Execute(string[] parameters)
        {
            // Only the first parameter is checked, and any further parameters are ignored.
            var directoryPath = parameters[0];
            bool containsDirectory = DirectoryManager.Instance.IsInSynchronizedFolder(directoryPath);
            if (containsDirectory)
                return true.ToString();
            return false.ToString();
        }

        public override bool IsEnabled(string[] parameters)
        {
            return true;
        }

        public override bool IsVisible(string[] parameters)
        {
            return true;
        }

        #endregion
    }
}
