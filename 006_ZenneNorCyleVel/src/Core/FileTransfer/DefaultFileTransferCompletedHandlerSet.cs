using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileTransfer.Metadata;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// The handlers of a completed download: first the metadata file handler (virtual ".drive-meta"
    /// files), then the download manager, which moves a regular file into place.
    /// </summary>
    public class DefaultFileTransferCompletedHandlerSet : IFileTransferCompletedHandlerSet
    {
        public DefaultFileTransferCompletedHandlerSet(IDownloadManager downloadManager)
        {
            var handlers = new List<IFileTransferCompletedHandler> { new MetaDataFileHandler() };
            if (downloadManager is IFileTransferCompletedHandler downloadManagerHandler)
            {
                handlers.Add(downloadManagerHandler);
            }

            FileTransferCompleteHandlers = handlers.ToArray();
        }

        /// <summary>
        /// The handlers, asked in this order.
        /// </summary>
        public IFileTransferCompletedHandler[] FileTransferCompleteHandlers { get; set; }
    }
}
