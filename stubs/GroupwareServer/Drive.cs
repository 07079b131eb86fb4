/*
 * Stand-in for the groupware server: the Drive module over a real directory. Checksums are the
 * MD5 of the files (a directory's: the MD5 of its files' names and checksums, summed as the client
 * sums them); syncfolders and syncfiles compare the client's and the original versions with the
 * folder and answer with sync/download/upload/edit/remove/acknowledge actions (an upload with the
 * offset of the part the server holds) and the root's path below the folder that holds "My files";
 * download serves byte ranges; upload writes (in chunks) and checks the checksum. Metadata,
 * permissions, links and invitations are kept per path in the account; each synchronised folder
 * lists a virtual .drive-meta file holding its metadata (getFolder's answer with its files).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ZenneNor.GroupwareServer
{
    public partial class Server
    {
        /// <summary>
        /// Handlers registered under /ajax/drive work out their Drive path from the "root" folder
        /// and the "path" parameter, then read or change the account's disk directory under the
        /// request's lock, except Listen, which runs without it. File checksums are cached for the
        /// whole process by full path, and a cached value is reused while the file's length and
        /// last-write time are unchanged; directory checksums and .drive-meta contents are rebuilt
        /// on every call. Sync answers compare server, client and original checksums for each
        /// entry, and they can delete or create directories and files while they decide. Link
        /// entities and unknown invitees draw ids from the same shared counter. Upload chunks
        /// collect in a part file named from the directory, name and checksum, and SyncFiles reads
        /// that file to report the resume offset.
        /// </summary>
        private const string EmptyChecksum = "d41d8cd98f00b204e9800998ecf8427e";
        private const string MetaName = ".drive-meta";
        private static readonly Dictionary<string, Tuple<long, DateTime, string>> checksums = new Dictionary<string, Tuple<long, DateTime, string>>();
        private int nextGuestId = 10000;

        private void RegisterDriveRoutes()
        {
            Route("/ajax/drive", "syncfolders", SyncFolders);
            Route("/ajax/drive", "syncfiles", SyncFiles);
            Route("/ajax/drive", "download", Download);
            Route("/ajax/drive", "upload", Upload);
            Route("/ajax/drive", "getFile", c => Data(FileMeta(c.Account, DrivePath(c), c.Need("name"))));
            Route("/ajax/drive", "getFolder", c => Data(DirectoryMeta(c.Account, DrivePath(c), true)));
            Route("/ajax/drive", "updateFile", UpdateFile);
            Route("/ajax/drive", "updateFolder", UpdateFolder);
            Route("/ajax/drive", "getLink", c => Data(Link(c, true)));
            Route("/ajax/drive", "updateLink", UpdateLink);
            Route("/ajax/drive", "deleteLink", DeleteLink);
            Route("/ajax/drive", "sendLink", SendLink);
            Route("/ajax/drive", "invite", Invite);
            Route("/ajax/drive", "shares", Shares);
            Route("/ajax/drive", "subfolders", Subfolders);
            Route("/ajax/drive", "quota", c => Data(Quota(c.Account)));
            Route("/ajax/drive", "listen", Listen, noLock: true);
        }

        // ---- paths, checksums, exclusions ----

        /// <summary>The Drive path of the request: its "path" below the folder named by "root".</summary>
        private static string DrivePath(Call c)
        {
            string rootPath = RootPath(c);
            string path = c["path"] ?? "/";
            return rootPath == "/" ? "/" + path.Trim('/') : rootPath + (path.Trim('/').Length > 0 ? "/" + path.Trim('/') : "");
        }

        /// <summary>The Drive path of the folder named by "root".</summary>
        private static string RootPath(Call c)
        {
            string rootPath = c.Account.DrivePathOf(c.Need("root"));
            if (rootPath == null)
                throw new ServerError("DRV-0001", "The root folder %s is not a Drive folder.", c["root"]);
            return rootPath;
        }

        /// <summary>The path of the request's root as the client builds it below its main folder: from the folder that holds "My files".</summary>
        private static string PathToRoot(Call c)
        {
            string rootPath = RootPath(c);
            return "/" + c.Account.Folders[Account.DriveRootId]["title"] + (rootPath == "/" ? "" : rootPath);
        }

        /// <summary>A Drive path as the client sees it, relative to the request's root.</summary>
        private static string ClientPath(Call c, string path)
        {
            string rootPath = c.Account.DrivePathOf(c["root"]);
            string relative = rootPath == "/" ? path : path.Substring(rootPath.Length);
            return relative.Length == 0 ? "/" : relative;
        }

        internal static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        internal static string FileChecksum(string file)
        {
            var info = new FileInfo(file);
            lock (checksums)
            {
                Tuple<long, DateTime, string> known;
                if (checksums.TryGetValue(file, out known) && known.Item1 == info.Length && known.Item2 == info.LastWriteTimeUtc)
                    return known.Item3;
                string checksum;
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(file))
                    checksum = string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
                checksums[file] = Tuple.Create(info.Length, info.LastWriteTimeUtc, checksum);
                return checksum;
            }
        }

        /// <summary>The files of a directory (name -> checksum), less the excluded ones; with its .drive-meta file when synchronised.</summary>
        private SortedDictionary<string, string> Files(Account account, string path, JToken exclusions, bool synchronised = false)
        {
            var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
            string disk = account.DiskPath(path);
            if (Directory.Exists(disk))
            {
                foreach (string file in Directory.GetFiles(disk))
                {
                    string name = Path.GetFileName(file);
                    if (!Excluded(exclusions, path, name))
                        result[name] = FileChecksum(file);
                }
                if (synchronised && !Excluded(exclusions, path, MetaName))
                    result[MetaName] = Md5(MetaFile(account, path));
            }
            return result;
        }

        /// <summary>The content of a directory's .drive-meta file: its metadata with its files', less the checksum that sums this file.</summary>
        private byte[] MetaFile(Account account, string path)
        {
            return Encoding.UTF8.GetBytes(DirectoryMeta(account, path, true, false).ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// As the client sums a directory: the MD5 of each file's name (NFC, UTF-8) followed by its
        /// checksum, the files in the byte order of their UTF-8 names (Latin-1 keeps that order in strings).
        /// </summary>
        private string DirectoryChecksum(Account account, string path, JToken fileExclusions)
        {
            var files = Files(account, path, fileExclusions, true);
            if (files.Count == 0)
                return EmptyChecksum;
            Encoding latin1 = Encoding.GetEncoding(28591);
            var names = files.Select(f => Tuple.Create(latin1.GetString(Encoding.UTF8.GetBytes(f.Key.Normalize())), f.Value));
            return Md5(latin1.GetBytes(string.Concat(names.OrderBy(n => n.Item1, StringComparer.Ordinal).Select(n => n.Item1 + n.Item2))));
        }

        /// <summary>Every directory below (and with) a path, less the excluded ones.</summary>
        private static List<string> Directories(Account account, string path, JToken exclusions)
        {
            var result = new List<string>();
            if (!Excluded(exclusions, path, null))
            {
                result.Add(path);
                foreach (string child in account.DriveSubdirectories(path))
                    result.AddRange(Directories(account, child, exclusions));
            }
            return result;
        }

        /// <summary>Whether a file (name given) or directory (name null) matches an exclusion pattern.</summary>
        private static bool Excluded(JToken patterns, string path, string name)
        {
            foreach (JObject pattern in (patterns as JArray ?? new JArray()).Children<JObject>())
            {
                if (name != null && pattern["name"] == null)
                    continue;
                bool caseSensitive = (bool?)pattern["caseSensitive"] ?? false;
                bool pathMatches = pattern["path"] == null || Matches((string)pattern["type"], (string)pattern["path"], path, caseSensitive);
                bool nameMatches = name == null || Matches((string)pattern["type"], (string)pattern["name"], name, caseSensitive);
                if (pathMatches && nameMatches)
                    return true;
            }
            return false;
        }

        private static bool Matches(string type, string pattern, string text, bool caseSensitive)
        {
            var options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            switch (type)
            {
                case "regex": return Regex.IsMatch(text, "^(?:" + pattern + ")$", options);
                case "glob": return Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", options);
                default: return string.Equals(pattern, text, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }
        }

        private static Dictionary<string, string> Versions(JToken list, string key)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (JObject version in (list as JArray ?? new JArray()).Children<JObject>())
                result[(string)version[key]] = (string)version["checksum"];
            return result;
        }

        private static JObject Version(string key, string name, string checksum)
        {
            return name == null || checksum == null ? null : new JObject { [key] = name, ["checksum"] = checksum };
        }

        private static JObject Action(string action, JObject version, JObject newVersion, string path = null)
        {
            var result = new JObject { ["action"] = action };
            if (version != null)
                result["version"] = version;
            if (newVersion != null)
                result["newVersion"] = newVersion;
            if (path != null)
                result["path"] = path;
            return result;
        }

        // ---- synchronisation ----

        private object SyncFolders(Call c)
        {
            var body = (JObject)c.Json;
            string rootPath = RootPath(c);
            var server = Directories(c.Account, rootPath, body["directoryExclusions"]).ToDictionary(p => ClientPath(c, p), p => DirectoryChecksum(c.Account, p, body["fileExclusions"]));
            var client = Versions(body["clientVersions"], "path");
            var original = Versions(body["originalVersions"], "path");
            var actions = new JArray();
            foreach (string path in server.Keys.Union(client.Keys).Union(original.Keys).OrderBy(p => p, StringComparer.Ordinal))
            {
                string s = server.ContainsKey(path) ? server[path] : null;
                string cv = client.ContainsKey(path) ? client[path] : null;
                string o = original.ContainsKey(path) ? original[path] : null;
                string disk = c.Account.DiskPath(rootPath == "/" ? path : rootPath + (path == "/" ? "" : path));
                if (s != null && s == cv)
                {
                    if (o != s)
                        actions.Add(Action("acknowledge", Version("path", path, o), Version("path", path, s)));
                }
                else if (s != null && cv == null && o != null && o == s && path != "/")
                {
                    // a subdirectory went with its deleted parent
                    if (Directory.Exists(disk))
                        Directory.Delete(disk, true);
                    actions.Add(Action("acknowledge", Version("path", path, o), null));
                }
                else if (s == null && cv != null && o != null && o == cv)
                {
                    actions.Add(Action("remove", Version("path", path, cv), null));
                }
                else if (s == null && cv == null)
                {
                    actions.Add(Action("acknowledge", Version("path", path, o), null));
                }
                else
                {
                    if (s == null)
                    {
                        Directory.CreateDirectory(disk);
                        s = EmptyChecksum;
                    }
                    actions.Add(Action("sync", Version("path", path, s), null));
                }
            }
            return Data(new JObject { ["actions"] = actions, ["pathToRoot"] = PathToRoot(c) });
        }

        private object SyncFiles(Call c)
        {
            var body = (JObject)c.Json;
            string dir = DrivePath(c);
            string clientDir = ClientPath(c, dir);
            Directory.CreateDirectory(c.Account.DiskPath(dir));
            var client = Versions(body["clientVersions"], "name");
            var original = Versions(body["originalVersions"], "name");
            // the files the client deleted go first, so that the .drive-meta listed describes the folder without them
            foreach (var file in Files(c.Account, dir, body["fileExclusions"]).Where(f => !client.ContainsKey(f.Key) && original.ContainsKey(f.Key) && original[f.Key] == f.Value))
                File.Delete(Path.Combine(c.Account.DiskPath(dir), file.Key));
            var server = Files(c.Account, dir, body["fileExclusions"], true);
            var actions = new JArray();
            foreach (string name in server.Keys.Union(client.Keys).Union(original.Keys).OrderBy(n => n, StringComparer.Ordinal))
            {
                string s = server.ContainsKey(name) ? server[name] : null;
                string cv = client.ContainsKey(name) ? client[name] : null;
                string o = original.ContainsKey(name) ? original[name] : null;
                if (s != null && s == cv)
                {
                    if (o != s)
                        actions.Add(Action("acknowledge", Version("name", name, o), Version("name", name, s), clientDir));
                }
                else if (s != null && cv == null)
                {
                    if (o == s)
                    {
                        actions.Add(Action("acknowledge", Version("name", name, o), null, clientDir));
                    }
                    else
                    {
                        actions.Add(DownloadAction(c.Account, dir, clientDir, name, s, null));
                    }
                }
                else if (s == null && cv != null)
                {
                    actions.Add(o == cv ? Action("remove", Version("name", name, cv), null, clientDir) : Action("upload", Version("name", name, o), Version("name", name, cv), clientDir));
                }
                else if (s == null)
                {
                    actions.Add(Action("acknowledge", Version("name", name, o), null, clientDir));
                }
                else if (o == s)
                {
                    actions.Add(Action("upload", Version("name", name, s), Version("name", name, cv), clientDir));
                }
                else if (o == cv)
                {
                    actions.Add(DownloadAction(c.Account, dir, clientDir, name, s, cv));
                }
                else
                {
                    // both sides changed: the client keeps its copy under another name and uploads it
                    string conflict = Path.GetFileNameWithoutExtension(name) + " (conflict " + c.Account.Login + ")" + Path.GetExtension(name);
                    actions.Add(Action("edit", Version("name", name, cv), Version("name", conflict, cv), clientDir));
                    actions.Add(Action("upload", null, Version("name", conflict, cv), clientDir));
                    actions.Add(DownloadAction(c.Account, dir, clientDir, name, s, null));
                }
            }
            foreach (JObject upload in actions.Where(a => (string)a["action"] == "upload"))
            {
                string part = UploadPart(c, dir, (string)upload["newVersion"]["name"], (string)upload["newVersion"]["checksum"]);
                if (File.Exists(part))
                    upload["offset"] = new FileInfo(part).Length;
            }
            return Data(new JObject { ["actions"] = actions, ["pathToRoot"] = PathToRoot(c) });
        }

        /// <summary>The file that holds what the server has received so far of an upload.</summary>
        private string UploadPart(Call c, string dir, string name, string checksum)
        {
            return Path.Combine(Path.GetFullPath(options.DataFolder), "uploads", c.Account.Login, Md5(Encoding.UTF8.GetBytes(dir + "/" + name + "/" + checksum)));
        }

        private JObject DownloadAction(Account account, string dir, string clientDir, string name, string checksum, string clientChecksum)
        {
            // the .drive-meta file has its directory's dates
            FileSystemInfo info = name == MetaName ? (FileSystemInfo)new DirectoryInfo(account.DiskPath(dir)) : new FileInfo(Path.Combine(account.DiskPath(dir), name));
            JObject action = Action("download", Version("name", name, clientChecksum), Version("name", name, checksum), clientDir);
            action["totalLength"] = name == MetaName ? MetaFile(account, dir).Length : ((FileInfo)info).Length;
            action["contentType"] = System.Web.MimeMapping.GetMimeMapping(name);
            action["created"] = Account.Ms(info.CreationTimeUtc);
            action["modified"] = Account.Ms(info.LastWriteTimeUtc);
            return action;
        }

        private object Download(Call c)
        {
            string file = Path.Combine(c.Account.DiskPath(DrivePath(c)), c.Need("name"));
            byte[] content = c["name"] == MetaName ? MetaFile(c.Account, DrivePath(c)) : File.Exists(file) ? File.ReadAllBytes(file) : null;
            if (content == null || Md5(content) != c["checksum"])
                return new HttpAnswer { Status = 404, Body = Encoding.UTF8.GetBytes(Error("DRV-0005", "The file %s in version %s was not found.", c["name"], c["checksum"] ?? "").ToString()) };
            long offset = Math.Min(content.Length, Math.Max(0, long.Parse(c["offset"] ?? "0")));
            long length = long.Parse(c["length"] ?? "-1");
            if (length < 0 || offset + length > content.Length)
                length = content.Length - offset;
            return new HttpAnswer { Body = content.Skip((int)offset).Take((int)length).ToArray(), ContentType = System.Web.MimeMapping.GetMimeMapping(file) };
        }

        private object Upload(Call c)
        {
            string dir = DrivePath(c);
            string newName = c.Need("newName");
            string newChecksum = c.Need("newChecksum");
            long offset = long.Parse(c["offset"] ?? "0");
            long total = long.Parse(c["totalLength"] ?? c.Body.Length.ToString());
            string part = UploadPart(c, dir, newName, newChecksum);
            Directory.CreateDirectory(Path.GetDirectoryName(part));
            long have = File.Exists(part) ? new FileInfo(part).Length : 0;
            if (offset != 0 && offset != have)
                throw new ServerError("DRV-0012", "The upload offset %s does not match the %s bytes received so far.", offset, have);
            if (Quota(c.Account)["quota"][0]["use"].Value<long>() + total > options.QuotaLimit)
                throw new ServerError("DRV-0016", "The quota of %s bytes is exceeded.", options.QuotaLimit);
            using (var stream = new FileStream(part, offset == 0 ? FileMode.Create : FileMode.Append))
                stream.Write(c.Body, 0, c.Body.Length);
            if (offset + c.Body.Length < total)
                return Data(new JObject { ["actions"] = new JArray() });
            string received = FileChecksum(part);
            if (received != newChecksum)
            {
                File.Delete(part);
                throw new ServerError("DRV-0008", "The checksum %s of the uploaded file does not match the expected %s.", received, newChecksum);
            }
            string target = Path.Combine(c.Account.DiskPath(dir), newName);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            string oldName = c["name"];
            if (oldName != null && oldName != newName && File.Exists(Path.Combine(c.Account.DiskPath(dir), oldName)) && FileChecksum(Path.Combine(c.Account.DiskPath(dir), oldName)) == c["checksum"])
                File.Delete(Path.Combine(c.Account.DiskPath(dir), oldName));
            if (File.Exists(target))
                File.Delete(target);
            File.Move(part, target);
            if (c["modified"] != null)
                File.SetLastWriteTimeUtc(target, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(double.Parse(c["modified"])));
            return Data(new JObject { ["actions"] = new JArray(Action("acknowledge", Version("name", oldName, c["checksum"]), Version("name", newName, FileChecksum(target)), ClientPath(c, dir))) });
        }

        // ---- metadata and permissions ----

        private JObject Contact(int entity)
        {
            Account user = AccountById(entity);
            return user == null ? null : new JObject { ["display_name"] = user.User["display_name"], ["first_name"] = user.User["first_name"], ["last_name"] = user.User["last_name"], ["email1"] = user.User["email1"] };
        }

        private JArray Permissions(Account account, string key)
        {
            JArray permissions;
            if (!account.DrivePermissions.TryGetValue(key, out permissions))
            {
                permissions = new JArray(new JObject { ["entity"] = account.UserId, ["bits"] = Account.OwnerBits, ["group"] = false, ["type"] = "user", ["display_name"] = account.User["display_name"], ["contact"] = Contact(account.UserId) });
                account.DrivePermissions[key] = permissions;
            }
            return permissions;
        }

        private JObject FileMeta(Account account, string dir, string name)
        {
            string key = Account.Child(dir, name);
            var info = new FileInfo(Path.Combine(account.DiskPath(dir), name));
            if (!info.Exists)
                throw new ServerError("DRV-0005", "The file %s was not found.", key);
            JArray permissions = Permissions(account, key);
            return new JObject
            {
                ["name"] = name, ["checksum"] = FileChecksum(info.FullName), ["version"] = "1", ["created_by"] = account.UserId, ["modified_by"] = account.UserId,
                ["created"] = Account.Ms(info.CreationTimeUtc), ["modified"] = Account.Ms(info.LastWriteTimeUtc), ["locked"] = false,
                ["shared"] = permissions.Count > 1, ["directLinkFragments"] = "m=infostore&f=" + account.DriveFolderId(dir) + "&i=" + Md5(Encoding.UTF8.GetBytes(key)),
                ["jump"] = new JArray("preview", "permissions"),
                ["object_permissions"] = new JArray(permissions.Select(p => new JObject { ["entity"] = p["entity"], ["bits"] = (int)Math.Min(int.MaxValue, (long)p["bits"]), ["group"] = p["group"] ?? false })),
                ["extended_object_permissions"] = permissions.DeepClone()
            };
        }

        private JObject DirectoryMeta(Account account, string path, bool withFiles, bool withChecksum = true)
        {
            var info = new DirectoryInfo(account.DiskPath(path));
            if (!info.Exists)
                throw new ServerError("DRV-0006", "The directory %s was not found.", path);
            JArray permissions = Permissions(account, path);
            var meta = new JObject
            {
                ["id"] = account.DriveFolderId(path), ["name"] = path == "/" ? "My files" : info.Name, ["localized_name"] = path == "/" ? "My files" : info.Name,
                ["path"] = path,
                ["has_subfolders"] = account.DriveSubdirectories(path).Any(), ["default_folder"] = path == "/", ["shared"] = permissions.Count > 1,
                ["created_by"] = account.UserId, ["modified_by"] = account.UserId, ["created"] = Account.Ms(info.CreationTimeUtc), ["modified"] = Account.Ms(info.LastWriteTimeUtc),
                ["permissions"] = new JArray(permissions.Select(p => new JObject { ["entity"] = p["entity"], ["bits"] = p["bits"], ["group"] = p["group"] ?? false })),
                ["extended_permissions"] = permissions.DeepClone(), ["jump"] = new JArray("permissions"),
                ["directLinkFragments"] = "m=infostore&f=" + account.DriveFolderId(path)
            };
            if (withChecksum)
                meta["checksum"] = DirectoryChecksum(account, path, null);
            if (withFiles)
                meta["files"] = new JArray(Files(account, path, null).Keys.Select(n => FileMeta(account, path, n)));
            return meta;
        }

        /// <summary>
        /// Replaces the permissions of a file or directory by the sent ones and notifies the new entities.
        /// An entity already there keeps its entry (a link stays a link), with the sent rights.
        /// </summary>
        private void SetPermissions(Call c, string key, string title, JArray sent, JToken notification)
        {
            JArray before = Permissions(c.Account, key);
            var permissions = new JArray();
            foreach (JObject p in sent.Children<JObject>())
            {
                string type = (string)p["type"] ?? ((bool?)p["group"] == true ? "group" : "user");
                int entity = (int?)p["entity"] ?? GuestId(c.Account, (string)p["email_address"]);
                JObject group = groups.FirstOrDefault(g => (string)g["id"] == entity.ToString());
                var entry = (JObject)before.FirstOrDefault(b => (int)b["entity"] == entity)?.DeepClone() ?? new JObject
                {
                    ["entity"] = entity, ["group"] = type == "group", ["type"] = type,
                    ["display_name"] = type == "group" && group != null ? group["display_name"] : (string)p["display_name"] ?? (string)(Contact(entity) ?? new JObject())["display_name"] ?? (string)p["email_address"],
                    ["contact"] = Contact(entity) ?? new JObject { ["email1"] = p["email_address"] }
                };
                entry["bits"] = (long?)p["bits"] ?? 0;
                if (p["password"] != null)
                    entry["password"] = p["password"];
                if (p["expiry_date"] != null)
                    entry["expiry_date"] = p["expiry_date"];
                permissions.Add(entry);
            }
            if (!permissions.Any(p => (int)p["entity"] == c.Account.UserId))
                permissions.Insert(0, before.First);
            c.Account.DrivePermissions[key] = permissions;
            var added = permissions.Select(p => (int)p["entity"]).Except(before.Select(p => (int)p["entity"]));
            if (notification is JObject)
                Notify(c.Account, added, title, (string)notification["message"]);
        }

        private int GuestId(Account account, string email)
        {
            Account user = accounts.Values.FirstOrDefault(a => string.Equals((string)a.User["email1"], email, StringComparison.OrdinalIgnoreCase));
            return user != null ? user.UserId : Interlocked.Increment(ref nextGuestId);
        }

        /// <summary>Sends a sharing notice into the inbox of each local user among the entities.</summary>
        private void Notify(Account sender, IEnumerable<int> entities, string title, string message)
        {
            foreach (Account recipient in entities.Select(AccountById).Where(a => a != null && a != sender))
            {
                var mail = new JObject
                {
                    ["from"] = new JArray { new JArray(sender.User["display_name"], sender.User["email1"]) }, ["to"] = new JArray { new JArray(recipient.User["display_name"], recipient.User["email1"]) },
                    ["subject"] = sender.User["display_name"] + " shared \"" + title + "\" with you", ["flags"] = 0, ["size"] = (message ?? "").Length,
                    ["sent_date"] = Now, ["received_date"] = Now, ["attachments"] = new JArray(new JObject { ["content_type"] = "text/plain", ["content"] = message ?? "" })
                };
                Deliver(recipient, mail, "default0/INBOX", true);
            }
        }

        private object UpdateFile(Call c)
        {
            string dir = DrivePath(c);
            string name = c.Need("name");
            FileMeta(c.Account, dir, name);
            var body = (JObject)c.Json;
            SetPermissions(c, Account.Child(dir, name), name, (JArray)body["file"]["object_permissions"], body["notification"]);
            return Data(FileMeta(c.Account, dir, name));
        }

        private object UpdateFolder(Call c)
        {
            string dir = DrivePath(c);
            DirectoryMeta(c.Account, dir, false);
            var body = (JObject)c.Json;
            var sent = (JArray)body["folder"]["permissions"];
            SetPermissions(c, dir, dir == "/" ? "My files" : Path.GetFileName(dir), sent, body["notification"]);
            if (string.Equals(c["cascadePermissions"], "true", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string sub in Directories(c.Account, dir, null).Skip(1))
                    c.Account.DrivePermissions[sub] = (JArray)c.Account.DrivePermissions[dir].DeepClone();
            }
            return Data(DirectoryMeta(c.Account, dir, false));
        }

        // ---- links and invitations ----

        /// <summary>The key (Drive path, with the file name for files) of the item a link request names.</summary>
        private string LinkKey(Call c, JObject body, out string checksum)
        {
            string rootPath = RootPath(c);
            string dir = rootPath == "/" ? "/" + ((string)body["path"] ?? "/").Trim('/') : rootPath + "/" + ((string)body["path"] ?? "").Trim('/');
            dir = dir.Length > 1 ? dir.TrimEnd('/') : dir;
            string name = (string)body["name"];
            if (name == null)
            {
                if (!Directory.Exists(c.Account.DiskPath(dir)))
                    throw new ServerError("DRV-0006", "The directory %s was not found.", dir);
                checksum = DirectoryChecksum(c.Account, dir, null);
                return dir;
            }
            string file = Path.Combine(c.Account.DiskPath(dir), name);
            if (!File.Exists(file))
                throw new ServerError("DRV-0005", "The file %s was not found.", Account.Child(dir, name));
            checksum = FileChecksum(file);
            return Account.Child(dir, name);
        }

        private JObject Link(Call c, bool create)
        {
            var body = (JObject)c.Json;
            string checksum;
            string key = LinkKey(c, body, out checksum);
            JObject link;
            if (c.Account.DriveLinks.TryGetValue(key, out link))
            {
                link["is_new"] = false;
            }
            else
            {
                if (!create)
                    throw new ServerError("DRV-0030", "There is no link for %s.", key);
                int entity = Interlocked.Increment(ref nextGuestId);
                link = new JObject { ["url"] = BaseUrl + "/share/" + Guid.NewGuid().ToString("N"), ["entity"] = entity, ["is_new"] = true, ["includeSubfolders"] = false };
                c.Account.DriveLinks[key] = link;
                Permissions(c.Account, key).Add(new JObject { ["entity"] = entity, ["bits"] = 1, ["group"] = false, ["type"] = "anonymous", ["display_name"] = "Public link", ["contact"] = new JObject(), ["share_url"] = link["url"] });
            }
            link["checksum"] = checksum;
            return link;
        }

        private object UpdateLink(Call c)
        {
            JObject link = Link(c, false);
            var body = (JObject)c.Json;
            foreach (string field in new[] { "password", "expiry_date", "includeSubfolders" })
            {
                if (body[field] != null)
                    link[field] = body[field];
            }
            return Data(link);
        }

        private object DeleteLink(Call c)
        {
            JObject link = Link(c, false);
            string checksum;
            string key = LinkKey(c, (JObject)c.Json, out checksum);
            c.Account.DriveLinks.Remove(key);
            JArray permissions = Permissions(c.Account, key);
            foreach (JToken p in permissions.Where(p => (int)p["entity"] == (int)link["entity"]).ToList())
                p.Remove();
            return Data(new JObject { ["checksum"] = checksum });
        }

        private object SendLink(Call c)
        {
            JObject link = Link(c, false);
            var body = (JObject)c.Json;
            var entities = (body["recipients"] ?? new JArray()).Select(r => GuestId(c.Account, (string)r.Last)).ToList();
            Notify(c.Account, entities, (string)body["name"] ?? (string)body["path"], ((string)body["message"] ?? "") + "\n" + link["url"]);
            return Data(link);
        }

        private object Invite(Call c)
        {
            var body = (JObject)c.Json;
            var targets = new List<JObject>();
            targets.AddRange((body["fileVersions"] ?? new JArray()).Children<JObject>());
            targets.AddRange((body["directoryVersions"] ?? new JArray()).Children<JObject>());
            var recipients = (body["recipients"] ?? new JArray()).Children<JObject>().ToList();
            var tokens = new JArray();
            foreach (JObject target in targets)
            {
                string checksum;
                string key = LinkKey(c, target, out checksum);
                var permissions = (JArray)Permissions(c.Account, key).DeepClone();
                foreach (JObject r in recipients)
                {
                    var entry = (JObject)r.DeepClone();
                    entry["bits"] = (long?)r["bits"] ?? 1;
                    permissions.Add(entry);
                }
                SetPermissions(c, key, target["name"] != null ? (string)target["name"] : key, permissions, new JObject { ["message"] = body["message"] });
            }
            foreach (JObject r in recipients)
                tokens.Add(Md5(Encoding.UTF8.GetBytes(c.Account.UserId + "/" + ((string)r["email_address"] ?? (string)r["entity"]))));
            return Data(tokens);
        }

        private object Shares(Call c)
        {
            var files = new JArray();
            var directories = new JArray();
            foreach (string key in c.Account.DrivePermissions.Where(p => p.Value.Count > 1).Select(p => p.Key).ToList())
            {
                if (File.Exists(c.Account.DiskPath(key)))
                    files.Add(FileMeta(c.Account, Account.Parent(key), Path.GetFileName(key)));
                else if (Directory.Exists(c.Account.DiskPath(key)))
                    directories.Add(DirectoryMeta(c.Account, key, false));
            }
            return Data(new JObject { ["files"] = files, ["directories"] = directories });
        }

        // ---- folder tree, quota, long polling ----

        private object Subfolders(Call c)
        {
            string parent = c["parent"];
            if (parent == null)
                return Data(new JArray(DirectoryMeta(c.Account, "/", false)));
            string path = c.Account.DrivePathOf(parent);
            if (path == null)
                throw new ServerError("DRV-0006", "The directory %s was not found.", parent);
            return Data(new JArray(c.Account.DriveSubdirectories(path).Select(p => DirectoryMeta(c.Account, p, false))));
        }

        private JObject Quota(Account account)
        {
            long use = new DirectoryInfo(account.DriveRoot).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            return new JObject
            {
                ["quota"] = new JArray(new JObject { ["limit"] = options.QuotaLimit, ["use"] = use, ["type"] = "storage" }),
                ["manageLink"] = BaseUrl + "/settings/quota"
            };
        }

        private static string Fingerprint(Account account)
        {
            var entries = new DirectoryInfo(account.DriveRoot).EnumerateFileSystemInfos("*", SearchOption.AllDirectories)
                .Select(i => i.FullName + "|" + (i is FileInfo ? ((FileInfo)i).Length : -1) + "|" + i.LastWriteTimeUtc.Ticks).OrderBy(s => s, StringComparer.Ordinal);
            return Md5(Encoding.UTF8.GetBytes(string.Join("\n", entries)));
        }

        /// <summary>Long poll: held until something below the Drive root changes or the timeout passes.</summary>
        private object Listen(Call c)
        {
            string[] roots = c.Need("root").Split(',');
            foreach (string root in roots)
            {
                if (c.Account.DrivePathOf(root) == null)
                    throw new ServerError("DRV-0001", "The root folder %s is not a Drive folder.", root);
            }
            string before = Fingerprint(c.Account);
            DateTime end = DateTime.UtcNow.AddMilliseconds(options.ListenTimeoutMs);
            while (DateTime.UtcNow < end && listener.IsListening)
            {
                Thread.Sleep(200);
                if (Fingerprint(c.Account) != before)
                    return Data(new JArray(roots.Select(root => new JObject { ["action"] = "sync", ["root"] = root, ["path"] = "/" })));
            }
            return Data(new JArray());
        }
    }
}
