/*
 * Returns "True" only when every given path, after being expanded to its long form, lies in a
 * synchronized folder. It returns "False" at the first path that does not, and an empty array
 * gives "True". IsVisible always returns false, so the command is never offered in a menu.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using System.Text;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    internal class IsDirectorySynchronizedCommand : AbstractIPCCommand
    {
        public override string Execute(string[] parameters)
        {
            foreach (string parameter in parameters)
            {
                // The buffer of 32767 characters matches the Windows maximum for an
                // extended-length path, so GetLongPathName has room for any expanded path.
                StringBuilder windowsFilenameBuilder = new StringBuilder(32767);
                NativeMethods.GetLongPathName(parameter, windowsFilenameBuilder, windowsFilenameBuilder.Capacity);
                if (!DirectoryManager.Instance.IsInSynchronizedFolder(windowsFilenameBuilder.ToString()))
                {
                    return bool.FalseString;
                }
            }

            return bool.TrueString;
        }

        public override string Caption
        {
            get
            {
                return this.Name;
            }
        }

        public override bool IsEnabled(string[] parameters)
        {
            return true;
        }

        public override bool IsVisible(string[] parameters)
        {
            return false;
        }
    }
}
