/*
 * Event signature and payload that update downloaders use to report download progress.
 */
namespace ZenneNor.CyleVel.Update.Download
{
    public delegate void UpdateDownloaderEventhandler(object sender, UpdateDownloadEventsArgs e);

    public class UpdateDownloadEventsArgs
    {
        public int Percentage { get; set; }
    }
}
