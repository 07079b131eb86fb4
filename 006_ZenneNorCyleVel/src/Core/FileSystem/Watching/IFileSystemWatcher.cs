/*
 * Contract for a set of watched paths, with add, remove and lookup methods plus a change event.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Watching
{
    public interface IFileSystemWatcher
    {
        event FilesystemWatcherEventHandler FilesystemChanged;

        void AddWatchPaths(bool includeSubdirectories, params string[] paths);

        void RemoveWatchPaths(params string[] paths);

        bool IsPathWatched(string path);
    }
}
