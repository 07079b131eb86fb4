/*
 * Stand-in for the groupware server: one user's data. The in-memory store (folders, contacts,
 * tasks, appointments, mails, mail filter rules, the configuration tree, Drive permissions and
 * links) and the user's Drive root, a real directory on disk. Objects are kept as the JSON the
 * client sends and reads; list requests get rows through the column tables below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZenneNor.GroupwareServer
{
    public class Account
    {
        internal const long OwnerBits = 403710016;
        internal const string DriveRootId = "40";

        private int nextId = 1000;

        public Account(Server server, int userId, string login, string password, string displayName, string email, string driveRoot)
        {
            Server = server;
            UserId = userId;
            Login = login;
            Password = password;
            DriveRoot = Path.GetFullPath(driveRoot);
            Directory.CreateDirectory(DriveRoot);
            string[] names = displayName.Split(new[] { ' ' }, 2);
            User = new JObject
            {
                ["id"] = userId.ToString(), ["user_id"] = userId, ["contact_id"] = userId, ["folder_id"] = "6",
                ["display_name"] = displayName, ["first_name"] = names[0], ["last_name"] = names.Length > 1 ? names[1] : "",
                ["email1"] = email, ["aliases"] = new JArray(email), ["timezone"] = "UTC", ["locale"] = "en_US",
                ["login_info"] = login, ["last_modified"] = Server.Now
            };
            AddFolder("1", "0", "Private", "system", 5);
            AddFolder("default0", "1", "E-Mail", "mail", 7);
            foreach (string mailFolder in new[] { "INBOX", "Drafts", "Sent", "Spam", "Trash" })
                AddFolder("default0/" + mailFolder, "default0", mailFolder, "mail", 7);
            AddFolder("30", "1", "Contacts", "contacts", 1);
            AddFolder("31", "1", "Tasks", "tasks", 1);
            AddFolder("32", "1", "Calendar", "calendar", 1);
            AddFolder("9", "0", "Drive", "system", 5);
            AddFolder(DriveRootId, "9", "My files", "infostore", 1);
            AddFolder("41", "9", "Trash", "infostore", 1);
            Config = new JObject
            {
                ["identifier"] = userId,
                ["serverVersion"] = server.Options.ServerVersion,
                ["availableModules"] = new JArray("mail", "contacts", "calendar", "tasks", "infostore", "drive", "oxguard"),
                ["folder"] = new JObject { ["tasks"] = 31, ["calendar"] = 32, ["contacts"] = 30, ["infostore"] = int.Parse(DriveRootId) },
                ["modules"] = new JObject
                {
                    ["mail"] = new JObject
                    {
                        ["addresses"] = new JArray(email),
                        ["defaultFolder"] = new JObject
                        {
                            ["inbox"] = "default0/INBOX", ["drafts"] = "default0/Drafts", ["sent"] = "default0/Sent",
                            ["spam"] = "default0/Spam", ["trash"] = "default0/Trash"
                        }
                    },
                    ["infostore"] = new JObject { ["folder"] = new JObject { ["trash"] = 41 } }
                }
            };
            MailAccount = new JObject
            {
                ["id"] = 0, ["login"] = login, ["name"] = "E-Mail", ["primary_address"] = email, ["personal"] = displayName,
                ["mail_url"] = "imap://127.0.0.1", ["transport_url"] = "smtp://127.0.0.1", ["mail_server"] = "127.0.0.1",
                ["mail_protocol"] = "imap", ["transport_server"] = "127.0.0.1", ["transport_protocol"] = "smtp",
                ["trash"] = "Trash", ["sent"] = "Sent", ["drafts"] = "Drafts", ["spam"] = "Spam",
                ["trash_fullname"] = "default0/Trash", ["sent_fullname"] = "default0/Sent", ["drafts_fullname"] = "default0/Drafts",
                ["spam_fullname"] = "default0/Spam", ["unified_inbox_enabled"] = false
            };
        }

        public Server Server { get; }
        public int UserId { get; }
        public string Login { get; }
        public string Password { get; set; }
        public string DriveRoot { get; }
        public JObject User { get; }
        public JObject Config { get; }
        public JObject MailAccount { get; }
        public Dictionary<string, JObject> Folders { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> Items { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, Tuple<string, byte[]>> Images { get; } = new Dictionary<string, Tuple<string, byte[]>>();
        public List<JObject> FilterRules { get; } = new List<JObject>();
        public Dictionary<string, JArray> DrivePermissions { get; } = new Dictionary<string, JArray>();
        public Dictionary<string, JObject> DriveLinks { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, string> DriveFolderIds { get; } = new Dictionary<string, string> { ["/"] = DriveRootId };
        public string KeyRing { get; set; }
        public string KeyRingPassword { get; set; }
        public string TotpSecret { get; set; }
        public List<string> Capabilities { get; } = new List<string> { "drive", "infostore", "contacts", "tasks", "calendar", "webmail", "guard", "share_links", "invite_guests" };

        public string NewId()
        {
            return (nextId++).ToString();
        }

        public JObject AddFolder(string id, string parent, string title, string module, int type)
        {
            var folder = new JObject
            {
                ["id"] = id, ["folder_id"] = parent, ["title"] = title, ["module"] = module, ["type"] = type,
                ["created_by"] = UserId, ["modified_by"] = UserId, ["creation_date"] = Server.Now, ["last_modified"] = Server.Now,
                ["permissions"] = new JArray(new JObject { ["entity"] = UserId, ["bits"] = OwnerBits, ["group"] = false }),
                ["own_rights"] = OwnerBits, ["subscribed"] = true, ["subscr_subflds"] = true, ["uid"] = Guid.NewGuid().ToString()
            };
            Folders[id] = folder;
            return folder;
        }

        /// <summary>A folder by id: an in-memory one, or a directory below the Drive root.</summary>
        public JObject Folder(string id)
        {
            JObject folder;
            if (id != null && Folders.TryGetValue(id, out folder))
            {
                folder["subfolders"] = id == DriveRootId ? DriveSubdirectories("/").Any() : Folders.Values.Any(f => (string)f["folder_id"] == id);
                return folder;
            }
            string path = DrivePathOf(id);
            if (path == null || !Directory.Exists(DiskPath(path)))
                throw new ServerError("FLD-0008", "Folder %s does not exist.", id ?? "");
            var info = new DirectoryInfo(DiskPath(path));
            return new JObject
            {
                ["id"] = id, ["folder_id"] = DriveFolderId(Parent(path)), ["title"] = info.Name, ["module"] = "infostore", ["type"] = 1,
                ["created_by"] = UserId, ["modified_by"] = UserId, ["creation_date"] = Ms(info.CreationTimeUtc),
                ["last_modified"] = Ms(info.LastWriteTimeUtc), ["subfolders"] = DriveSubdirectories(path).Any(),
                ["permissions"] = DrivePermissions.ContainsKey(path) ? DrivePermissions[path] : new JArray(new JObject { ["entity"] = UserId, ["bits"] = OwnerBits, ["group"] = false }),
                ["own_rights"] = OwnerBits, ["subscribed"] = true, ["subscr_subflds"] = true
            };
        }

        /// <summary>The direct subfolders of a folder, Drive directories included.</summary>
        public List<JObject> Subfolders(string parent)
        {
            if (parent != "0")
                Folder(parent);
            var result = Folders.Values.Where(f => (string)f["folder_id"] == parent).Select(f => Folder((string)f["id"])).ToList();
            string path = DrivePathOf(parent);
            if (path != null)
                result.AddRange(DriveSubdirectories(path).Select(p => Folder(DriveFolderId(p))));
            return result;
        }

        // ---- Drive paths: "/" is the user's Drive root, "/a/b" a directory below it ----

        public string DiskPath(string drivePath)
        {
            string relative = (drivePath ?? "/").Trim('/');
            string full = Path.GetFullPath(Path.Combine(DriveRoot, relative.Replace('/', Path.DirectorySeparatorChar)));
            if (full != DriveRoot && !full.StartsWith(DriveRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new ServerError("DRV-0007", "The path %s is not valid.", drivePath);
            return full;
        }

        public static string Parent(string path)
        {
            int i = path.TrimEnd('/').LastIndexOf('/');
            return i <= 0 ? "/" : path.Substring(0, i);
        }

        public static string Child(string path, string name)
        {
            return path.TrimEnd('/') + "/" + name;
        }

        public IEnumerable<string> DriveSubdirectories(string path)
        {
            string disk = DiskPath(path);
            if (!Directory.Exists(disk))
                return new string[0];
            return Directory.GetDirectories(disk).Select(d => Path.GetFileName(d)).OrderBy(n => n, StringComparer.Ordinal).Select(n => Child(path, n)).ToList();
        }

        public string DriveFolderId(string path)
        {
            string id;
            if (!DriveFolderIds.TryGetValue(path, out id))
            {
                id = NewId();
                DriveFolderIds[path] = id;
            }
            return id;
        }

        public string DrivePathOf(string folderId)
        {
            return DriveFolderIds.Where(p => p.Value == folderId).Select(p => p.Key).FirstOrDefault();
        }

        public static long Ms(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        // ---- column tables: list requests name columns by number ----

        private static readonly Dictionary<string, Dictionary<int, string>> columnTables = new Dictionary<string, Dictionary<int, string>>
        {
            ["folders"] = Table("1=id,2=created_by,3=modified_by,4=creation_date,5=last_modified,20=folder_id,300=title,301=module,302=type,304=subfolders,305=own_rights,306=permissions,314=subscribed,315=subscr_subflds"),
            ["contacts"] = Table("1=id,2=created_by,3=modified_by,4=creation_date,5=last_modified,20=folder_id,500=display_name,501=first_name,502=last_name,503=second_name,504=suffix,505=title,524=user_id,555=email1,556=email2,557=email3,592=distribution_list,594=number_of_distribution_list,596=number_of_images,606=image1_url,610=aliases,611=timezone,612=locale,613=groups,614=contact_id,615=login_info"),
            ["mail"] = Table("102=color_label,600=id,601=folder_id,602=attachment,603=from,604=to,605=cc,606=bcc,607=subject,608=size,609=sent_date,610=received_date,611=flags,612=level,614=priority,651=flag_seen,652=account_name"),
            ["account"] = Table("1001=id,1002=login,1003=password,1004=mail_url,1005=transport_url,1006=name,1007=primary_address,1008=spam_handler,1009=trash,1010=sent,1011=drafts,1012=spam,1015=mail_server,1016=mail_port,1017=mail_protocol,1018=mail_secure,1019=transport_server,1020=transport_port,1021=transport_protocol,1022=transport_secure,1025=unified_inbox_enabled,1026=trash_fullname,1027=sent_fullname,1028=drafts_fullname,1029=spam_fullname,1037=personal"),
            ["infostore"] = Table("1=id,2=created_by,3=modified_by,4=creation_date,5=last_modified,20=folder_id,700=title,702=filename,703=file_mimetype,704=file_size,705=version,706=description,708=file_md5sum,711=number_of_versions")
        };

        private static Dictionary<int, string> Table(string pairs)
        {
            return pairs.Split(',').Select(p => p.Split('=')).ToDictionary(p => int.Parse(p[0]), p => p[1]);
        }

        /// <summary>The JSON name of a column, null for an unknown one.</summary>
        public static string ColumnName(string table, string column)
        {
            string name;
            int id;
            return int.TryParse(column, out id) && columnTables[table].TryGetValue(id, out name) ? name : null;
        }

        /// <summary>One row per object: the values of the named columns in the order named.</summary>
        public static JArray Rows(string table, string columns, IEnumerable<JObject> objects)
        {
            Dictionary<int, string> names = columnTables[table];
            int[] ids = (columns ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => int.Parse(c.Trim())).ToArray();
            var rows = new JArray();
            foreach (JObject item in objects)
            {
                var row = new JArray();
                foreach (int id in ids)
                {
                    string name;
                    row.Add(names.TryGetValue(id, out name) && item[name] != null ? item[name].DeepClone() : JValue.CreateNull());
                }
                rows.Add(row);
            }
            return rows;
        }
    }
}
