/*
 * Contract that picks one CyleVelUploadItem from an array of them.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer
{
    public interface IUploadStrategy
    {
        CyleVelUploadItem GetNextUpload(CyleVelUploadItem[] items);
    }
}
