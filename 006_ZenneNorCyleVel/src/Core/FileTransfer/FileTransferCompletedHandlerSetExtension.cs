namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// Runs the handlers of a completed-transfer handler set.
    /// </summary>
    public static class FileTransferCompletedHandlerSetExtension
    {
        /// <summary>
        /// Hands the completed download to the handlers in their order until one handles it.
        /// </summary>
        /// <param name="handlerSet">The handler set.</param>
        /// <param name="download">The completed download.</param>
        /// <param name="fullDestination">The full local path the file belongs at.</param>
        /// <returns>True if a handler handled the download.</returns>
        public static bool HandleDownloadCompleted(this IFileTransferCompletedHandlerSet handlerSet, CyleVelDownloadItem download, string fullDestination)
        {
            if (handlerSet?.FileTransferCompleteHandlers == null)
            {
                return false;
            }

            foreach (var handler in handlerSet.FileTransferCompleteHandlers)
            {
                if (handler != null && handler.FileTransferCompleted(download, fullDestination))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
