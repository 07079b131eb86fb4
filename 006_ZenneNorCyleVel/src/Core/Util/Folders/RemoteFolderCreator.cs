/*
 * Creates a folder on the server under a given parent and returns the new folder's id. It first
 * fetches the parent so it can copy the parent's module and type into the new folder. It then
 * sends the create request through the same executor.
 */
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Folders;

namespace ZenneNor.CyleVel.Core.Util.Folders
{
    public static class RemoteFolderCreator
    {
        public static string CreateRemoteFolder(FolderMapping folderMapping, string folderName, Permission[] permissions = null, string parendFolderId = null)
        {
            var configuration = IocContainer.Get<IConfiguration>();
            var connectionManager = IocContainer.Get<IConnectionManager>();
            // A null parent id becomes the empty string, which is used both to fetch the parent
            // and as the target of the create request.
            string folderId = parendFolderId ?? string.Empty;

            var getFolderRequest = new FolderGetRequest(folderId, "0", Folder.AllColumnIDs);
            var executor = connectionManager.GetExecutor(folderMapping.Account, true);
            var parentFolderResponse = getFolderRequest.GetResponse(executor);
            var parentFolder = parentFolderResponse.Folder;

            var folder = new Folder
            {
                Title = folderName,
                Module = parentFolder.Module,
                Type = parentFolder.Type
            };
            
            // Permissions are assigned only when given; otherwise they are left unset on the new
            // folder object.
            if(permissions != null)
            {
                folder.Permissions = permissions;
            }

            var request = new CreateFolderRequest(folderId, folder);
            var response = request.GetResponse(executor);

            return response.ObjectID;
        }
    }
}
