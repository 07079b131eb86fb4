/*
 * Contract that picks one CyleVelDownloadItem from an array of them.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public interface IDownloadStrategy
    {
        CyleVelDownloadItem GetNextDownload(CyleVelDownloadItem[] items);
    }
}
