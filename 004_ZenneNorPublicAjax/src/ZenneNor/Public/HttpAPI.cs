/*
 * Wraps each server call in one static method. The method builds a request object, calls
 * GetResponse and reduces the response to a plain value, giving null, zero or an empty result when
 * a checked response is missing or has errors. Sign-in state lives in Settings.SessionId, which
 * Login sets on success and Logout always clears. Configuration values are read by path through
 * ConfigGetRequest. Folder and user lists come back as rows of values that
 * OXCommonObject<T>.FromCSV maps through the same column list that was requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using ZenneNor.Public.Ajax.MailFilter;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Mail;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.User;
using ZenneNor.Public.Ajax.Tasks;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.Groups;
using ZenneNor.Public.Ajax.Import;
using ZenneNor.Public.Ajax;

namespace ZenneNor.Public
{
	/// <summary>
	/// High level API to call OX HTTP API methods.
	/// </summary>
	public static class HttpAPI
	{
		#region Tasks

		/// <summary>
		/// Create new task on the server.
		/// </summary>
		/// <param name="task">Task to create. Please see documentation of this class.</param>
		public static string CreateTask(Task task)
		{
			var request = new TaskNewRequest(task);
			var response = request.GetResponse();
			// An Id is returned only when the response exists, has no errors and carries a
			// non-empty Id; a server error and a missing Id both give null.
			if (null != response && !response.HasErrors)
			{
				if ((response.Data != null) && (!string.IsNullOrEmpty(response.Data.Id)))
					return response.Data.Id;
			}
			return null;
		}
		#endregion

		#region Contacts

		public static Contact GetContact(string id, string folderId)
		{
			var request = new ContactGetRequest(id, folderId);
			var response = request.GetResponse();
			// The Contact is taken from the response without checking HasErrors, unlike
			// CreateContact.
			return response.Contact;
		}

		public static User GetUser(string id)
		{
			var request = new UserGETRequest(int.Parse(id));
			var response = request.GetResponse();
			// Users are fetched with a user request and come back as a User, which carries the
			// same contact fields as address book entries.
			return response.Data;
		}

		public static void UpdateContact(Contact contact, string imageFileName)
		{
			// A null or empty image file name picks the constructor without an image, so passing
			// an empty string behaves like the one-argument overload.
			var request = string.IsNullOrEmpty(imageFileName) ? new ContactUpdateRequest(contact) : new ContactUpdateRequest(contact, imageFileName);

			// The response is not inspected and nothing is returned, so the caller gets no result
			// from the server.
			request.GetResponse();
		}

		public static void UpdateContact(Contact contact)
		{
			UpdateContact(contact, null);
		}

		/// <summary>
		/// Create new contact in the Address Book.
		/// </summary>
		/// <param name="contact">Contact to create. Please see documentation of this class.</param>
		public static string CreateContact(Contact contact)
		{
			return CreateContact(contact, null);
		}

		/// <summary>
		/// Create new contact in the Address Book.
		/// </summary>
		/// <param name="contact">Contact to create. Please see documentation of this class.</param>
		/// <param name="imageFileName">Filename of contact picture, can be null.</param>
		public static string CreateContact(Contact contact, string imageFileName)
		{
			// Same choice as in UpdateContact: an empty image file name means no picture is sent.
			var request = string.IsNullOrEmpty(imageFileName) ? new ContactNewRequest(contact) : new ContactNewRequest(contact, imageFileName);

			var response = request.GetResponse();
			if (null != response && !response.HasErrors)
			{
				if ((response.Data != null) && (!string.IsNullOrEmpty(response.Data.Id)))
					return response.Data.Id;
			}
			return null;
		}
		#endregion

		#region Login

		/// <summary>
		/// Logs in at the ZenneNor server and sets the SessionId property.
		/// </summary>
		public static void Login()
		{
			var request = new LoginRequest();
			var response = request.GetResponse();

			if (null != response)
			{
				if (!response.HasErrors)
				{
					// The session is stored only on a successful response; a failed login leaves
					// any earlier SessionId in place.
					Settings.SessionId = response.Session;
				}
			}
		}
		/// <summary>
		/// Logs out of the current session on to the ZenneNor server.
		/// </summary>
		public static void Logout()
		{
			var request = new LogoutRequest();
			request.GetResponse();

			// SessionId is cleared whatever the logout response says, so afterwards the client
			// always counts as signed out.
			Settings.SessionId = null;
		}
		#endregion

		#region Config

		/// <summary>
		/// Gets the path name of the default inbox folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderInbox()
		{
			// Each default-folder getter only supplies a configuration path to GetDefaultFolder:
			// the mail folders are read below modules/mail/defaultFolder, the others below folder.
			return GetDefaultFolder("modules/mail/defaultFolder/inbox");
		}
		/// <summary>
		/// Gets the path name of the default drafts folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderDrafts()
		{
			return GetDefaultFolder("modules/mail/defaultFolder/drafts");
		}

		/// <summary>
		/// Gets the path name of the default sent folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderSent()
		{
			return GetDefaultFolder("modules/mail/defaultFolder/sent");
		}

		/// <summary>
		/// Gets the path name of the default spam folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderSpam()
		{
			return GetDefaultFolder("modules/mail/defaultFolder/spam");
		}

		/// <summary>
		/// Gets the path name of the default trash folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderTrash()
		{
			return GetDefaultFolder("modules/mail/defaultFolder/trash");
		}

		/// <summary>
		/// Gets the path name of the default tasks folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderTasks()
		{
			return GetDefaultFolder("folder/tasks");
		}

		/// <summary>
		/// Gets the path name of the default calendar folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderCalendar()
		{
			return GetDefaultFolder("folder/calendar");
		}

		/// <summary>
		/// Gets the path name of the default contacts folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderContacts()
		{
			return GetDefaultFolder("folder/contacts");
		}

		/// <summary>
		/// Gets the path name of the default infostore folder.
		/// </summary>
		/// <returns></returns>
		public static string GetDefaultFolderInfostore()
		{
			return GetDefaultFolder("folder/infostore");
		}

		/// <summary>
		/// Gets the path to the default folder based on the JSLob configuration path.
		/// </summary>
		/// <param name="configPath">JSLob configuration path.</param>
		/// <returns></returns>
		public static string GetDefaultFolder(string configPath)
		{
			var request = new ConfigGetRequest(configPath);
			var response = request.GetResponse();

			// The value is turned into text with ToString whatever its type, so a number such as
			// 25 comes back as "25"; an error or a missing value gives null.
			if (!response.HasErrors && null != response.Data)
				return response.Data.ToString();

			return null;
		}

		/// <summary>
		/// Returns an array of items of the modules installed on the server.
		/// </summary>
		/// <returns></returns>
		public static string[] GetAvailableModules()
		{
			var request = new ConfigGetRequest("availableModules");
			var response = request.GetResponse();

			// No conversion is done here: the value must already be a string array, or the cast
			// throws InvalidCastException.
			if (!response.HasErrors && null != response.Data)
				return (string[])response.Data;

			return null;
		}

		/// <summary>
		/// Gets the current version of the ZenneNor server.
		/// </summary>
		/// <returns></returns>
		public static string GetServerVersion()
		{
			var request = new ConfigGetRequest("serverVersion");
			var response = request.GetResponse();

			// The value must already be a string, unlike GetUserID, which converts any type with
			// ToString.
			if (!response.HasErrors && response.Data != null)
				return (string)response.Data;

			return null;
		}

		/// <summary>
		/// Gets list of email addresses for currently logged on user.
		/// </summary>
		/// <returns>Returns array of email addresses.</returns>
		public static string[] GetEMailAddresses()
		{
			var request = new ConfigGetRequest("modules/mail/addresses");
			var response = request.GetResponse();

			if (!response.HasErrors && response.Data != null)
				return (string[])response.Data;

			return null;
		}

		/// <summary>
		/// Gets user ID for current user as string.
		/// </summary>
		/// <returns>Returns user ID.</returns>
		public static string GetUserID()
		{
			var request = new ConfigGetRequest("identifier");
			var response = request.GetResponse();

			// ToString is used so that the identifier can be returned as text whatever type it
			// arrives as.
			if (!response.HasErrors && response.Data != null)
				return response.Data.ToString();

			return null;
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Certificate callback for handling certs with invalid information.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="certificate"></param>
		/// <param name="chain"></param>
		/// <param name="sslPolicyErrors"></param>
		/// <returns></returns>
		static bool OnCheckSSLCert(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// When BypassInvalidCertificates is set, any certificate is accepted whatever its
			// errors and a warning is logged. Otherwise a certificate is accepted only when it has
			// no policy errors at all.
			if (Settings.BypassInvalidCertificates)
			{
				Logger.Warning("(GetProtocolVersion) Bypassing invalid server certificate: '{0}'.", sslPolicyErrors);
				return true;
			}

			return (sslPolicyErrors == SslPolicyErrors.None);
		}
		#endregion

		#region MailFilter

		/// <summary>
		/// Returns the mail filter configuration.
		/// </summary>
		public static MailFilterConfig GetMailFilterConfig()
		{
			var request = new MailFilterConfigGetRequest();
			var response = request.GetResponse();

			// The Config is returned as the response holds it, without an error check.
			return response.Config;
		}

		/// <summary>
		/// Gets a list of rules by optionally using a flag.
		/// </summary>
		/// <param name="flag">Extracts those rules that contain the specified flag. Specify null for all rules.</param>
		public static MailFilterRule[] GetMailFilterRules(string flag)
		{
			var request = new MailFilterListRequest(flag);
			var response = request.GetResponse();

			return response.Rules;
		}

		/// <summary>
		/// Gets a list of rules by optionally using a flag.
		/// </summary>
		public static MailFilterRule[] GetMailFilterRules()
		{
			// Null asks for every rule rather than only the rules with a flag.
			return GetMailFilterRules(null);
		}

		/// <summary>
		/// Creates a new mail filter rule.
		/// </summary>
		/// <param name="rule">Rule to create.</param>
		/// <return>Returns ID of created rule.</return>
		public static int CreateMailFilterRule(MailFilterRule rule)
		{
			var request = new MailFilterNewRequest(rule);
			var response = request.GetResponse();

			// The Id is read without an error check, so a failed request gives whatever default
			// the response holds.
			return response.Id;
		}

		/// <summary>
		/// Deletes the selected mail filter rule.
		/// </summary>
		/// <param name="id">Id to delete.</param>
		public static void DeleteMailFilterRule(int id)
		{
			var request = new MailFilterDeleteRequest(id);
			request.GetResponse();
		}

		/// <summary>
		/// Reorders the mail filter rules based on the specified order of Id's.
		/// </summary>
		/// <param name="ids">Array of Id's in the new order.</param>
		public static void ReorderMailFilterRules(int[] ids)
		{
			var request = new MailFilterReorderRequest(ids);
			request.GetResponse();
		}

		/// <summary>
		/// Updates the selected rule.
		/// </summary>
		/// <param name="rule">Rule to update.</param>
		public static void UpdateMailFilterRule(MailFilterRule rule)
		{
			var request = new MailFilterUpdateRequest(rule);
			request.GetResponse();
		}

		/// <summary>
		/// Deletes all mail filter rules.
		/// </summary>
		public static void DeleteMailFilterScript()
		{
			var request = new MailFilterScriptDeleteRequest();
			request.GetResponse();
		}
		#endregion

		#region Passwords

		/// <summary>
		/// Changes the current users password.
		/// </summary>
		/// <param name="oldPassword">The old password.</param>
		/// <param name="newPassword">The new password.</param>
		public static void ChangePassword(string oldPassword, string newPassword)
		{
			var request = new PasswordChangeUpdateRequest(oldPassword, newPassword);
			var response = request.GetResponse();

			if (!response.HasErrors)
			{
			}
		}
		#endregion

		#region Folders

		/// <summary>
		/// Gets the full folder path by folder ID.
		/// </summary>
		/// <param name="folderID">Folder id. Please see static Folder.* class</param>
		/// <returns>Returns folder path as string.</returns>
		public static string GetFolderPath(string folderID)
		{
			// Only the title column is requested, so each row's first value is the folder title.
			var columns = "300"; //Only column required is 300 (Title)
			string path = string.Empty;

			var request = new FolderPathRequest(folderID, columns);
			var response = request.GetResponse();

			if (!response.HasErrors && null != response.Data && 0 != response.Data.Length)
			{
				foreach (var item in response.Data)
				{
					var title = item[0].ToString();
					// Each title is put in front of the path built so far. Rows that run from the
					// folder up to the root therefore give a root-first path: rows Inbox then Mail
					// give "Inbox/", then "Mail/Inbox/".
					path = string.Format("{0}/{1}", title, path);
				}
				// Trimming removes the trailing slash left by the first row; when the response has
				// errors or no rows, the empty string is returned.
				path = path.Trim(new char[] { '/' });
			}
			return path;
		}
		/// <summary>
		/// Gets the immediate subfolders of the parent ID and only returns a limited number of columns back from the server. It uses the following columns:
		/// 1,20,300,301,304,305,314,315
		/// </summary>
		/// <param name="parent">The parent folder is the folder whose subfolders to list.
		/// 1 is default Mail for example</param>
		/// <returns>Array of Folders. These may or may not have HasSubfolders as true.</returns>
		public static Folder[] GetSubfolders(string parent)
		{
			var result = new List<Folder>();
			// FromCSV receives this same list, so each row's values are matched to properties by
			// their position in it.
			var columns = "1,20,300,301,304,305,314,315";

			var request = new SubfolderGetRequest(parent, columns);
			var response = request.GetResponse();

			if (!response.HasErrors && null != response.Data && 0 != response.Data.Length)
			{
				foreach (var item in response.Data)
				{
					Folder folder = OXCommonObject<Folder>.FromCSV(columns, item);
					result.Add(folder);
				}
			}
			// An empty array, never null, is returned when the server reports errors or sends no
			// rows.
			return result.ToArray();
		}

		/// <summary>
		/// Returns all available mail folders, including the mail root folders themselves.
		/// </summary>
		/// <returns>Folder array</returns>
		public static Folder[] GetMailFolders()
		{
			return GetSubfolders("1", "mail");
		}

		/// <summary>
		/// Gets the immediate subfolders of the parent ID and only returns a limited number of columns back from the server.
		/// It uses the following columns: 1,20,300,301,304,305,314,315. Module filters are applied in order to skip any
		/// subfolders in this folder that are not the module type. All root folders matching the module will always be
		/// added however. This is a recursive call starting at the default folder for the selected module.
		/// </summary>
		/// <param name="parent">The parent folder is the folder whose subfolders to list.
		/// 1 is default Mail for example</param>
		/// <param name="module"></param>
		/// <returns>Array of Folders. These may or may not have HasSubfolders as true.</returns>
		public static Folder[] GetSubfolders(string parent, string module)
		{
			var result = new List<Folder>();
			var columns = "1,20,300,301,304,305,314,315";

			var request = new SubfolderGetRequest(parent, columns);
			var response = request.GetResponse();

			if (!response.HasErrors && null != response.Data && 0 != response.Data.Length)
			{
				foreach (var item in response.Data)
				{
					Folder folder = OXCommonObject<Folder>.FromCSV(columns, item);
					// Only folders of the requested module are kept. Each kept folder gets its own
					// subtree on Subfolders instead of being flattened into the result.
					if (folder.Module == module)
					{
						result.Add(folder);

						// If this folder has subfolders we might need to add them
						if (folder.HasSubfolders)
						{
							// One more request is made for each kept folder that reports
							// subfolders, so a deep tree costs one round trip per branch.
							folder.Subfolders = GetSubfolders(folder.Id, module);
						}
					}
					else if (folder.Module == "system")
					{
						// If the folder is a system folder, we need to look at it's subfolders also because the root folders
						// are all system folders. Then recursively look for subfolders.
						var subfolders = GetSubfolders(folder.Id, module);
						// System folders are left out of the result, but their matching
						// descendants are lifted to this level, so the module's root folders come
						// out on top. A system folder is searched even when it reports no
						// subfolders, and folders of any other module are dropped together with
						// their subtrees.
						result.AddRange(subfolders);
					}
				}
			}

			return result.ToArray();
		}
		#endregion

		#region Folder's Items
		/// <summary>
		/// Clears the contents of a folder. This will delete items in all non-personal folders and will move
		/// an entities to the trash folder from the personal folders.
		/// </summary>
		/// <param name="folderID">Folder to clear.</param>
		/// <return>Returns true if successful.</return>
		public static bool ClearFolder(string folderID)
		{
			//In order to clear the folder we need to first do a folder request in order to get the last timestamp.
			//This adds a little bit of overhead but it is convenient from the users perspective.
			string timestamp = null;

			//Get the folder in order to read its timestamp.
			var getFolderRequest = new FolderGetRequest(folderID, "0", "1,4,5");
			// Only the timestamp is needed from this request; the folder itself is checked just to
			// confirm that the request succeeded.
			var getFolderResponse = getFolderRequest.GetResponse();
			if (null != getFolderResponse && !getFolderResponse.HasErrors && null != getFolderResponse.Folder)
			{
				// The response's own timestamp comes first. The folder's LastModified, converted
				// with Tools.DateTimeToJsonDate, is used only when the response has no timestamp.
				if (!string.IsNullOrEmpty(getFolderResponse.Timestamp))
				{
					timestamp = getFolderResponse.Timestamp;
				}
				else if (null != getFolderResponse.Folder && DateTime.MinValue != getFolderResponse.Folder.LastModified)
				{
					timestamp = Tools.DateTimeToJsonDate(getFolderResponse.Folder.LastModified).ToString();
				}
			}

			//If we didnt receive a timestamp then we need to set it to something
			if (string.IsNullOrEmpty(timestamp))
			{
				// "0" is sent when neither source gave a timestamp, including when the folder
				// request failed.
				timestamp = "0";
			}

			var request = new FolderClearRequest(new string[] { folderID }, timestamp);
			var response = request.GetResponse();

			// Success needs a response without errors whose Data is null or empty; any entries in
			// Data make the result false.
			return null != response && !response.HasErrors && (null == response.Data || 0 == response.Data.Length);
		}
		#endregion

		#region User
		/// <summary>
		/// Implementation of action=all for Users
		/// </summary>
		/// <returns>Returns list of all users</returns>
		public static List<User> GetUsers()
		{
			var columns = "1,500,555"; //id, display_name, email1

			// Callers that need more fields use the overload below with a longer column list.
			return GetUsers(columns);
		}


		/// <summary>
		/// Implementation of action=all for Users with support for requesting additional columns.
		/// </summary>
		/// <param name="columnIds">Columns to request from server.</param>
		/// <returns>Returns list of all users</returns>
		public static List<User> GetUsers(string columnIds)
		{
			var result = new List<User>();

			//GetAll
			var request = new UserGetAllRequest(columnIds);
			var response = request.GetResponse();

			if (!response.HasErrors && null != response.UserData && 0 != response.UserData.Length)
			{
				foreach (var item in response.UserData)
				{
					// Each row is mapped through the caller's column list, so columnIds must name
					// the columns in the order the values appear in the rows.
					result.Add(OXCommonObject<User>.FromCSV(columnIds, item));
				}
			}
			return result;
		}
		#endregion

		#region Group
		/// <summary>
		/// Gets all available groups.
		/// </summary>
		/// <returns></returns>
		public static Group[] GetGroups()
		{
			// The wildcard pattern asks for every group; Groups is returned without an error
			// check.
			var request = new GroupSearchRequest("*");
			var response = request.GetResponse();

			return response.Groups;
		}
		#endregion

		#region Import
		/// <summary>
		/// Imports one or more mail files. Make sure to set the ContentType and Status properties
		/// appropriately for your .eml file. Check the API documentation for more information.
		/// </summary>
		/// <param name="fileNames">The absolute UNC filename on the server. Eg. "\\shared\temp\test.eml".</param>
		/// <param name="folderObjectID">The folder to place the imported file.</param>
		/// <returns></returns>
		public static MailImportResponse.Item[] ImportMails(List<string> fileNames, string folderObjectID)
		{
			// Imported mails are not marked unseen by default.
			return ImportMails(fileNames, folderObjectID, false);
		}

		/// <summary>
		/// Imports one or more mail files. Make sure to set the ContentType and Status properties
		/// appropriately for your .eml file. Check the API documentation for more information.
		/// </summary>
		/// <param name="fileNames">The absolute UNC filename on the server. Eg. "\\shared\temp\test.eml".</param>
		/// <param name="folderObjectID">The folder to place the imported file.</param>
		/// <param name="unseen">Whether or not it is unseen</param>
		/// <returns></returns>
		public static MailImportResponse.Item[] ImportMails(List<string> fileNames, string folderObjectID, bool unseen)
		{
			var request = new MailImportRequest(fileNames, folderObjectID, unseen);
			var response = request.GetResponse();

			// Unlike ImportICal, this also needs response.Data to be non-null before any items are
			// read.
			if (null != response && !response.HasErrors && response.Data != null)
			{

				var importedItems = response.ImportedItems;
				// The response may carry an array of items or a single item. A single item is
				// wrapped in a one-element array, and null is returned when neither is present.
				if (importedItems == null)
				{
					var importedItem = response.ImportedItem;
					if (importedItem != null)
					{
						importedItems = new MailImportResponse.Item[1];
						importedItems[0] = importedItem;
					}
				}
				return importedItems;
			}

			return null;
		}
		#endregion

		#region Import

		/// <summary>
		/// Imports one or more iCal filenames.
		/// </summary>
		/// <param name="fileNames">The absolute UNC filename of the files to import.</param>
		/// <param name="folderObjectID">The folder to place the imported file.</param>
		/// <returns></returns>
		public static ICalImportResponse.Item[] ImportICal(List<string> fileNames, string folderObjectID)
		{
			// Both options default to false, so UIDs and participants stay as they are in the
			// files.
			return ImportICal(fileNames, folderObjectID, false, false);
		}

		/// <summary>
		/// Imports one or more iCal filenames.
		/// </summary>
		/// <param name="fileNames">The absolute UNC filename of the files to import.</param>
		/// <param name="folderObjectID">The folder to place the imported file.</param>
		/// <param name="removeUIDs">Whether or not to remove the UID when importing a file.TRUE = safer</param>
		/// <param name="removeParticipants">Whether or not to remove the participants when importing a file. TRUE = safer</param>
		/// <returns></returns>
		public static ICalImportResponse.Item[] ImportICal(List<string> fileNames, string folderObjectID, bool removeUIDs, bool removeParticipants)
		{
			var request = new ICalImportRequest(fileNames, folderObjectID, removeUIDs, removeParticipants);
			var response = request.GetResponse();

			if (null != response && !response.HasErrors)
			{
				// The items are returned as the response holds them, with no single-item wrapping
				// as in ImportMails.
				return response.ImportedItems;
			}

			return null;
		}
		#endregion

		#region VCard import

		public static int ImportVCard(List<string> fileNames, string folderObjectID)
		{
			var request = new VCardImportRequest(fileNames, folderObjectID);
			var response = request.GetResponse();

			if (null != response && !response.HasErrors)
			{
				// Only the number of entries is returned. A failed response, or Data that is not
				// an object array, also gives 0, the same result as importing no items.
				object[] importedItems = response.Data as object[];
				if (importedItems != null)
				{
					return importedItems.Length;
				}
			}

			return 0;
		}

		#endregion
	}
}
