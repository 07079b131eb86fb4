/*
 * Event-handler delegate that pairs a sender with DownloadManagerEventArgs.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public delegate void DownloadManagerEventHandler(object sender, DownloadManagerEventArgs e);
}
