/*
 * Downloads the file at downloadUri to targetDestination with the given credentials as a task,
 * reporting progress through DownloadProgressChanged.
 */
using System;
using System.Threading.Tasks;

namespace ZenneNor.CyleVel.Update.Download
{
    public interface IUpdateDownloader
    {
        event UpdateDownloaderEventhandler DownloadProgressChanged;

        Task DownloadUpdateAsync(Uri downloadUri, string targetDestination, string userName, string password);
    }
}
