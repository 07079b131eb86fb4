/*
 * Handler signature for update download events, receiving the sender and UpdateDownloadEventsArgs.
 */
namespace ZenneNor.CyleVel.Update.Download
{
    public delegate void UpdateDownloaderEventhandler(object sender, UpdateDownloadEventsArgs e);
}
