/*
 * Contract that builds IRequest sequences from a DriveAction for one root FolderMapping;
 * newFolderName is optional.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IRequestFactory
    {
        IEnumerable<IRequest> CreateRequests<T>(FolderMapping rootFolder, DriveAction<T> action,
            string newFolderName = "");
    }
}
