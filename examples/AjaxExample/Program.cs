/*
 * Example of the 004 library as a caller uses it: the connection settings point at the server
 * given on the command line; it logs in, reads the server version, creates a contact and reads it
 * back, lists the subfolders of the private root, runs one Drive round (syncfolders, syncfiles,
 * the uploads and downloads they ask for) and logs out, printing what came back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using Action = ZenneNor.Public.Ajax.Drive.Action;

namespace ZenneNor.Public.Ajax.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: AjaxExample <server URL> <user> <password>");
                return 2;
            }
            Settings.Init(args[0], args[1], args[2], "ZenneNor.AjaxExample", "1.0");
            try
            {
                Run(args[1]);
                return 0;
            }
            catch (OXException e)
            {
                Console.Error.WriteLine("The server answered with an error: {0}", e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Signs in, makes the calls and signs out, printing each answer.
        /// </summary>
        private static void Run(string user)
        {
            HttpAPI.Login();
            Console.WriteLine("Logged in, session {0}", Settings.SessionId);
            Console.WriteLine("Server version: {0}", HttpAPI.GetServerVersion());

            string contactsFolder = HttpAPI.GetDefaultFolderContacts();
            var contact = new Contact { FolderId = contactsFolder, FirstName = "Erika", LastName = "Muster", DisplayName = "Muster, Erika", Email1 = "erika@example.org" };
            string contactId = HttpAPI.CreateContact(contact);
            Contact readBack = HttpAPI.GetContact(contactId, contactsFolder);
            Console.WriteLine("Contact {0} in folder {1}: {2} <{3}>", contactId, contactsFolder, readBack.DisplayName, readBack.Email1);

            foreach (Folder folder in HttpAPI.GetSubfolders("1"))
                Console.WriteLine("Subfolder of 1: {0} \"{1}\" ({2}{3})", folder.Id, folder.Title, folder.Module, folder.HasSubfolders ? ", has subfolders" : "");

            SyncDrive(HttpAPI.GetDefaultFolder("folder/infostore"), user);

            HttpAPI.Logout();
            Console.WriteLine("Logged out, session {0}", Settings.SessionId ?? "(none)");
        }

        /// <summary>
        /// One Drive round for a client that has nothing yet but one new note in the root folder:
        /// the server says which folders to sync, then per folder which files to up- or download.
        /// </summary>
        private static void SyncDrive(string root, string user)
        {
            byte[] note = Encoding.UTF8.GetBytes("Note written by the example for " + user + " at " + DateTime.UtcNow.ToString("o") + "\n");
            var noteVersion = new FileVersion("note-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + ".txt", Md5(note));

            var folders = new DriveSyncFoldersRequest(root, new List<DirectoryVersion>(), new List<DirectoryVersion>(), 7).GetResponse();
            foreach (DriveAction<DirectoryVersion> folderAction in folders.Result.Actions)
            {
                Console.WriteLine("Drive folder {0}: {1} (checksum {2})", folderAction.Version.Path, folderAction.Action, folderAction.Version.Checksum);
                if (folderAction.Action != Action.Sync)
                    continue;
                string path = folderAction.Version.Path;
                var clientFiles = path == "/" ? new List<FileVersion> { noteVersion } : new List<FileVersion>();
                var files = new DriveSyncFilesRequest(root, path, new List<FileVersion>(), clientFiles, null, null, 7).GetResponse();
                foreach (DriveAction<FileVersion> fileAction in files.Result.Actions)
                {
                    FileVersion version = fileAction.NewVersion ?? fileAction.Version;
                    Console.WriteLine("  {0} {1} ({2})", fileAction.Action, version.Name, version.Checksum);
                    if (fileAction.Action == Action.Upload && version.Name == noteVersion.Name)
                    {
                        var upload = new DriveUploadRequest(new MemoryStream(note), root, path, null, version, 0, note.Length) { ApiVersion = 7 }.GetResponse();
                        Console.WriteLine("    uploaded {0} bytes: server answered {1}", note.Length, string.Join(", ", upload.Result.Actions.Select(a => a.Action + " " + a.NewVersion.Checksum)));
                    }
                    else if (fileAction.Action == Action.Download)
                    {
                        var content = new MemoryStream();
                        new DriveDownloadRequest(content, root, path, version, 0, fileAction.TotalLength ?? -1, 7).GetResponse();
                        Console.WriteLine("    downloaded {0} bytes, MD5 {1}", content.Length, Md5(content.ToArray()) == version.Checksum ? "matches" : "differs");
                    }
                }
            }
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }
}
