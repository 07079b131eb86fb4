/*
 * Converts between local backslash folder paths and slash-separated remote paths, relative either
 * to the account's main folder or to a mapping's root folder. It also splits backslash paths into
 * a parent path and a folder name.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Util.Folders
{
    public class TransformFolder
    {
        public static string TransformLocalToRemote(FolderMapping folderMapping)
        {
            var localPath = folderMapping.LocalFolderPath;
            var folderConfigPath = folderMapping.Account.MainFolderPath;
            // With main folder C:\Drive and local path C:\Drive\Docs\A\, this gives \Docs\A\, then
            // /Docs/A/, then /Docs/A. A local path equal to the main folder gives "/".
            var cleanedRemotePath = localPath.Replace(folderConfigPath, "").Replace("\\", "/").TrimEnd('/');
            if (!cleanedRemotePath.StartsWith("/"))
            {
                return $"/{cleanedRemotePath}";
            }
            return cleanedRemotePath;
        }

        public static string TransformRemoteToLocal(FolderMapping folderMapping, string remotePath)
        {
            var mainFolderPath = folderMapping.Account.MainFolderPath;
            var localPath = remotePath.Replace("/", "\\");
            // Both branches put one backslash between the main folder and the path and end with a
            // backslash: /Docs/A with either C:\Drive or C:\Drive\ yields C:\Drive\Docs\A\.
            if(!mainFolderPath.EndsWith("\\"))
            {
                return $"{mainFolderPath}{localPath}\\";
            }
            return $"{mainFolderPath.TrimEnd('\\')}{localPath}\\";
        }

        public static string TransformLocalFilePathToRemote(string filePath, FolderMapping rootFolder)
        {
            //Remove /LogFile.log
            int index = filePath.LastIndexOf("\\", System.StringComparison.Ordinal);
            // The path must contain a backslash, and the text after the last one is dropped, so
            // C:\Sync\Docs\a.txt becomes C:\Sync\Docs.
            string folderPathOnly = filePath.Remove(index);
            return TransformLocalToRemoteForSyncFolder(folderPathOnly, rootFolder);
        }

        public static string TransformLocalToRemoteForSyncFolder(string folderPath, FolderMapping rootFolder)
        {
            var highPath = folderPath;

            if (Path.HasExtension(folderPath))
            {
                // A path with an extension is treated as a file path and reduced to its directory.
                highPath = Path.GetDirectoryName(folderPath) ?? folderPath; //Remove /LogFile.log
            }

            // Dropping the root's trailing backslash keeps the leading backslash on the remainder.
            // Root C:\Sync\ and C:\Sync\Docs\Sub give \Docs\Sub, then /Docs/Sub, and the root
            // itself gives "/".
            var rootLocalPath = rootFolder.LocalFolderPath.EndsWith("\\")
                                    ? rootFolder.LocalFolderPath.Remove(rootFolder.LocalFolderPath.Length - 1)
                                    : rootFolder.LocalFolderPath;

            var remoteFolderPath = highPath.Replace(rootLocalPath, "").Replace("\\", "/");
            if (!remoteFolderPath.StartsWith("/"))
            {
                remoteFolderPath = remoteFolderPath.Insert(0, "/");
            }

            return remoteFolderPath;
        }

        public static string GetParentFolderPath(string path)
        {
            var returnPath = path;

            //Check if client did not add an extra path seporator
            if (returnPath.EndsWith("\\"))
            {
                returnPath = returnPath.Remove(returnPath.Length - 1);
            }

            // Both C:\a\b\ and C:\a\b give C:\a.
            return returnPath.Remove(returnPath.LastIndexOf("\\", System.StringComparison.Ordinal));
        }

        public static string GetFolderName(string path)
        {
            var returnPath = path;

            //Check if client did not add an extra path seporator
            if (returnPath.EndsWith("\\"))
            {
                returnPath = returnPath.Remove(returnPath.Length - 1);
            }

            // C:\a\b\ gives b, and a path with no backslash is returned whole because the index
            // becomes 0.
            return returnPath.Substring(returnPath.LastIndexOf("\\", System.StringComparison.Ordinal) + 1);
        }
    }
}
