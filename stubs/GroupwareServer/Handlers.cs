/*
 * Stand-in for the groupware server: the modules other than Drive. Login and sessions,
 * configuration, users, folders, groups, contacts, tasks, mail (import, read, send), mail
 * accounts, mail filter rules, password change, iCal/vCard import, images, system and the UUID
 * resolver. Each handler works on the caller's Account, one at a time (see Server.Dispatch).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ZenneNor.GroupwareServer
{
    public partial class Server
    {
        private void RegisterRoutes()
        {
            Route("/ajax/login", "login", Login, sessionFree: true);
            Route("/ajax/login", "logout", c => { CloseSession(c["session"]); return new JObject(); }, sessionFree: true);
            Route("/ajax/login", "autologin", AutoLogin, sessionFree: true);
            // This stub answers true to every caller, while the real server reports whether
            // autologin is turned on in its configuration.
            Route("/ajax/login", "hasAutologin", c => new JObject { ["autologin"] = true }, sessionFree: true);
            Route("/ajax/login", "formlogin", FormLogin, sessionFree: true);
            Route("/ajax/config", "", c => Data(ConfigValue(c.Account, c.SubPath)));
            Route("/ajax/user/me", "", c => Data(new JObject { ["user_id"] = c.Account.UserId, ["login"] = c.Account.Login, ["display_name"] = c.Account.User["display_name"], ["email_address"] = c.Account.User["email1"] }));
            Route("/ajax/user", "get", c => Data(UserById(c["id"] == null ? c.Account.UserId : int.Parse(c["id"])).User));
            Route("/ajax/user", "all", c => Data(Account.Rows("contacts", c.Need("columns"), accounts.Values.Select(a => a.User))));
            Route("/ajax/folders", "get", c => { JObject f = c.Account.Folder(c.Need("id")); return Data(f, (long)f["last_modified"]); });
            Route("/ajax/folders", "list", c => Data(Account.Rows("folders", c.Need("columns"), c.Account.Subfolders(c["parent"] ?? "0"))));
            Route("/ajax/folders", "path", FolderPath);
            Route("/ajax/folders", "new", NewFolder);
            Route("/ajax/folders", "clear", c => Data(new JArray(((JArray)c.Json).Select(id => (string)id).Where(id => !ClearFolder(c.Account, id)))));
            Route("/ajax/folders", "delete", c => Data(new JArray(((JArray)c.Json).Select(id => (string)id).Where(id => !DeleteFolder(c.Account, id)))));
            Route("/ajax/group", "search", c => Data(new JArray(groups.Where(g => Glob((string)((JObject)c.Json)["pattern"], (string)g["name"]) || Glob((string)((JObject)c.Json)["pattern"], (string)g["display_name"])))));
            Route("/ajax/contacts", "new", c => Data(new JObject { ["id"] = SaveContact(c, null) }));
            Route("/ajax/contacts", "get", c => Data(Item(c.Account, c.Need("id"), c.Need("folder"))));
            Route("/ajax/contacts", "update", c => { SaveContact(c, Item(c.Account, c.Need("id"), c.Need("folder"))); return Data(new JObject()); });
            Route("/ajax/contacts", "delete", DeleteContacts);
            Route("/ajax/image", "", Picture);
            Route("/ajax/tasks", "new", c => Data(new JObject { ["id"] = Store(c.Account, (JObject)c.Json, c["folder"], "tasks")["id"] }));
            Route("/ajax/tasks", "update", c => { Merge(Item(c.Account, c.Need("id"), c.Need("folder")), (JObject)c.Json, c.Account); return Data(new JObject { ["id"] = c["id"] }); });
            Route("/ajax/mail", "import", ImportMails);
            Route("/ajax/mail", "get", GetMail);
            Route("/ajax/mail", "all", AllMails);
            Route("/ajax/mail", "new", NewMail);
            Route("/ajax/account", "all", c => Data(Account.Rows("account", c.Need("columns"), new[] { c.Account.MailAccount })));
            Route("/ajax/mailfilter", "config", c => Data(JObject.Parse(FilterConfig)));
            Route("/ajax/mailfilter", "list", c => Data(new JArray(c.Account.FilterRules.OrderBy(r => (int)r["position"]).Where(r => c["flag"] == null || (r["flags"] ?? new JArray()).Any(f => (string)f == c["flag"])))));
            Route("/ajax/mailfilter", "new", NewRule);
            Route("/ajax/mailfilter", "update", c => { Merge(Rule(c.Account, (int)c.Json["id"]), (JObject)c.Json, null); return new JObject(); });
            Route("/ajax/mailfilter", "delete", c => { c.Account.FilterRules.Remove(Rule(c.Account, (int)c.Json["id"])); return new JObject(); });
            Route("/ajax/mailfilter", "reorder", ReorderRules);
            Route("/ajax/mailfilter", "deletescript", c => { c.Account.FilterRules.Clear(); return new JObject(); });
            Route("/ajax/mailfilter", "getscript", c => Data(Script(c.Account)));
            Route("/ajax/passwordchange", "update", ChangePassword);
            Route("/ajax/import", "ICAL", ImportICal);
            Route("/ajax/import", "VCARD", ImportVCard);
            Route("/ajax/system", "ping", c => Data(true));
            Route("/ajax/system", "time", c => Data(Now));
            Route("/usm-json/resolveIDs", "", ResolveIds);
            RegisterDriveRoutes();
        }

        // ---- login ----

        private object Login(Call c)
        {
            var form = c.Form;
            Account account = Authenticate(form["name"], form["password"]);
            string session = OpenSession(account);
            if (account.TotpSecret != null)
                RequireMultifactor(session);
            var answer = new JObject
            {
                ["session"] = session, ["random"] = Guid.NewGuid().ToString("N"), ["user"] = account.Login, ["user_id"] = account.UserId,
                ["requires_multifactor"] = account.TotpSecret != null
            };
            return new HttpAnswer { Body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None)), ContentType = "application/json; charset=UTF-8", Cookie = new System.Net.Cookie("groupware-session", session, "/") };
        }

        private object AutoLogin(Call c)
        {
            var cookie = c.Request.Cookies["groupware-session"];
            Account account = SessionAccount(cookie != null ? cookie.Value : null) ?? SessionAccount(c["session"]);
            if (account == null)
                throw new ServerError("LGI-0023", "No session to resume: please log in.");
            return Data(new JObject { ["session"] = cookie != null ? cookie.Value : c["session"], ["user"] = account.Login, ["user_id"] = account.UserId });
        }

        private object FormLogin(Call c)
        {
            var form = c.Form;
            Account account = Authenticate(form["login"], form["password"]);
            string session = OpenSession(account);
            string ui = form["uiWebPath"] ?? "/appsuite/";
            return new HttpAnswer
            {
                Status = 302,
                Location = ui + "#session=" + session + "&user=" + Uri.EscapeDataString(account.Login) + "&user_id=" + account.UserId,
                Body = new byte[0]
            };
        }

        // ---- configuration, users ----

        private static JToken ConfigValue(Account account, string path)
        {
            JToken node = account.Config;
            foreach (string name in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                node = node is JObject ? node[name] : null;
                if (node == null)
                    throw new ServerError("CFG-0001", "The configuration path %s does not exist.", path);
            }
            return node;
        }

        private Account UserById(int id)
        {
            Account account = AccountById(id);
            if (account == null)
                throw new ServerError("USR-0010", "Cannot find user with identifier %s.", id);
            return account;
        }

        // ---- folders ----

        private object FolderPath(Call c)
        {
            var path = new List<JObject>();
            for (string id = c.Need("id"); id != "0"; )
            {
                JObject folder = c.Account.Folder(id);
                path.Add(folder);
                id = (string)folder["folder_id"];
            }
            return Data(Account.Rows("folders", c.Need("columns"), path));
        }

        private object NewFolder(Call c)
        {
            var body = (JObject)c.Json;
            string parentId = c["folder_id"] ?? (string)body["folder_id"];
            JObject parent = c.Account.Folder(parentId);
            string title = (string)body["title"];
            if (string.IsNullOrEmpty(title) || c.Account.Subfolders(parentId).Any(f => (string)f["title"] == title))
                throw new ServerError("FLD-0012", "A folder named %s already exists below %s.", title ?? "", parentId);
            string drivePath = c.Account.DrivePathOf(parentId);
            if (drivePath != null)
            {
                string path = Account.Child(drivePath, title);
                System.IO.Directory.CreateDirectory(c.Account.DiskPath(path));
                return Data(c.Account.DriveFolderId(path));
            }
            string id = c.Account.NewId();
            c.Account.AddFolder(id, parentId, title, (string)body["module"] ?? (string)parent["module"], (int?)body["type"] ?? 1);
            return Data(id);
        }

        private static bool ClearFolder(Account account, string id)
        {
            try
            {
                account.Folder(id);
            }
            catch (ServerError)
            {
                return false;
            }
            foreach (string itemId in account.Items.Where(i => (string)i.Value["folder_id"] == id).Select(i => i.Key).ToList())
                account.Items.Remove(itemId);
            string path = account.DrivePathOf(id);
            if (path != null)
            {
                foreach (string file in System.IO.Directory.GetFiles(account.DiskPath(path)))
                    System.IO.File.Delete(file);
            }
            return true;
        }

        private static bool DeleteFolder(Account account, string id)
        {
            string path = account.DrivePathOf(id);
            if (path != null && path != "/" && System.IO.Directory.Exists(account.DiskPath(path)))
            {
                System.IO.Directory.Delete(account.DiskPath(path), true);
                return true;
            }
            JObject folder;
            if (!account.Folders.TryGetValue(id, out folder) || (string)folder["module"] == "system" || id == Account.DriveRootId)
                return false;
            foreach (JObject child in account.Folders.Values.Where(f => (string)f["folder_id"] == id).ToList())
                DeleteFolder(account, (string)child["id"]);
            ClearFolder(account, id);
            account.Folders.Remove(id);
            return true;
        }

        private static bool Glob(string pattern, string text)
        {
            string regex = "^" + Regex.Escape(pattern ?? "*").Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return text != null && Regex.IsMatch(text, regex, RegexOptions.IgnoreCase);
        }

        // ---- stored objects (contacts, tasks, appointments, mails) ----

        private static JObject Store(Account account, JObject item, string folderId, string module)
        {
            folderId = folderId ?? (string)item["folder_id"];
            JObject folder = account.Folder(folderId);
            if ((string)folder["module"] != module)
                throw new ServerError("FLD-0003", "Folder %s does not hold %s objects.", folderId, module);
            string id = account.NewId();
            item["id"] = id;
            item["folder_id"] = folderId;
            item["created_by"] = account.UserId;
            item["modified_by"] = account.UserId;
            item["creation_date"] = Now;
            item["last_modified"] = Now;
            account.Items[id] = item;
            return item;
        }

        private static JObject Item(Account account, string id, string folderId)
        {
            if (folderId == "6" && account.Server.Accounts.Any(a => a.User["id"].ToString() == id))
                return account.Server.Accounts.First(a => a.User["id"].ToString() == id).User;
            JObject item;
            if (id == null || !account.Items.TryGetValue(id, out item) || (string)item["folder_id"] != folderId)
                throw new ServerError("OBJ-0001", "Object %s not found in folder %s.", id ?? "", folderId ?? "");
            return item;
        }

        private static void Merge(JObject target, JObject changes, Account account)
        {
            foreach (var property in changes.Properties().Where(p => p.Name != "id"))
                target[property.Name] = property.Value.DeepClone();
            if (account != null)
            {
                target["last_modified"] = Now;
                target["modified_by"] = account.UserId;
            }
        }

        private static string SaveContact(Call c, JObject existing)
        {
            JObject contact = null;
            Tuple<string, string, byte[]> image = null;
            if (c.Request.HttpMethod == "POST")
            {
                foreach (var part in c.Parts())
                {
                    if (part.Item2 != null)
                        image = part;
                    else if (part.Item1 == "json")
                        contact = JObject.Parse(Encoding.UTF8.GetString(part.Item3));
                }
            }
            else
            {
                contact = (JObject)c.Json;
            }
            if (contact == null)
                throw new ServerError("CON-0100", "No contact data sent.");
            if (existing == null)
                existing = Store(c.Account, contact, c["folder"], "contacts");
            else
                Merge(existing, contact, c.Account);
            if (image != null)
            {
                string id = (string)existing["id"];
                c.Account.Images[id] = Tuple.Create(System.Web.MimeMapping.GetMimeMapping(image.Item2), image.Item3);
                existing["image1_url"] = "/ajax/image/contact/picture?folder=" + existing["folder_id"] + "&id=" + id;
                existing["number_of_images"] = 1;
            }
            return (string)existing["id"];
        }

        private object DeleteContacts(Call c)
        {
            JToken body = c.Json;
            foreach (JObject entry in body is JArray ? body.Children<JObject>().ToArray() : new[] { (JObject)body })
            {
                Item(c.Account, (string)entry["id"], (string)entry["folder"]);
                c.Account.Items.Remove((string)entry["id"]);
                c.Account.Images.Remove((string)entry["id"]);
            }
            return Data(new JArray());
        }

        private static object Picture(Call c)
        {
            Tuple<string, byte[]> image;
            if (c["id"] == null || !c.Account.Images.TryGetValue(c["id"], out image))
                return new HttpAnswer { Status = 404, Body = new byte[0] };
            return new HttpAnswer { Body = image.Item2, ContentType = image.Item1 };
        }

        // ---- mail ----

        private object ImportMails(Call c)
        {
            string folder = c.Need("folder");
            int flags = c["flags"] != null ? int.Parse(c["flags"]) : 0;
            var result = new JArray();
            foreach (var part in c.Parts().Where(p => p.Item2 != null))
            {
                JObject mail = ParseMessage(Encoding.UTF8.GetString(part.Item3));
                mail["flags"] = flags;
                result.Add(Deliver(c.Account, mail, folder, true));
            }
            return Data(result);
        }

        /// <summary>Stores a mail; mails arriving in the inbox pass the user's filter rules first.</summary>
        private static JObject Deliver(Account account, JObject mail, string folder, bool filter)
        {
            // Filter rules run here only when a mail is imported into, or delivered locally to,
            // the inbox, and they run in this process. On the real server the rules live as a
            // Sieve script on the mail server, which applies them to all incoming mail.
            if (filter && folder == (string)account.Config["modules"]["mail"]["defaultFolder"]["inbox"])
            {
                foreach (JObject rule in account.FilterRules.Where(r => (bool?)r["active"] != false).OrderBy(r => (int)r["position"]))
                {
                    if (rule["test"] == null || !Matches((JObject)rule["test"], mail))
                        continue;
                    foreach (JObject command in (rule["actioncmds"] ?? new JArray()).Children<JObject>())
                    {
                        switch ((string)command["id"])
                        {
                            case "move": folder = (string)command["into"]; break;
                            case "addflags": mail["user_flags"] = command["flags"]; break;
                            case "discard": return new JObject { ["folder_id"] = folder, ["Error"] = "discarded by rule " + rule["rulename"] };
                        }
                    }
                    if ((rule["actioncmds"] ?? new JArray()).Any(a => (string)a["id"] == "stop"))
                        break;
                }
            }
            mail["flag_seen"] = ((int?)mail["flags"] & 32) != 0;
            mail["account_name"] = "E-Mail";
            Store(account, mail, folder, "mail");
            return new JObject { ["folder_id"] = folder, ["id"] = mail["id"] };
        }

        private static bool Matches(JObject test, JObject mail)
        {
            switch ((string)test["id"])
            {
                case "true": return true;
                case "not": return !Matches((JObject)test["test"], mail);
                case "allof": return test["tests"].Children<JObject>().All(t => Matches(t, mail));
                case "anyof": return test["tests"].Children<JObject>().Any(t => Matches(t, mail));
                // Every size test is treated as "over" because the test's comparison field is
                // never read. The filter config still offers "under", and Sieve's size test also
                // supports :under, so an "under" rule acts here as its opposite. A null mail or
                // test size gives false.
                case "size": return (long?)mail["size"] > (long?)test["size"];
                case "header":
                case "address":
                case "envelope":
                    var texts = (test["headers"] ?? new JArray()).Select(h => HeaderText(mail, ((string)h).ToLowerInvariant())).ToList();
                    var values = (test["values"] ?? new JArray()).Select(v => (string)v).ToList();
                    string comparison = (string)test["comparison"] ?? "contains";
                    return texts.Any(t => values.Any(v => Compare(comparison, t, v)));
                default: return false;
            }
        }

        private static string HeaderText(JObject mail, string header)
        {
            JToken value = mail[header] ?? (mail["headers"] != null ? mail["headers"][header] : null);
            if (value is JArray)
                return string.Join(", ", value.Select(a => a is JArray ? string.Join(" ", a.Select(x => (string)x)) : (string)a));
            return value == null ? "" : (string)value;
        }

        private static bool Compare(string comparison, string text, string value)
        {
            switch (comparison)
            {
                case "is": return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
                case "matches": return Glob(value, text);
                case "regex": return Regex.IsMatch(text, value);
                case "startswith": return text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case "endswith": return text.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                default: return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>Reads the headers and text of an RFC 822 message.</summary>
        private static JObject ParseMessage(string message)
        {
            // The message is split at the first blank line, and everything after it becomes one
            // text/plain attachment, with later blank lines rejoined. Unlike a real mail server,
            // this stub does no MIME decoding, so multipart bodies, transfer encodings and
            // encoded-word headers stay raw text, and "attachment" is always false.
            string[] halves = Regex.Split(message.Replace("\r\n", "\n"), "\n\n");
            var headers = new JObject();
            string last = null;
            foreach (string line in halves[0].Split('\n'))
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && last != null)
                {
                    headers[last] = (string)headers[last] + " " + line.Trim();
                }
                else if (line.Contains(":"))
                {
                    last = line.Substring(0, line.IndexOf(':')).Trim().ToLowerInvariant();
                    headers[last] = line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }
            DateTime date;
            long sent = DateTime.TryParse(((string)headers["date"] ?? "").Split('(')[0].Trim(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out date) ? Account.Ms(date) : Now;
            return new JObject
            {
                ["from"] = Addresses((string)headers["from"]), ["to"] = Addresses((string)headers["to"]), ["cc"] = Addresses((string)headers["cc"]),
                ["subject"] = (string)headers["subject"] ?? "", ["size"] = Encoding.UTF8.GetByteCount(message),
                ["sent_date"] = sent, ["received_date"] = Now, ["attachment"] = false, ["headers"] = headers,
                ["attachments"] = new JArray(new JObject { ["content_type"] = "text/plain", ["content"] = string.Join("\n\n", halves.Skip(1)) })
            };
        }

        private static JArray Addresses(string header)
        {
            var result = new JArray();
            foreach (string entry in (header ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match match = Regex.Match(entry, "^\\s*\"?([^\"<]*?)\"?\\s*<([^>]+)>\\s*$");
                result.Add(match.Success ? new JArray(match.Groups[1].Value, match.Groups[2].Value) : new JArray(null, entry.Trim()));
            }
            return result;
        }

        private static object GetMail(Call c)
        {
            JObject mail = Item(c.Account, c.Need("id"), c.Need("folder"));
            if (c["unseen"] == null || !bool.Parse(c["unseen"]))
            {
                mail["flags"] = ((int?)mail["flags"] ?? 0) | 32;
                mail["flag_seen"] = true;
            }
            return Data(mail);
        }

        private static object AllMails(Call c)
        {
            string folder = c["folder"] ?? "default0/INBOX";
            IEnumerable<JObject> mails = c.Account.Items.Values.Where(m => (string)m["folder_id"] == folder);
            if (c["unseen"] == "true")
                mails = mails.Where(m => ((int?)m["flags"] & 32) == 0);
            if (c["sort"] != null)
            {
                string field = Account.ColumnName("mail", c["sort"]) ?? "received_date";
                mails = mails.OrderBy(m => m[field] == null ? "" : m[field].Type == JTokenType.Integer ? ((long)m[field]).ToString("D20") : m[field].ToString(), StringComparer.OrdinalIgnoreCase);
                if (c["order"] == "desc")
                    mails = mails.Reverse();
            }
            if (c["limit"] != null)
            {
                int[] limit = c["limit"].Split(',').Select(int.Parse).ToArray();
                mails = limit.Length == 1 ? mails.Take(limit[0]) : mails.Skip(limit[0]).Take(limit[1] - limit[0]);
            }
            return Data(Account.Rows("mail", c.Need("columns"), mails.ToList()));
        }

        private object NewMail(Call c)
        {
            var part = c.Parts().FirstOrDefault(p => p.Item1 == "json_0");
            if (part == null)
                throw new ServerError("MSG-0001", "No mail data sent.");
            JObject mail = JObject.Parse(Encoding.UTF8.GetString(part.Item3));
            if (mail["from"] == null || !mail["from"].HasValues)
                mail["from"] = new JArray { new JArray(c.Account.User["display_name"], c.Account.User["email1"]) };
            mail["sent_date"] = Now;
            mail["received_date"] = Now;
            mail["flags"] = 32;
            // Sending only places copies in the inboxes of local accounts whose email1 matches a
            // to, cc or bcc address, ignoring case. Nothing goes out over SMTP as it would on the
            // real server. An address with no local account is dropped silently, and a copy
            // addressed to the sender is skipped, because the sender already gets the mail in
            // Sent.
            foreach (JToken to in (mail["to"] ?? new JArray()).Concat(mail["cc"] ?? new JArray()).Concat(mail["bcc"] ?? new JArray()))
            {
                string address = to is JArray ? (string)to.Last : (string)to;
                Account recipient = accounts.Values.FirstOrDefault(a => string.Equals((string)a.User["email1"], address, StringComparison.OrdinalIgnoreCase));
                if (recipient != null && recipient != c.Account)
                {
                    var copy = (JObject)mail.DeepClone();
                    copy["flags"] = 0;
                    Deliver(recipient, copy, "default0/INBOX", true);
                }
            }
            return Data(Deliver(c.Account, mail, "default0/Sent", false));
        }

        // ---- mail filter ----

        private const string FilterConfig = "{\"tests\":[{\"test\":\"header\",\"comparison\":[\"is\",\"contains\",\"matches\",\"regex\",\"startswith\",\"endswith\"]},{\"test\":\"address\",\"comparison\":[\"is\",\"contains\",\"matches\"]},{\"test\":\"envelope\",\"comparison\":[\"is\",\"contains\",\"matches\"]},{\"test\":\"size\",\"comparison\":[\"over\",\"under\"]},{\"test\":\"true\",\"comparison\":[]},{\"test\":\"not\",\"comparison\":[]},{\"test\":\"allof\",\"comparison\":[]},{\"test\":\"anyof\",\"comparison\":[]}],\"actioncommands\":[\"keep\",\"discard\",\"move\",\"addflags\",\"stop\"]}";

        private static JObject Rule(Account account, int id)
        {
            JObject rule = account.FilterRules.FirstOrDefault(r => (int)r["id"] == id);
            if (rule == null)
                throw new ServerError("MAIL_FILTER-0003", "No mail filter rule with id %s.", id);
            return rule;
        }

        private static object NewRule(Call c)
        {
            var rule = (JObject)c.Json;
            int id = c.Account.FilterRules.Select(r => (int)r["id"]).DefaultIfEmpty(-1).Max() + 1;
            rule["id"] = id;
            if (rule["position"] == null)
                rule["position"] = c.Account.FilterRules.Count;
            if (rule["active"] == null)
                rule["active"] = true;
            c.Account.FilterRules.Add(rule);
            return Data(id);
        }

        private static object ReorderRules(Call c)
        {
            int position = 0;
            foreach (JToken id in (JArray)c.Json)
                Rule(c.Account, (int)id)["position"] = position++;
            foreach (JObject rule in c.Account.FilterRules.Where(r => !((JArray)c.Json).Any(id => (int)id == (int)r["id"])).OrderBy(r => (int)r["position"]))
                rule["position"] = position++;
            return new JObject();
        }

        /// <summary>The rules as a Sieve script, as the mail server would store them.</summary>
        private static string Script(Account account)
        {
            var script = new StringBuilder("require [\"fileinto\",\"imap4flags\"];\n");
            foreach (JObject rule in account.FilterRules.OrderBy(r => (int)r["position"]))
            {
                script.AppendFormat("## Flag: |UniqueId:{0}|Rulename:{1}\n", rule["id"], rule["rulename"]);
                string actions = string.Join(" ", (rule["actioncmds"] ?? new JArray()).Select(a =>
                    (string)a["id"] == "move" ? "fileinto \"" + a["into"] + "\";" : (string)a["id"] == "addflags" ? "addflag " + a["flags"].ToString(Newtonsoft.Json.Formatting.None) + ";" : (string)a["id"] + ";"));
                script.AppendFormat("{0}if {1} {{ {2} }}\n", (bool?)rule["active"] == false ? "#" : "", SieveTest(rule["test"] as JObject), actions);
            }
            return script.ToString();
        }

        private static string SieveTest(JObject test)
        {
            if (test == null)
                return "true";
            switch ((string)test["id"])
            {
                case "allof":
                case "anyof": return test["id"] + " (" + string.Join(", ", test["tests"].Children<JObject>().Select(SieveTest)) + ")";
                case "not": return "not " + SieveTest((JObject)test["test"]);
                case "header":
                case "address":
                case "envelope": return test["id"] + " :" + (test["comparison"] ?? "contains") + " " + (test["headers"] ?? new JArray()).ToString(Newtonsoft.Json.Formatting.None) + " " + (test["values"] ?? new JArray()).ToString(Newtonsoft.Json.Formatting.None);
                default: return (string)test["id"];
            }
        }

        // ---- password ----

        private object ChangePassword(Call c)
        {
            var body = (JObject)c.Json;
            if ((string)body["old_password"] != c.Account.Password)
                throw new ServerError("PWD-0001", "The current password is wrong.");
            if (string.IsNullOrEmpty((string)body["new_password"]))
                throw new ServerError("PWD-0002", "The new password must not be empty.");
            c.Account.Password = (string)body["new_password"];
            return Data(new JObject());
        }

        // ---- iCal and vCard import ----

        private static List<Dictionary<string, string>> Components(string text, string kind)
        {
            var result = new List<Dictionary<string, string>>();
            Dictionary<string, string> current = null;
            string unfolded = Regex.Replace(text.Replace("\r\n", "\n"), "\n[ \t]", "");
            foreach (string line in unfolded.Split('\n'))
            {
                if (line.Trim() == "BEGIN:" + kind)
                {
                    current = new Dictionary<string, string>();
                }
                else if (line.Trim() == "END:" + kind && current != null)
                {
                    result.Add(current);
                    current = null;
                }
                else if (current != null && line.Contains(":"))
                {
                    string name = line.Substring(0, line.IndexOf(':')).Split(';')[0].ToUpperInvariant();
                    // Only the first line of each property name is kept, and parameters such as
                    // TYPE are cut off at the semicolon. A card with several EMAIL or TEL lines,
                    // or an event with several ATTENDEE lines, therefore yields just the first one
                    // here, where a real importer keeps them all.
                    if (!current.ContainsKey(name))
                        current[name] = line.Substring(line.IndexOf(':') + 1).Replace("\\n", "\n").Replace("\\,", ",").Replace("\\;", ";");
                }
            }
            return result;
        }

        private static long? ICalDate(Dictionary<string, string> entry, string name)
        {
            string value;
            if (!entry.TryGetValue(name, out value))
                return null;
            DateTime date;
            string[] formats = { "yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss", "yyyyMMdd" };
            return DateTime.TryParseExact(value, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out date) ? Account.Ms(date) : (long?)null;
        }

        private object ImportICal(Call c)
        {
            string folderId = c.Need("folder");
            string module = (string)c.Account.Folder(folderId)["module"];
            var result = new JArray();
            foreach (var part in c.Parts().Where(p => p.Item2 != null))
            {
                string text = Encoding.UTF8.GetString(part.Item3);
                foreach (var entry in Components(text, module == "tasks" ? "VTODO" : "VEVENT"))
                {
                    var item = new JObject { ["title"] = entry.ContainsKey("SUMMARY") ? entry["SUMMARY"] : "", ["note"] = entry.ContainsKey("DESCRIPTION") ? entry["DESCRIPTION"] : null };
                    item["start_date"] = ICalDate(entry, "DTSTART");
                    item["end_date"] = ICalDate(entry, module == "tasks" ? "DUE" : "DTEND");
                    if (c["ignoreUIDs"] != "true" && entry.ContainsKey("UID"))
                        item["uid"] = entry["UID"];
                    if (c["removeParticipants"] != "true" && entry.ContainsKey("ATTENDEE"))
                        item["participants"] = new JArray(entry["ATTENDEE"]);
                    Store(c.Account, item, folderId, module);
                    result.Add(new JObject { ["folder_id"] = folderId, ["id"] = item["id"] });
                }
            }
            return Data(result);
        }

        private object ImportVCard(Call c)
        {
            string folderId = c.Need("folder");
            var result = new JArray();
            foreach (var part in c.Parts().Where(p => p.Item2 != null))
            {
                foreach (var card in Components(Encoding.UTF8.GetString(part.Item3), "VCARD"))
                {
                    string[] n = (card.ContainsKey("N") ? card["N"] : "").Split(';');
                    var contact = new JObject
                    {
                        ["display_name"] = card.ContainsKey("FN") ? card["FN"] : string.Join(" ", n.Skip(1).Take(1).Concat(n.Take(1))).Trim(),
                        ["last_name"] = n[0], ["first_name"] = n.Length > 1 ? n[1] : null,
                        ["email1"] = card.ContainsKey("EMAIL") ? card["EMAIL"] : null, ["company"] = card.ContainsKey("ORG") ? card["ORG"] : null,
                        ["telephone_business1"] = card.ContainsKey("TEL") ? card["TEL"] : null, ["uid"] = card.ContainsKey("UID") ? card["UID"] : null
                    };
                    Store(c.Account, contact, folderId, "contacts");
                    result.Add(new JObject { ["folder_id"] = folderId, ["id"] = contact["id"] });
                }
            }
            return Data(result);
        }

        // ---- UUID resolver ----

        private object ResolveIds(Call c)
        {
            var body = (JObject)c.Json;
            Account account = Authenticate((string)body["user"], (string)body["password"]);
            if (account != c.Account)
                throw new ServerError("USM-0002", "The user %s does not own this session.", (string)body["user"]);
            JObject folder = account.Folders.Values.FirstOrDefault(f => (string)f["uid"] == (string)body["folder_uuid"]);
            if (folder == null)
                throw new ServerError("USM-0001", "No folder with the UUID %s.", (string)body["folder_uuid"] ?? "");
            var ids = new JObject();
            foreach (string uuid in (body["object_uuids"] ?? new JArray()).Select(u => (string)u))
            {
                JObject item = account.Items.Values.FirstOrDefault(i => (string)i["folder_id"] == (string)folder["id"] && (string)i["uid"] == uuid);
                if (item != null)
                    ids[uuid] = (string)item["id"];
            }
            return new JObject { ["data"] = new JObject { ["folder_id"] = folder["id"], ["objectids"] = ids }, ["status"] = 200 };
        }
    }
}
