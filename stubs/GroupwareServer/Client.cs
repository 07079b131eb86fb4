/*
 * Stand-in for the groupware server: what the sync client needs beyond the library's first
 * requests. Capabilities and manifests, stored settings trees (jslob, read from files), the update
 * files (update.xml and packages, no session needed), token login (answered with
 * a redirect to the web interface), multi-factor login (TOTP codes), batched requests (multiple),
 * the document module over the Drive folder (all, copy, delete), the key ring store of the
 * encryption service, and Drive settings, autocomplete, notify, jump and single-folder sync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ZenneNor.GroupwareServer
{
    public partial class Server
    {
        private readonly HashSet<string> pendingMultifactor = new HashSet<string>();

        private void RegisterClientRoutes()
        {
            Route("/ajax/capabilities", "get", c => Data(c.Account.Capabilities.Contains(c.Need("id")) ? new JObject { ["id"] = c["id"], ["attributes"] = new JObject() } : null));
            // asked before the login too (by the client's setup wizard): without a user, no capabilities
            Route("/ajax/apps/manifests", "config", c => Data(new JObject { ["capabilities"] = new JArray((c.Account?.Capabilities ?? new List<string>()).Select(id => new JObject { ["id"] = id })) }), sessionFree: true);
            Route("/ajax/jslob", "get", c => Data(new JObject { ["id"] = c.Need("id"), ["tree"] = StoredTree(c["id"]), ["meta"] = new JObject() }));
            Route("/ajax/updater", "", UpdaterFile, sessionFree: true);
            Route("/ajax/drive/client/windows/v1", "", UpdaterFile, sessionFree: true);
            Route("/ajax/login", "tokenLogin", TokenLogin, sessionFree: true);
            Route("/ajax/multifactor/devices", "", c => Data(c.Account.TotpSecret == null ? new JArray() : new JArray(new JObject { ["id"] = "1", ["providerName"] = "TOTP", ["name"] = "Authenticator app" })));
            Route("/ajax/multifactor/device", "finishAuthentication", FinishMultifactor);
            Route("/ajax/multiple", "", Multiple, noLock: true);
            Route("/ajax/infostore", "all", c => Data(Account.Rows("infostore", c.Need("columns"), Documents(c.Account, c.Need("folder")))));
            Route("/ajax/infostore", "copy", CopyDocument);
            Route("/ajax/infostore", "delete", DeleteDocuments);
            Route("/ajax/guard", "upload", UploadKeyRing);
            Route("/ajax/guard", "getkeys", GetKeyRing);
            Route("/ajax/guard", "login", GuardLogin);
            Route("/ajax/drive", "settings", DriveSettings);
            Route("/ajax/drive", "autocomplete", Autocomplete);
            Route("/ajax/drive", "notify", DriveNotify);
            Route("/ajax/drive", "jump", Jump);
            Route("/ajax/drive", "syncfolder", SyncFolder);
        }

        // ---- login with a token, multi-factor ----

        private object TokenLogin(Call c)
        {
            var form = c.Form;
            Account account = Authenticate(form["name"], form["password"]);
            string session = OpenSession(account);
            return new HttpAnswer
            {
                Status = 302, Body = new byte[0],
                // relative to the server, as the client puts its server address in front and adds its token
                Location = "/ui/#session=" + session + "&user=" + Uri.EscapeDataString(account.Login) + "&user_id=" + account.UserId
            };
        }

        /// <summary>The TOTP code (RFC 6238: 30 s steps, 6 digits) of a base32 secret for a time step.</summary>
        internal static string Totp(string base32Secret, long step)
        {
            var bits = new StringBuilder();
            foreach (char ch in base32Secret.ToUpperInvariant().Where(ch => ch != '=' && ch != ' '))
                bits.Append(Convert.ToString("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(ch), 2).PadLeft(5, '0'));
            byte[] key = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.ToString(i * 8, 8), 2)).ToArray();
            byte[] counter = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(counter);
            byte[] hash = new HMACSHA1(key).ComputeHash(counter);
            int offset = hash[hash.Length - 1] & 0x0f;
            int value = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (value % 1000000).ToString("D6");
        }

        private object FinishMultifactor(Call c)
        {
            string code = (string)((JObject)c.Json)["secret_code"];
            long step = Now / 30000;
            if (c.Account.TotpSecret == null || !new[] { step - 1, step, step + 1 }.Any(s => Totp(c.Account.TotpSecret, s) == code))
                throw new ServerError("MFA-0023", "The authentication code is not valid.");
            lock (pendingMultifactor)
                pendingMultifactor.Remove(c.Session);
            return Data(new JObject());
        }

        internal bool AwaitsMultifactor(string session)
        {
            lock (pendingMultifactor)
                return pendingMultifactor.Contains(session);
        }

        internal void RequireMultifactor(string session)
        {
            lock (pendingMultifactor)
                pendingMultifactor.Add(session);
        }

        // ---- stored settings trees, update files ----

        /// <summary>The stored settings tree of an id: the JSON file DATA/jslob/ID.json (slashes in the id name subfolders), else an empty tree.</summary>
        private JObject StoredTree(string id)
        {
            string root = Path.Combine(Path.GetFullPath(options.DataFolder), "jslob");
            string file = Path.GetFullPath(Path.Combine(root, id.Replace('/', Path.DirectorySeparatorChar) + ".json"));
            return file.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        /// <summary>A file of the update folder DATA/updates (update.xml and the packages it names), 404 when absent.</summary>
        private object UpdaterFile(Call c)
        {
            string name = Path.GetFileName(c.SubPath ?? "");
            string file = Path.Combine(Path.GetFullPath(options.DataFolder), "updates", name);
            if (name != c.SubPath || !File.Exists(file))
                return new HttpAnswer { Status = 404, Body = new byte[0] };
            return new HttpAnswer { Body = File.ReadAllBytes(file), ContentType = System.Web.MimeMapping.GetMimeMapping(name) };
        }

        // ---- batched requests ----

        private object Multiple(Call c)
        {
            var results = new JArray();
            bool continueOnError = c["continue"] == "true";
            foreach (JObject entry in ((JArray)c.Json).Children<JObject>())
            {
                var query = new NameValueCollection();
                foreach (var property in entry.Properties().Where(p => p.Name != "module" && p.Name != "data"))
                    query[property.Name] = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Newtonsoft.Json.Formatting.None);
                query["session"] = c.Session;
                var inner = new Call
                {
                    Request = c.Request, Query = query, Account = c.Account, Session = c.Session,
                    Body = Encoding.UTF8.GetBytes(entry["data"] == null ? "" : entry["data"].ToString(Newtonsoft.Json.Formatting.None))
                };
                JObject result;
                try
                {
                    Func<Call, object> handler;
                    string key = "/ajax/" + (string)entry["module"] + "?" + (query["action"] ?? "");
                    if (!routes.TryGetValue(key, out handler) || unlocked.Contains(key))
                        throw new ServerError("SVL-0010", "Unknown module or action: %s", key);
                    lock (store)
                        result = handler(inner) as JObject ?? new JObject();
                }
                catch (ServerError e)
                {
                    result = Error(e.Code, e.Message, e.Args);
                }
                results.Add(result);
                if (result["error"] != null && !continueOnError)
                    break;
            }
            return results;
        }

        // ---- documents (the Drive folder seen as the document module) ----

        private static List<JObject> Documents(Account account, string folderId)
        {
            string dir = account.DrivePathOf(folderId);
            if (dir == null || !Directory.Exists(account.DiskPath(dir)))
                throw new ServerError("FLD-0008", "Folder %s does not exist.", folderId);
            return Directory.GetFiles(account.DiskPath(dir)).OrderBy(f => f, StringComparer.Ordinal).Select(f => Document(account, dir, Path.GetFileName(f))).ToList();
        }

        private static JObject Document(Account account, string dir, string name)
        {
            var info = new FileInfo(Path.Combine(account.DiskPath(dir), name));
            return new JObject
            {
                ["id"] = account.DriveFolderId(Account.Child(dir, name)), ["folder_id"] = account.DriveFolderId(dir), ["title"] = name, ["filename"] = name,
                ["file_mimetype"] = System.Web.MimeMapping.GetMimeMapping(name), ["file_size"] = info.Length, ["version"] = "1", ["number_of_versions"] = 1,
                ["file_md5sum"] = FileChecksum(info.FullName), ["created_by"] = account.UserId, ["modified_by"] = account.UserId,
                ["creation_date"] = Account.Ms(info.CreationTimeUtc), ["last_modified"] = Account.Ms(info.LastWriteTimeUtc)
            };
        }

        private static string DocumentFile(Account account, string id)
        {
            string path = account.DrivePathOf(id);
            if (path == null || !File.Exists(account.DiskPath(path)))
                throw new ServerError("IFO-0300", "The document %s does not exist.", id ?? "");
            return account.DiskPath(path);
        }

        private object CopyDocument(Call c)
        {
            string source = DocumentFile(c.Account, c.Need("id"));
            var body = (JObject)c.Json;
            string targetDir = c.Account.DrivePathOf((string)body["folder_id"] ?? c["folder"]);
            if (targetDir == null)
                throw new ServerError("FLD-0008", "Folder %s does not exist.", (string)body["folder_id"] ?? c["folder"] ?? "");
            string name = (string)body["filename"] ?? Path.GetFileName(source);
            Tuple<string, byte[]> crypted = c["cryptoAction"] == null ? null : Crypt(c, name, File.ReadAllBytes(source));
            name = crypted?.Item1 ?? name;
            string target = Path.Combine(c.Account.DiskPath(targetDir), name);
            if (File.Exists(target))
                throw new ServerError("IFO-0100", "A document named %s already exists.", name);
            if (crypted != null)
                File.WriteAllBytes(target, crypted.Item2);
            else
                File.Copy(source, target);
            return Data(c.Account.DriveFolderId(Account.Child(targetDir, name)));
        }

        private object DeleteDocuments(Call c)
        {
            var failed = new JArray();
            string trash = Path.Combine(Path.GetFullPath(options.DataFolder), "trash", c.Account.Login);
            foreach (JObject entry in ((JArray)c.Json).Children<JObject>())
            {
                try
                {
                    string file = DocumentFile(c.Account, (string)entry["id"]);
                    if (c["hardDelete"] == "True" || c["hardDelete"] == "true")
                    {
                        File.Delete(file);
                    }
                    else
                    {
                        Directory.CreateDirectory(trash);
                        string target = Path.Combine(trash, Path.GetFileName(file));
                        if (File.Exists(target))
                            File.Delete(target);
                        File.Move(file, target);
                    }
                }
                catch (ServerError)
                {
                    failed.Add(entry["id"]);
                }
            }
            return Data(failed);
        }

        // ---- key ring store of the encryption service ----

        private object UploadKeyRing(Call c)
        {
            var form = c.Form;
            if (string.IsNullOrEmpty(form["keyring"]) || !form["keyring"].Contains("PGP PRIVATE KEY BLOCK"))
                throw new ServerError("GRD-0001", "No ASCII-armored private key ring was sent.");
            c.Account.KeyRing = form["keyring"];
            c.Account.KeyRingPassword = form["newpassword"] ?? form["password"];
            return Data(new JObject());
        }

        private object GetKeyRing(Call c)
        {
            string password = c.Form["password"];
            KeyRingOf(c.Account);
            if (password == null)
                return Data(new JObject { ["privateRing"] = new JObject() });
            if (password != c.Account.KeyRingPassword)
                throw new ServerError("GRD-0002", "Bad password for the key ring.");
            return Data(new JObject { ["privateRing"] = new JObject { ["ring"] = c.Account.KeyRing } });
        }

        // ---- Drive: settings, autocomplete, notify, jump, single-folder sync ----

        private object DriveSettings(Call c)
        {
            RootPath(c);
            JObject quota = Quota(c.Account);
            return Data(new JObject
            {
                ["quota"] = quota["quota"], ["quotaManageLink"] = quota["manageLink"], ["helpLink"] = BaseUrl + "/help/" + (c["language"] ?? "en_US") + "/drive.html",
                ["serverVersion"] = options.ServerVersion, ["supportedApiVersion"] = "8", ["minApiVersion"] = "1", ["capabilities"] = new JArray(c.Account.Capabilities)
            });
        }

        private object Autocomplete(Call c)
        {
            string query = c.Need("query");
            var results = new JArray();
            foreach (Account user in accounts.Values.Where(a => a != c.Account && ((string)a.User["display_name"] + " " + a.User["email1"] + " " + a.Login).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0))
                results.Add(new JObject { ["entity"] = user.UserId, ["type"] = "user", ["display_name"] = user.User["display_name"], ["contact"] = Contact(user.UserId) });
            foreach (JObject group in groups.Where(g => ((string)g["display_name"]).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0))
                results.Add(new JObject { ["entity"] = int.Parse((string)group["id"]), ["type"] = "group", ["display_name"] = group["display_name"] });
            return Data(results);
        }

        private object DriveNotify(Call c)
        {
            var body = (JObject)c.Json;
            string checksum;
            string key = LinkKey(c, body, out checksum);
            Notify(c.Account, (body["entities"] ?? new JArray()).Select(e => (int)e), (string)body["name"] ?? key, (string)body["message"]);
            return Data(new JObject());
        }

        private object Jump(Call c)
        {
            string dir = DrivePath(c);
            string target = c["name"] == null ? "folder=" + c.Account.DriveFolderId(dir) : "folder=" + c.Account.DriveFolderId(dir) + "&id=" + c.Account.DriveFolderId(Account.Child(dir, c["name"]));
            string session = OpenSession(c.Account);
            return Data(new JObject { ["redirectUrl"] = BaseUrl + "/ui/#app=files&" + target + "&method=" + Uri.EscapeDataString(c["method"] ?? "open") + "&session=" + session, ["appendClientToken"] = c["clientToken"] != null });
        }

        private object SyncFolder(Call c)
        {
            var body = (JObject)c.Json;
            var client = body["clientVersion"] as JObject;
            var original = body["originalVersion"] as JObject;
            string path = (string)(client ?? original ?? new JObject())["path"] ?? "/";
            var all = new JObject
            {
                ["clientVersions"] = new JArray(client == null ? new JObject[0] : new[] { client }),
                ["originalVersions"] = new JArray(original == null ? new JObject[0] : new[] { original }),
                ["fileExclusions"] = body["fileExclusions"]
            };
            var inner = new Call { Request = c.Request, Query = c.Query, Account = c.Account, Session = c.Session, Body = Encoding.UTF8.GetBytes(all.ToString()) };
            var answer = (JObject)SyncFolders(inner);
            var actions = new JArray(answer["data"]["actions"].Where(a => (string)(a["version"] ?? a["newVersion"])["path"] == path));
            return Data(new JObject { ["actions"] = actions, ["pathToRoot"] = answer["data"]["pathToRoot"] });
        }
    }
}
