/*
 * Runs Guard encrypt or decrypt actions and Guard login requests against the server with the
 * standard account's executor. For an action on a local file, it first resolves the file's folder
 * id from local directory metadata and finds the file's server id by name in that folder. It then
 * copies the item with the action and secret, deletes the source item once the copy succeeds, and
 * triggers synchronization of all folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Guard;
using ZenneNor.Public.Ajax.InfoStore;
using ZenneNor.Public.Ajax.Multiple;
using Task = System.Threading.Tasks.Task;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.CyleVel.Core.Util.Folders;

namespace ZenneNor.CyleVel.Core.Util.Guard
{
    public abstract class GuardHelper
    {

        public static void EncryptDecryptAction(GuardAction action, string fullFilePath, string secret = null)
        {
            var account = DirectoryManager.Instance.StandardAccount;
            var connectionManager = IocContainer.Get<IConnectionManager>();
            var executor = connectionManager.GetExecutor(account, true);

            string folderId;
            string fileName = Path.GetFileName(fullFilePath);
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                var folderPath = Path.GetDirectoryName(fullFilePath);
                // Directory metadata is looked up by path, and the key used here always ends in a
                // backslash.
                var directoryPath = folderPath.EndsWith("\\") ? folderPath : folderPath + "\\";
                var directoryMetadata = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(directoryPath);
                folderId = directoryMetadata.DirectoryId;
            }
            var getAllRequest = new InfoItemGetAllRequest("1,702,708", folderId);
            var getAllResponse = getAllRequest.GetResponse(executor);
            var tmpFileId = string.Empty;
            // Column 1 of each row is compared exactly with the file name, and column 0 of the
            // first matching row is taken as the id. With no match, the id stays empty.
            foreach (object[] item in getAllResponse.Data)
            {
                if ((string)item[1] != fileName)
                {
                    continue;
                }

                tmpFileId = (string)item[0];                    
                break;
            }

            var batchRequest = new MultipleRequest(true);
            // The copy targets the same folder under the same name and carries the action name,
            // the optional secret and the current ticks as strings.
            InfoItemCopyRequest copyRequest = new InfoItemCopyRequest(tmpFileId, folderId, new InfoItem { FolderId = folderId }, fileName, action.ToString(), secret, false.ToString(), System.DateTime.Now.Ticks.ToString());
            batchRequest.Add(copyRequest);
            MultipleResponse multipleResponse = batchRequest.GetResponse(executor);

            if (multipleResponse != null)
            {
                // The first response entry holding an "error" key ends the method with an
                // Exception carrying that value's text, before any delete is attempted.
                if (multipleResponse.ResponseData.Any(x => x.ContainsKey("error")))
                {
                    foreach (Dictionary<string, object> responseEntry in multipleResponse.ResponseData)
                    {
                        if (!responseEntry.ContainsKey("error")) continue;

                        responseEntry.TryGetValue("error", out object result);
                        throw new Exception(result?.ToString());
                    }
                }

                if (multipleResponse.Status == System.Net.HttpStatusCode.OK)
                {
                    // The source item is deleted only when the copy batch's status is OK.
                    var deleteRequest = new MultipleRequest(true);
                    InfoItemDeleteRequest infoItemDeleteRequest = new InfoItemDeleteRequest
                    (
                        new InfoItem { Id = tmpFileId, FolderId = folderId}, 
                        System.DateTime.Now.Ticks.ToString(), 
                        true
                    );
                    deleteRequest.Add(infoItemDeleteRequest);
                    MultipleResponse multipleDeleteResponse = deleteRequest.GetResponse(executor);

                    if (multipleDeleteResponse != null && multipleDeleteResponse.Status == System.Net.HttpStatusCode.OK)
                    {
                        // When Continue() returns false, Start() is called before the asynchronous
                        // synchronization of all folders is requested.
                        if (!StartStopFacade.Continue())
                        {
                            StartStopFacade.Start();
                        }
                        IocContainer.Get<ISynchronizationManager>().SynchronizeAllAsync();
                    }
                }
            }
        }

        public static GuardLoginResponse GetGuardAuth(string password = null)
        {
            var account = DirectoryManager.Instance.StandardAccount;
            var executor = IocContainer.Get<IConnectionManager>().GetExecutor(account, true);
            var localizationManager = IocContainer.Get<ITranslationManager>();
            // The password may be null. The current language's culture name is sent with the login
            // request, and the server response is returned as received.
            var request = new GuardLoginRequest(password, localizationManager.CurrentLanguage.TextInfo.CultureName);
            return request.GetResponse(executor);
        }
    }
}
