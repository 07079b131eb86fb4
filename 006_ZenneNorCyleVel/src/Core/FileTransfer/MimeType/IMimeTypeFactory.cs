/*
 * Contract that maps a full file name to a MIME type string.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer.MimeType
{
    public interface IMimeTypeFactory
    {
        string GetMimeTypeForFile(string fullFileName);
    }
}
