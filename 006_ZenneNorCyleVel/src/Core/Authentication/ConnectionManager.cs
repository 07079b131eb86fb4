/*
 * Keeps a lock-guarded map from accounts to executors and creates, finds, removes and lists them.
 * Lookups do not rely on the dictionary key. They search stored accounts for one with the same
 * RemoteServer and the same Username and Password on its CredentialAuthenticationHandler, so two
 * Account objects with equal server and credentials resolve to the same executor. GetExecutor
 * first reads Globals.RemoteCapabilities for the account's Id to learn whether the server allows
 * several folders in long polling, and logs which way it goes. Both branches then use that
 * credential match, and a miss throws KeyNotFoundException or returns null depending on
 * throwException. Every public method takes the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;

namespace ZenneNor.CyleVel.Core.Authentication
{
    class ConnectionManager : IConnectionManager
    {
        private readonly Dictionary<Account, Executor> executors = new Dictionary<Account, Executor>();
        private readonly object locker = new object();

        public Executor GetExecutor(Account account, bool throwException = true)
        {
            lock (locker)
            {
                Logger.Verbose("Checking if server allows multiple folders for longpolling");

                // Check if a setting exists for this account.
                bool multipleFolders = false;
                // Settings stays null when capabilities are missing, when the account or its Id is
                // empty, or when the lookup throws; each of these leads to the
                // one-session-per-root-folder path.
                IRemoteSettings settings = null;
                try
                {
                    if (Globals.RemoteCapabilities != null && Globals.RemoteCapabilities.Count > 0 && account != null && !string.IsNullOrEmpty(account.Id))
                        settings = Globals.RemoteCapabilities.TryGetValue(account.Id, out IRemoteSettings setting) ? setting : null;
                }
                catch (Exception ex)
                {
                    Logger.Error("Error getting existing remote capabilities (GetExecutor): {0}", ex.Message);
                    Logger.Verbose(ex.StackTrace);
                    Logger.Verbose(Globals.RemoteCapabilities != null ? "Remote capabilities not null" : "Remote capabilities null");
                    if (Globals.RemoteCapabilities != null)
                        Logger.Verbose("Remote capabilities count: {0}", Globals.RemoteCapabilities.Count.ToString());
                    Logger.Verbose(account != null ? "Folder mapping not null" : "Folder mapping null");
                    if (account != null)
                        Logger.Verbose(!string.IsNullOrEmpty(account.Id) ? "Folder mapping link id not null or empty" : "Folder mapping link id null or empty");
                }

                if (settings != null)
                {
                    try
                    {
                        multipleFolders = settings.CanMultipleFolderLongPolling;
                    }
                    catch (ArgumentNullException)
                    {
                        // An ArgumentNullException from reading the capability is treated as no
                        // support for multiple folders.
                        multipleFolders = false;
                        // ignore
                    }
                }
                else
                {
                    Logger.Verbose("Settings not found, using one session per rootfolder");
                }

                if (multipleFolders)
                {
                    Logger.Verbose("Server allows multiple folders for longpolling");
                    // only one executor
                    var loginHandler = account.AuthenticationHandler as CredentialAuthenticationHandler;

                    var key = executors.Keys.FirstOrDefault(
                        key1 => key1.RemoteServer == account.RemoteServer &&
                                (key1.AuthenticationHandler as CredentialAuthenticationHandler).Username ==
                                loginHandler.Username &&
                                (key1.AuthenticationHandler as CredentialAuthenticationHandler).Password ==
                                loginHandler.Password);
                    // The key is null when no stored account matches both server and credentials.
                    if (key != null && executors.ContainsKey(key))
                    {
                        return executors[key];
                    }

                    if (throwException)
                        throw new KeyNotFoundException(string.Format("No executor found for URL \"{0}\"", account.RemoteServer));
                    return null;
                }

                Logger.Verbose("Server does not allow multiple folders for longpolling");
                // Any exception from the lookup, including one thrown inside the comparison, is
                // swallowed so that it is reported like a miss below.
                try
                {
                    // ExecutorExists takes the same lock, and a C# lock is re-entrant for the
                    // thread that holds it, so this nested call does not block.
                    if (ExecutorExists(account))
                    {
                        var loginHandler = account.AuthenticationHandler as CredentialAuthenticationHandler;
                        var executor = executors.First(
                            p =>
                                p.Key.RemoteServer == account.RemoteServer &&
                                (p.Key.AuthenticationHandler as CredentialAuthenticationHandler).Username ==
                                loginHandler.Username &&
                                (p.Key.AuthenticationHandler as CredentialAuthenticationHandler).Password ==
                                loginHandler.Password).Value;

                        return executor;
                    }
                }
                catch (Exception)
                {
                    // continue
                }

                if (throwException)
                    throw new KeyNotFoundException(string.Format("No executor found for URL \"{0}\"", account.RemoteServer));
                return null;
            }
        }

        public bool ExecutorExists(Account account)
        {
            lock (locker)
            {
                var loginHandler = account?.AuthenticationHandler as CredentialAuthenticationHandler;
                return executors.Keys.Any(key => key.RemoteServer == account.RemoteServer &&
                                                 (key.AuthenticationHandler as CredentialAuthenticationHandler)
                                                 .Username ==
                                                 loginHandler.Username &&
                                                 (key.AuthenticationHandler as CredentialAuthenticationHandler)
                                                 .Password ==
                                                 loginHandler.Password);
            }
        }

        public Executor CreateConnectionForAccount(Account account)
        {
            lock (locker)
            {
                // Timeout and ReadWriteTimeout of 1800000 ms are 30 minutes each. Credentials are
                // not set here; the credential handler copies them into Settings before logging
                // in.
                var executor = new Executor(new ConnectionSettings(account.RemoteServer, null, null)
                {
                    ForceHTTP10 = false,
                    Proxy = WebProxyFactory.GetProxy(),
                    Timeout = 1800000,
                    ReadWriteTimeout = 1800000
                });
                // Dictionary.Add throws ArgumentException when an equal Account key is already
                // stored, while ExecutorExists checks server and credentials rather than key
                // equality.
                executors.Add(account, executor);
                return executor;
            }
        }

        public bool RemoveExecutor(Executor executor)
        {
            lock (locker)
            {
                // Returning right after Remove ends the enumeration, so the map is not changed
                // while it is still being iterated. Only the first entry holding the executor is
                // removed.
                foreach (var keyValue in executors)
                    if (keyValue.Value == executor)
                        return executors.Remove(keyValue.Key);
                return false;
            }
        }

        public Executor[] GetConnectedExecutors()
        {
            lock (locker)
            {
                var list = new List<Executor>();
                // An executor counts as connected once Settings.SessionId is non-empty, which the
                // credential handler sets after a successful login.
                foreach (var keyValuePair in executors)
                    if (!string.IsNullOrEmpty(keyValuePair.Value.Settings.SessionId))
                        list.Add(keyValuePair.Value);
                return list.ToArray();
            }
        }

        public Executor[] GetAllExecutors()
        {
            lock (locker)
            {
                // ToArray copies the values, so callers can iterate the result outside the lock.
                return executors.Values.ToArray();
            }
        }
    }
}
