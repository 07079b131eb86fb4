/*
 * Event-handler delegate that pairs a sender with UploadManagerEventArgs.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public delegate void UploadManagerEventHandler(object sender, UploadManagerEventArgs e);
}
