/*
 * Stand-in for the groupware server's AJAX interface (the server the 004 library is a client of).
 * Command line: --port N (required), --data DIR (Drive files and uploads, default ./groupware-data),
 * --users FILE (lines "login:password[:display name[:email[:group,group[:TOTP secret[:capability,capability]]]]]",
 * the capabilities added to the defaults, e.g. invite_users_and_groups), --user login:password
 * (repeatable), --quota BYTES (Drive storage limit), --server-version V (reported as serverVersion). Listens on 127.0.0.1 only, until Ctrl+C.
 * Files read from DIR: updates/ (update.xml and the packages it names, served at /ajax/updater/ and
 * /ajax/drive/client/windows/v1/) and jslob/ID.json (the stored settings tree of ID; slashes in ID are folders).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZenneNor.GroupwareServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new ServerOptions();
            var userLines = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": options.Port = int.Parse(value); break;
                    case "--data": options.DataFolder = value; break;
                    case "--users": userLines.AddRange(File.ReadAllLines(value)); break;
                    case "--user": userLines.Add(value); break;
                    case "--quota": options.QuotaLimit = long.Parse(value); break;
                    case "--server-version": options.ServerVersion = value; break;
                    default: return Usage();
                }
            }
            if (options.Port <= 0 || userLines.Count == 0)
                return Usage();
            foreach (string line in userLines)
            {
                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                    options.Users.Add(line.Trim());
            }

            var server = new Server(options);
            server.Start();
            Console.WriteLine("Groupware server listening on {0}, data folder {1}, users: {2}", server.BaseUrl, Path.GetFullPath(options.DataFolder), string.Join(", ", server.UserLogins));
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("Usage: GroupwareServer --port N [--data DIR] (--users FILE | --user login:password)... [--quota BYTES] [--server-version V]");
            return 2;
        }
    }
}
