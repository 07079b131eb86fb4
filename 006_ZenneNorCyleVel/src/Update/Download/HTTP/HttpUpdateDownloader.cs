/*
 * Downloads a file over HTTP with credentials to a local path, passing WebClient's progress
 * percentage on through its own DownloadProgressChanged event.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace ZenneNor.CyleVel.Update.Download.HTTP
{
    public class HttpUpdateDownloader : IUpdateDownloader
    {
        protected virtual void OnDownloadProgressChanged(int percentage)
        {
            var args = new UpdateDownloadEventsArgs {Percentage = percentage};
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            var handler = DownloadProgressChanged;
            if (handler != null) handler(this, args);
        }

        public async Task DownloadUpdateAsync(Uri downloadUri, string targetDestination, string userName,
            string password)
        {
            using (var wc = new WebClient {Credentials = new NetworkCredential(userName, password)})
            {
                wc.DownloadProgressChanged += (o, args) => OnDownloadProgressChanged(args.ProgressPercentage);
                // The WebClient is disposed only after the awaited download completes.
                await wc.DownloadFileTaskAsync(downloadUri, targetDestination);
            }
        }

        public event UpdateDownloaderEventhandler DownloadProgressChanged;
    }
}
