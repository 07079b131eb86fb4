/*
 * Exposes a settable array of IFileTransferCompletedHandler instances.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public interface IFileTransferCompletedHandlerSet
    {
        IFileTransferCompletedHandler[] FileTransferCompleteHandlers { get; set; }
    }
}
