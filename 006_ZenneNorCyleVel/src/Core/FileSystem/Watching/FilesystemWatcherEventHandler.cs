/*
 * Event-handler delegate that pairs a sender with FilesystemWatcherEventArgs.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Watching
{
    public delegate void FilesystemWatcherEventHandler(object sender, FilesystemWatcherEventArgs e);
}
