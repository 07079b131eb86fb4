/*
 * Contract called with a download and a destination path; it returns bool.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public interface IFileTransferCompletedHandler
    {
        bool FileTransferCompleted(CyleVelDownloadItem download, string fullDestination);
    }
}
