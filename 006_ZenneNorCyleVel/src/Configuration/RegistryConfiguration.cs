/*
 * Keeps no state besides the two crypts: each getter and setter opens the registry anew, so every
 * call sees what was written last and nothing is cached. Keys are opened through OpenKey, which
 * creates missing keys on the way, so reads that must not leave empty keys behind test KeyExists
 * first. Accounts are rebuilt from their sub keys on each request, with their authentication
 * handler and folder mappings read from nested keys. Secrets pass through Encrypt and Decrypt,
 * whose crypt depends on the DPMode flag stored at the moment of the call.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Win32;
    using Org.BouncyCastle.Bcpg.OpenPgp;
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Legal;

    /// <summary>
    /// Configuration of CyleVel, stored in the registry of the current user (HKCU\Software\ZenneNor\CyleVel).
    /// Accounts are stored under Accounts\&lt;id&gt; with their folder mappings under FolderMappings\&lt;id&gt;;
    /// the properties of the authentication handler marked with <see cref="AutoConfigProperty"/> are stored
    /// under AuthenticationHandler, encrypted when marked so (with the given crypt in DP mode, else with <see cref="AESCrypt"/>).
    /// </summary>
    public class RegistryConfiguration : IConfiguration
    {
        #region Names

        /// <summary>
        /// Root of every key below; all helpers except the AutoStart property build their paths
        /// under it.
        /// </summary>
        private const string RegistryPath = @"Software\ZenneNor\CyleVel";
        /// <summary>
        /// Read and written only by AutoStart, with the application name as the value name.
        /// </summary>
        private const string AutoStartPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AccountsKey = "Accounts";
        private const string FolderMappingsKey = "FolderMappings";
        private const string AuthenticationHandlerKey = "AuthenticationHandler";
        private const string AuthenticationHandlerTypeValue = "AuthenticationHandlerType";
        private const string LegalKey = "Legal";
        private const string ActiveAccountsKey = "ActiveAccounts";
        private const string UpdatesKey = "Updates";
        private const string HiddenMenuEntriesKey = "HiddenMenuEntries";
        /// <summary>
        /// Binary value of an account key holding the encoded key ring.
        /// </summary>
        private const string KeyRingValue = "KeyRing";
        /// <summary>
        /// Passed as the password to both crypts on every encryption and decryption, so values
        /// stored under one password are not readable with another; Decrypt then reports them as
        /// empty.
        /// </summary>
        private const string CryptPassword = "ZenneNor.CyleVel";

        #endregion

        private readonly ICrypt crypt;
        /// <summary>
        /// Used for writing and reading whenever DPMode is false.
        /// </summary>
        private readonly ICrypt legacyCrypt = new AESCrypt();

        /// <summary>
        /// Creates the configuration; the registry key is created if it does not exist.
        /// </summary>
        /// <param name="crypt">The crypt used in DP mode (DPAPI)</param>
        public RegistryConfiguration(ICrypt crypt)
        {
            // Creating and disposing the root key at once makes sure it exists before any
            // OpenSubKey based test such as KeyExists runs.
            this.crypt = crypt;
            using (Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
            }
        }

        #region Registry helpers

        private static RegistryKey OpenKey(string subKey = null)
        {
            // CreateSubKey opens the key if present and otherwise creates it with all missing
            // parents, so callers always get a writable key, which they own and must dispose; a
            // null subKey opens the root.
            return Registry.CurrentUser.CreateSubKey(subKey == null ? RegistryPath : RegistryPath + @"\" + subKey);
        }

        private static string AccountPath(string accountId)
        {
            return AccountsKey + @"\" + accountId;
        }

        private static bool KeyExists(string subKey)
        {
            // OpenSubKey returns null for a missing key and creates nothing, unlike OpenKey.
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath + @"\" + subKey))
            {
                return key != null;
            }
        }

        private static void DeleteKey(string subKey)
        {
            // DeleteSubKeyTree removes the key with all its sub keys; false suppresses the
            // exception for a missing key, so deleting twice is harmless.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath + @"\" + subKey, false);
        }

        private static string[] GetSubKeyNames(string subKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath + @"\" + subKey))
            {
                // A missing key yields an empty array, so callers iterate nothing instead of
                // creating the key.
                return key == null ? new string[0] : key.GetSubKeyNames();
            }
        }

        private static string GetString(RegistryKey key, string name, string defaultValue)
        {
            // GetValue returns null for a missing value; any stored kind is turned into text, e.g.
            // a DWord 1 becomes "1".
            var value = key.GetValue(name);
            return value == null ? defaultValue : value.ToString();
        }

        private static bool GetBool(RegistryKey key, string name, bool defaultValue)
        {
            var value = key.GetValue(name);
            // SetBool stores booleans as DWord 1 or 0; Convert.ToBoolean maps any non-zero integer
            // to true.
            return value == null ? defaultValue : Convert.ToBoolean(value);
        }

        private static int GetInt(RegistryKey key, string name, int defaultValue)
        {
            var value = key.GetValue(name);
            return value == null ? defaultValue : Convert.ToInt32(value);
        }

        private static void SetString(RegistryKey key, string name, string value)
        {
            // Null is stored as an empty string, so a value written as null reads back as ""
            // rather than the getter's default; e.g. an account saved without DisplayName gets ""
            // on the next ReadAccount, not null.
            key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        private static void SetBool(RegistryKey key, string name, bool value)
        {
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        private static void SetInt(RegistryKey key, string name, int value)
        {
            key.SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Each of these overloads opens the root key, reads or writes one value and disposes the
        /// key, so every property access costs one open.
        /// </summary>
        private string GetString(string name, string defaultValue)
        {
            using (var key = OpenKey())
            {
                return GetString(key, name, defaultValue);
            }
        }

        private void SetString(string name, string value)
        {
            using (var key = OpenKey())
            {
                SetString(key, name, value);
            }
        }

        private bool GetBool(string name, bool defaultValue)
        {
            using (var key = OpenKey())
            {
                return GetBool(key, name, defaultValue);
            }
        }

        private void SetBool(string name, bool value)
        {
            using (var key = OpenKey())
            {
                SetBool(key, name, value);
            }
        }

        private int GetInt(string name, int defaultValue)
        {
            using (var key = OpenKey())
            {
                return GetInt(key, name, defaultValue);
            }
        }

        private void SetInt(string name, int value)
        {
            using (var key = OpenKey())
            {
                SetInt(key, name, value);
            }
        }

        /// <summary>
        /// The crypt for secrets: DPAPI in DP mode, the legacy AES crypt otherwise.
        /// </summary>
        private ICrypt CurrentCrypt
        {
            // Chosen per call from the stored flag: values written while DPMode was false were
            // encrypted with the AES crypt and are only read back correctly while it still is.
            get { return DPMode ? crypt : legacyCrypt; }
        }

        private string Encrypt(string text)
        {
            // Null or empty text is stored as empty without encryption, so a later Decrypt sees an
            // empty value.
            return string.IsNullOrEmpty(text) ? string.Empty : CurrentCrypt.EncryptString(text, CryptPassword);
        }

        private string Decrypt(string text)
        {
            try
            {
                // DPCrypt already returns empty for empty input; any exception from the crypt,
                // such as a value written under the other mode, is logged and turned into an empty
                // string, so callers never see the failure.
                return CurrentCrypt.DecryptString(text, CryptPassword);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to decrypt a configuration value: {0}", e.Message);
                return string.Empty;
            }
        }

        #endregion

        #region Authentication handler

        private static IEnumerable<PropertyInfo> GetAutoConfigProperties(Type handlerType)
        {
            // Only public properties carrying AutoConfigProperty are persisted, and the same set,
            // keyed by property name, is used for writing and reading.
            return handlerType.GetProperties().Where(p => p.GetCustomAttribute<AutoConfigProperty>() != null);
        }

        private void WriteAuthenticationHandler(string path, AbstractAuthenticationHandler handler)
        {
            // The old handler key is removed first so values of a previous handler type, or of
            // properties no longer marked, do not linger; with a null handler no handler key
            // remains at all.
            DeleteKey(path + @"\" + AuthenticationHandlerKey);
            if (handler == null)
            {
                return;
            }

            using (var key = OpenKey(path + @"\" + AuthenticationHandlerKey))
            {
                // The full type name is what ReadAuthenticationHandler hands to the factory to
                // recreate the handler.
                SetString(key, AuthenticationHandlerTypeValue, handler.GetType().FullName);
                foreach (var property in GetAutoConfigProperties(handler.GetType()))
                {
                    // Non-string property values become null here and are therefore stored as
                    // empty strings.
                    var value = property.GetValue(handler) as string;
                    SetString(key, property.Name, property.GetCustomAttribute<AutoConfigProperty>().Encrypt ? Encrypt(value) : value);
                }
            }
        }

        private AbstractAuthenticationHandler ReadAuthenticationHandler(string path, bool withCrypt)
        {
            // Tested first because OpenKey would otherwise create an empty handler key on every
            // read.
            if (!KeyExists(path + @"\" + AuthenticationHandlerKey))
            {
                return null;
            }

            using (var key = OpenKey(path + @"\" + AuthenticationHandlerKey))
            {
                var typeName = GetString(key, AuthenticationHandlerTypeValue, null);
                if (string.IsNullOrEmpty(typeName))
                {
                    return null;
                }

                Type handlerType;
                try
                {
                    // A type name the factory cannot resolve is logged and gives no handler
                    // instead of an exception.
                    handlerType = AuthenticationHandlerFactory.GetHandlerType(typeName);
                }
                catch (TypeLoadException e)
                {
                    Logger.Error(e.Message);
                    return null;
                }

                var parameters = new List<KeyValuePair<string, object>>();
                foreach (var property in GetAutoConfigProperties(handlerType))
                {
                    var value = GetString(key, property.Name, null);
                    // With withCrypt false the stored cipher text is handed to the factory as is;
                    // a missing value stays null and is never decrypted.
                    if (value != null && withCrypt && property.GetCustomAttribute<AutoConfigProperty>().Encrypt)
                    {
                        value = Decrypt(value);
                    }
                    parameters.Add(new KeyValuePair<string, object>(property.Name, value));
                }

                try
                {
                    // The factory receives name-value pairs of the marked properties; any failure
                    // while building the handler is logged and returns null.
                    return AuthenticationHandlerFactory.CreateAuthenticationHandler(typeName, parameters.ToArray());
                }
                catch (Exception e)
                {
                    Logger.Error("Unable to create the authentication handler {0}: {1}", typeName, e.Message);
                    return null;
                }
            }
        }

        #endregion

        #region Accounts

        private void WriteAccount(Account account)
        {
            // The account key is created if absent, so adding and updating share this method and
            // each value is overwritten in place.
            var path = AccountPath(account.Id);
            using (var key = OpenKey(path))
            {
                SetString(key, "Id", account.Id);
                SetInt(key, "UserId", account.UserId);
                SetBool(key, "StandardAccount", account.StandardAccount);
                SetString(key, "StandardRemoteId", account.StandardRemoteId);
                SetString(key, "NavPaneGuid", account.NavPaneGuid);
                SetString(key, "MainFolderPath", account.MainFolderPath);
                SetBool(key, "IsPaused", account.IsPaused);
                SetBool(key, "PausedMissingDrive", account.PausedMissingDrive);
                SetString(key, "RemoteServer", account.RemoteServer);
                SetString(key, "DisplayName", account.DisplayName);
                SetString(key, "FirstName", account.FirstName);
                SetString(key, "LastName", account.LastName);
                SetString(key, "Email", account.Email);
                // A null key ring leaves any key ring stored earlier in place; only
                // SaveSecretKeyRingOfAccount with null removes it.
                if (account.KeyRing != null)
                {
                    key.SetValue(KeyRingValue, account.KeyRing.GetEncoded(), RegistryValueKind.Binary);
                }
            }

            // Called after the account key is disposed, since it opens its own key beneath the
            // account path.
            WriteAuthenticationHandler(path, account.AuthenticationHandler);

            // The whole mapping tree is deleted and rewritten, so mappings no longer in the
            // account's list vanish from the registry; a null list leaves the account with none.
            DeleteKey(path + @"\" + FolderMappingsKey);
            foreach (var mapping in account.FolderMappings ?? new List<FolderMapping>())
            {
                WriteAccountFolderMapping(account.Id, mapping);
            }
        }

        private Account ReadAccount(string accountId, bool withCrypt)
        {
            var path = AccountPath(accountId);
            // Tested before OpenKey so an unknown id returns null without creating an empty
            // account key.
            if (!KeyExists(path))
            {
                return null;
            }

            Account account;
            using (var key = OpenKey(path))
            {
                // Missing values fall back to defaults; UserId falls back to int.MinValue, which
                // AccountExists treats as no user id.
                account = new Account(accountId,
                    ReadKeyRing(key),
                    GetString(key, "NavPaneGuid", string.Empty),
                    GetInt(key, "UserId", int.MinValue),
                    GetBool(key, "StandardAccount", false),
                    ReadAuthenticationHandler(path, withCrypt),
                    GetString(key, "MainFolderPath", string.Empty),
                    GetBool(key, "IsPaused", false),
                    GetString(key, "RemoteServer", string.Empty),
                    GetString(key, "StandardRemoteId", string.Empty),
                    GetBool(key, "PausedMissingDrive", false))
                {
                    DisplayName = GetString(key, "DisplayName", null),
                    FirstName = GetString(key, "FirstName", null),
                    LastName = GetString(key, "LastName", null),
                    Email = GetString(key, "Email", null)
                };
            }

            // Read after the account key is disposed; the mappings come from the nested
            // FolderMappings key.
            account.FolderMappings = GetFolderMappingsOfAccount(accountId);
            return account;
        }

        private static PgpSecretKeyRing ReadKeyRing(RegistryKey key)
        {
            var bytes = key.GetValue(KeyRingValue) as byte[];
            // An absent or empty value means no key ring; bytes that cannot be decoded are logged
            // and also give null.
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            try
            {
                return new PgpSecretKeyRing(bytes);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to read the key ring: {0}", e.Message);
                return null;
            }
        }

        private void WriteAccountFolderMapping(string accountId, FolderMapping mapping)
        {
            // Stored beneath the account by mapping id; LinkID is written as the owning account's
            // id, whatever the mapping's own LinkID holds.
            using (var key = OpenKey(AccountPath(accountId) + @"\" + FolderMappingsKey + @"\" + mapping.Id))
            {
                SetString(key, "LinkID", accountId);
                SetString(key, "RemoteFolderId", mapping.RemoteFolderId);
                SetString(key, "RemoteFolderName", mapping.RemoteFolderName);
                SetString(key, "LocalName", mapping.LocalName);
                SetString(key, "LocalFolderPath", mapping.LocalFolderPath);
            }
        }

        private FolderMapping ReadAccountFolderMapping(string accountId, string mappingId)
        {
            using (var key = OpenKey(AccountPath(accountId) + @"\" + FolderMappingsKey + @"\" + mappingId))
            {
                // LinkID falls back to the account id when the value is missing; the second
                // constructor argument is null for every mapping read here.
                return new FolderMapping(mappingId,
                    null,
                    GetString(key, "LinkID", accountId),
                    GetString(key, "RemoteFolderId", null),
                    GetString(key, "RemoteFolderName", null),
                    GetString(key, "LocalName", null),
                    GetString(key, "LocalFolderPath", null));
            }
        }

        /// <summary>
        /// Add accounts to configuration
        /// </summary>
        public void AddAccounts(params Account[] accounts)
        {
            // Like UpdateAccounts, this overwrites an account with the same id instead of refusing
            // it, as WriteAccount does both.
            foreach (var account in accounts)
            {
                Logger.Verbose("Adding account {0} to the configuration", account.Id);
                WriteAccount(account);
            }
        }

        /// <summary>
        /// Update accounts to configuration
        /// </summary>
        public void UpdateAccounts(params Account[] accounts)
        {
            foreach (var account in accounts)
            {
                Logger.Verbose("Updating account {0} in the configuration", account.Id);
                WriteAccount(account);
            }
        }

        /// <summary>
        /// Remove accounts from configuration
        /// </summary>
        public void RemoveAccounts(params Account[] accounts)
        {
            foreach (var account in accounts)
            {
                Logger.Verbose("Removing account {0} from the configuration", account.Id);
                // Deleting the account key also removes its handler, folder mappings, legal data
                // and key ring, which all live beneath it; the active flag lives under another key
                // and is removed separately.
                DeleteKey(AccountPath(account.Id));
                RemoveActiveAccount(account.Id);
            }
        }

        /// <summary>
        /// Check if an account with the same Id, or with the same remote server and user, is already added
        /// </summary>
        public bool AccountExists(Account account)
        {
            // Reads without decryption, since only ids, servers and user ids are compared.
            // Example: a stored account on the same server with UserId 7 matches a new one with
            // another id and UserId 7; a new account with UserId int.MinValue matches only by id.
            return GetAllAccounts(false).Any(a => a.Id == account.Id
                || (a.RemoteServer == account.RemoteServer && account.UserId != int.MinValue && a.UserId == account.UserId));
        }

        /// <summary>
        /// Retrieve for specific account id cached session
        /// </summary>
        public string GetAccountSession(string id)
        {
            // An unknown account gives null without its key being created.
            if (!KeyExists(AccountPath(id)))
            {
                return null;
            }

            using (var key = OpenKey(AccountPath(id)))
            {
                return GetString(key, "Session", null);
            }
        }

        /// <summary>
        /// Sets accound id to the list of active accounts
        /// </summary>
        public void SetActiveAccount(string accountId)
        {
            // Null is refused because a null value name would address the key's default value.
            if (accountId == null)
            {
                throw new ArgumentNullException("accountId");
            }

            // Active accounts are value names under ActiveAccounts set to 1; RemoveActiveAccount
            // deletes the value and tolerates a missing one.
            using (var key = OpenKey(ActiveAccountsKey))
            {
                SetBool(key, accountId, true);
            }
        }

        /// <summary>
        /// Removes accound id from the list of active accounts
        /// </summary>
        public void RemoveActiveAccount(string accountId)
        {
            if (accountId == null)
            {
                throw new ArgumentNullException("accountId");
            }

            using (var key = OpenKey(ActiveAccountsKey))
            {
                key.DeleteValue(accountId, false);
            }
        }

        private bool IsActiveAccount(string accountId)
        {
            using (var key = OpenKey(ActiveAccountsKey))
            {
                // A missing value reads as inactive.
                return GetBool(key, accountId, false);
            }
        }

        /// <summary>
        /// Retrieve all owned accounts from configuration
        /// </summary>
        /// <param name="withCrypt">False leaves encrypted values encrypted</param>
        public List<Account> GetAllAccounts(bool withCrypt = true)
        {
            // Each sub key name is taken as an account id; ids whose key is gone by the time it is
            // read come back null and are dropped.
            return GetSubKeyNames(AccountsKey).Select(id => ReadAccount(id, withCrypt)).Where(a => a != null).ToList();
        }

        /// <summary>
        /// Retrieve owned account with specific id from configuration including FolderMappings
        /// </summary>
        public Account GetAccount(string id)
        {
            // Null or empty ids give null before any registry path is built.
            return string.IsNullOrEmpty(id) ? null : ReadAccount(id, true);
        }

        /// <summary>
        /// Retrieve standard account
        /// </summary>
        public Account GetStandardAccount()
        {
            // When several accounts are marked standard, the first one the registry lists wins.
            return GetAllAccounts().FirstOrDefault(a => a.StandardAccount);
        }

        /// <summary>
        /// Retrieve account which contains mainFolderPath
        /// </summary>
        public Account GetAccountFromMainFolderPath(string mainFolderPath)
        {
            // Trailing separators and case are ignored, e.g. a stored "C:\Sync\" matches
            // "c:\sync"; accounts without a main folder path never match, and neither does a null
            // argument.
            return GetAllAccounts().FirstOrDefault(a => !string.IsNullOrEmpty(a.MainFolderPath) && mainFolderPath != null
                && string.Equals(a.MainFolderPath.TrimEnd('\\', '/'), mainFolderPath.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Retrieve all folder mappings for specific account
        /// </summary>
        public List<FolderMapping> GetFolderMappingsOfAccount(string accountId)
        {
            // For an unknown account GetSubKeyNames returns nothing, so the list is empty rather
            // than null.
            return GetSubKeyNames(AccountPath(accountId) + @"\" + FolderMappingsKey)
                .Select(id => ReadAccountFolderMapping(accountId, id)).ToList();
        }

        /// <summary>
        /// Retrieve account authentication handler for account with search account id
        /// </summary>
        public AbstractAuthenticationHandler GetAuthenticationHandlerOfAccount(string accountId, bool withCrypt = true)
        {
            return ReadAuthenticationHandler(AccountPath(accountId), withCrypt);
        }

        /// <summary>
        /// Retrieve all FolderMappings from all accounts
        /// </summary>
        public List<FolderMapping> GetAllFolderMappings(bool onlyFromActiveAccounts)
        {
            // Works on ids only and, unlike GetFolderMappings, reads neither accounts nor
            // handlers; an account counts as active only while its ActiveAccounts flag is set.
            return GetSubKeyNames(AccountsKey)
                .Where(id => !onlyFromActiveAccounts || IsActiveAccount(id))
                .SelectMany(GetFolderMappingsOfAccount).ToList();
        }

        /// <summary>
        /// Retrieve the main folder mapping (the first one) of every account
        /// </summary>
        public List<FolderMapping> GetMainFolderMappings()
        {
            // The main mapping is the first sub key name the registry returns for the account;
            // accounts without mappings are skipped.
            return GetSubKeyNames(AccountsKey)
                .Select(id => GetFolderMappingsOfAccount(id).FirstOrDefault())
                .Where(m => m != null).ToList();
        }

        public LegalRegistryData GetLegalData(Account account)
        {
            // Without a Legal key the defaults of a new LegalRegistryData are kept and no key is
            // created.
            var path = AccountPath(account.Id) + @"\" + LegalKey;
            var data = new LegalRegistryData();
            if (KeyExists(path))
            {
                using (var key = OpenKey(path))
                {
                    // Missing values inside an existing key fall back to version 0, no file and
                    // DoNotShow false.
                    data.LegalUrlVersion = GetInt(key, "LegalUrlVersion", 0);
                    data.LegalFile = GetString(key, "LegalFile", null);
                    data.DoNotShow = GetBool(key, "DoNotShow", false);
                }
            }
            return data;
        }

        public bool SaveLegalData(Account account, LegalRegistryData data)
        {
            // Registry errors are logged and reported as false instead of being thrown.
            try
            {
                using (var key = OpenKey(AccountPath(account.Id) + @"\" + LegalKey))
                {
                    SetInt(key, "LegalUrlVersion", data.LegalUrlVersion);
                    SetString(key, "LegalFile", data.LegalFile);
                    SetBool(key, "DoNotShow", data.DoNotShow);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to save the legal data: {0}", e.Message);
                return false;
            }
        }

        public PgpSecretKeyRing GetSecretKeyRingOfAccount(string accountId)
        {
            // Checked first so an unknown id gives null without creating its key.
            if (!KeyExists(AccountPath(accountId)))
            {
                return null;
            }

            using (var key = OpenKey(AccountPath(accountId)))
            {
                return ReadKeyRing(key);
            }
        }

        public bool SaveSecretKeyRingOfAccount(PgpSecretKeyRing keyRing, string accountId)
        {
            try
            {
                // Opening creates the account key if missing, so a key ring can be saved for an id
                // that has no account yet.
                using (var key = OpenKey(AccountPath(accountId)))
                {
                    if (keyRing == null)
                    {
                        // Null removes the stored value; a missing value is tolerated.
                        key.DeleteValue(KeyRingValue, false);
                    }
                    else
                    {
                        key.SetValue(KeyRingValue, keyRing.GetEncoded(), RegistryValueKind.Binary);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to save the key ring: {0}", e.Message);
                return false;
            }
        }

        #endregion

        #region Folder Mapping Management

        /// <summary>
        /// Folder mappings of the flat list (before accounts existed) and of the accounts, the latter with their account's settings
        /// </summary>
        public List<FolderMapping> GetFolderMappings(bool onlyActiveProfiles)
        {
            // Merges two sources: the top-level FolderMappings key, whose entries carry their own
            // server, handler and pause state, and each account's mappings, which take those
            // settings from their account.
            var mappings = new List<FolderMapping>();
            foreach (var id in GetSubKeyNames(FolderMappingsKey))
            {
                // A flat entry's handler sits beneath its own mapping key.
                var path = FolderMappingsKey + @"\" + id;
                using (var key = OpenKey(path))
                {
                    var mapping = new FolderMapping(id,
                        GetString(key, "RemoteServer", null),
                        GetString(key, "RemoteFolderId", null),
                        GetString(key, "RemoteFolderName", null),
                        GetString(key, "LocalFolderPath", null),
                        ReadAuthenticationHandler(path, true),
                        GetBool(key, "IsPaused", false),
                        GetInt(key, "UserID", int.MinValue),
                        GetString(key, "LinkID", null),
                        GetString(key, "NavPaneGUID", null),
                        GetString(key, "MainFolderPath", null));
                    // With onlyActiveProfiles, paused flat entries are left out.
                    if (!onlyActiveProfiles || !mapping.IsPaused)
                    {
                        mappings.Add(mapping);
                    }
                }
            }
            // A paused account drops all its mappings at once when only active ones are wanted.
            foreach (var account in GetAllAccounts().Where(a => !onlyActiveProfiles || !a.IsPaused))
            {
                // New objects are built so the account's server, handler, pause state, user id,
                // id, navigation pane guid and main folder path are copied onto each mapping;
                // LocalName is carried over through the initializer.
                mappings.AddRange(account.FolderMappings.Select(m => new FolderMapping(m.Id, account.RemoteServer, m.RemoteFolderId, m.RemoteFolderName,
                    m.LocalFolderPath, account.AuthenticationHandler, account.IsPaused, account.UserId, account.Id, account.NavPaneGuid, account.MainFolderPath)
                    { LocalName = m.LocalName }));
            }
            return mappings;
        }

        /// <summary>
        /// Folder mappings of the flat list and of the accounts that are linked to the given id
        /// </summary>
        public List<FolderMapping> GetAllFolderMappingsWithID(string id, bool onlyActiveProfiles)
        {
            // Matches on LinkID, which for account mappings is the account id; each call first
            // reads all mappings of both sources.
            return GetFolderMappings(onlyActiveProfiles).Where(m => m.LinkID == id).ToList();
        }

        /// <summary>
        /// Removes folder mappings from the flat list
        /// </summary>
        public void RemoveFolderMappings(params FolderMapping[] mappings)
        {
            foreach (var mapping in mappings)
            {
                // Only the flat list is touched; account mappings are removed by
                // RemoveFolderMappingsFromAccount.
                DeleteKey(FolderMappingsKey + @"\" + mapping.Id);
            }
        }

        /// <summary>
        /// Writes folder mappings to the account their LinkID names (to the flat list if there is no such account)
        /// </summary>
        public void UpdateFolderMappings(params FolderMapping[] mappings)
        {
            foreach (var mapping in mappings)
            {
                // A mapping goes to its account only when the LinkID names an existing account
                // key; otherwise, an empty LinkID included, it becomes a flat entry with all its
                // settings.
                if (!string.IsNullOrEmpty(mapping.LinkID) && KeyExists(AccountPath(mapping.LinkID)))
                {
                    WriteAccountFolderMapping(mapping.LinkID, mapping);
                    continue;
                }
                var path = FolderMappingsKey + @"\" + mapping.Id;
                using (var key = OpenKey(path))
                {
                    SetString(key, "RemoteServer", mapping.RemoteServer);
                    SetString(key, "RemoteFolderId", mapping.RemoteFolderId);
                    SetString(key, "RemoteFolderName", mapping.RemoteFolderName);
                    SetString(key, "LocalFolderPath", mapping.LocalFolderPath);
                    SetBool(key, "IsPaused", mapping.IsPaused);
                    SetInt(key, "UserID", mapping.UserID);
                    SetString(key, "LinkID", mapping.LinkID);
                    SetString(key, "NavPaneGUID", mapping.NavPaneGUID);
                    SetString(key, "MainFolderPath", mapping.MainFolderPath);
                }
                // The handler is written beneath the mapping's own key, replacing any earlier one.
                WriteAuthenticationHandler(path, mapping.AuthenticationHandler);
            }
        }

        /// <summary>
        /// Checks if a folder mapping is in the flat list
        /// </summary>
        public bool FolderMappingExists(FolderMapping mapping)
        {
            // Looks in the flat list only, unlike FolderMappingExist, which looks in the linked
            // account.
            return KeyExists(FolderMappingsKey + @"\" + mapping.Id);
        }

        /// <summary>
        /// Adds folder mappings to the account their LinkID names (to the flat list if there is no such account)
        /// </summary>
        public void AddFolderMappings(params FolderMapping[] mappings)
        {
            // Adding and updating are the same write, so adding an existing id overwrites it.
            UpdateFolderMappings(mappings);
        }

        /// <summary>
        /// FolderMapping getter
        /// </summary>
        public FolderMapping GetFolderMapping(Account account, string id)
        {
            // Tested first so an unknown id returns null without creating an empty mapping key.
            return KeyExists(AccountPath(account.Id) + @"\" + FolderMappingsKey + @"\" + id) ? ReadAccountFolderMapping(account.Id, id) : null;
        }

        /// <summary>
        /// Removes given FolderMappings from the associated Account
        /// </summary>
        public void RemoveFolderMappingsFromAccount(params FolderMapping[] mappings)
        {
            foreach (var mapping in mappings)
            {
                // The path is built from the mapping's LinkID, so it must name the owning account
                // for anything to be removed.
                DeleteKey(AccountPath(mapping.LinkID) + @"\" + FolderMappingsKey + @"\" + mapping.Id);
            }
        }

        /// <summary>
        /// Checks if a folder mapping already exists for the associated Account (same id, or same remote folder and local path)
        /// </summary>
        public bool FolderMappingExist(FolderMapping mapping)
        {
            // A duplicate has the same id, or the same remote folder id and the same local path
            // ignoring case; e.g. one remote folder mapped to "D:\Docs" and to "d:\docs" counts as
            // existing.
            return GetFolderMappingsOfAccount(mapping.LinkID).Any(m => m.Id == mapping.Id
                || (m.RemoteFolderId == mapping.RemoteFolderId && string.Equals(m.LocalFolderPath, mapping.LocalFolderPath, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Replaces the folder mappings of the account with the given id by a new selection
        /// </summary>
        /// <returns>The folder mappings that are no longer selected</returns>
        public List<FolderMapping> ConsolidateFolderMappingsAfterNewSelection(string accountId, List<FolderMapping> newFolderMappings)
        {
            // An existing account with this id is handled by the account overload; otherwise the
            // flat entries linked to the id are replaced.
            var account = GetAccount(accountId);
            if (account != null)
            {
                return ConsolidateFolderMappingsAfterNewSelection(account, newFolderMappings);
            }

            var oldMappings = GetAllFolderMappingsWithID(accountId, false);
            RemoveFolderMappings(oldMappings.ToArray());
            UpdateFolderMappings(newFolderMappings.ToArray());
            // Returns the old mappings no new one keeps by id or by remote folder; e.g. old A
            // (remote r1) and B (remote r2) with new C (remote r2) returns only A.
            return oldMappings.Where(o => !newFolderMappings.Any(n => n.Id == o.Id || n.RemoteFolderId == o.RemoteFolderId)).ToList();
        }

        /// <summary>
        /// Replaces the folder mappings of the account by a new selection
        /// </summary>
        /// <returns>The folder mappings that are no longer selected</returns>
        public List<FolderMapping> ConsolidateFolderMappingsAfterNewSelection(Account account, List<FolderMapping> newFolderMappings)
        {
            // The old mappings must be read before the tree is deleted, or the returned list would
            // always be empty.
            var oldMappings = GetFolderMappingsOfAccount(account.Id);
            DeleteKey(AccountPath(account.Id) + @"\" + FolderMappingsKey);
            foreach (var mapping in newFolderMappings)
            {
                WriteAccountFolderMapping(account.Id, mapping);
            }
            // The passed account object is updated as well, so callers holding it see the new
            // selection without reading it again.
            account.FolderMappings = newFolderMappings;
            return oldMappings.Where(o => !newFolderMappings.Any(n => n.Id == o.Id || n.RemoteFolderId == o.RemoteFolderId)).ToList();
        }

        #endregion

        #region Updates

        public void SetRunUpdate(string version, string id)
        {
            // Each update version gets its own key, whose value names are the ids the update tasks
            // pass in, set to 1.
            using (var key = OpenKey(UpdatesKey + @"\" + version))
            {
                SetBool(key, id, true);
            }
        }

        public bool HasUpdateRun(string version, string id)
        {
            // An id never recorded reads as not run; the version key is created even by this read.
            using (var key = OpenKey(UpdatesKey + @"\" + version))
            {
                return GetBool(key, id, false);
            }
        }

        public void DeleteIdFromUpdates(string version, string id)
        {
            using (var key = OpenKey(UpdatesKey + @"\" + version))
            {
                key.DeleteValue(id, false);
            }
        }

        #endregion

        #region Settings

        public bool WizardCompleted
        {
            get { return GetBool("WizardCompleted", false); }
            set { SetBool("WizardCompleted", value); }
        }

        /// <summary>
        /// Gets the connection settings of the standard account (an empty https:// server if there is none)
        /// </summary>
        public CyleVelConnectionSettings DefaultConnectionSettings
        {
            get
            {
                var account = GetStandardAccount();
                if (account != null && account.AuthenticationHandler != null)
                {
                    return new CyleVelConnectionSettings(account.RemoteServer, account.AuthenticationHandler);
                }
                return new CyleVelConnectionSettings("https://", new CredentialAuthenticationHandler("https://", string.Empty, string.Empty));
            }
        }

        public uint SimultaneousDownloads
        {
            // Values below 1 are raised to 1 on read and on write, e.g. a stored 0 reads as 1; a
            // missing value reads as 2.
            get { return (uint)Math.Max(1, GetInt("SimultaneousDownloads", 2)); }
            set { SetInt("SimultaneousDownloads", (int)Math.Max(1, value)); }
        }

        public uint SimultaneousUploads
        {
            get { return (uint)Math.Max(1, GetInt("SimultaneousUploads", 2)); }
            set { SetInt("SimultaneousUploads", (int)Math.Max(1, value)); }
        }

        public int QuotaWarningBoundary
        {
            get { return GetInt("QuotaWarningBoundary", 90); }
            set { SetInt("QuotaWarningBoundary", value); }
        }

        /// <summary>
        /// The install dir written by the installer, else the directory of the program.
        /// </summary>
        public string InstallDir
        {
            get
            {
                var installDir = GetString("InstallDir", null);
                // An empty value counts as unset, so it also falls back to the program's
                // directory.
                return string.IsNullOrEmpty(installDir) ? AppDomain.CurrentDomain.BaseDirectory : installDir;
            }
        }

        public string ProgramFilesSubFolder
        {
            get { return "ZenneNor"; }
        }

        /// <summary>
        /// Starts the client with Windows (Run key of the current user).
        /// </summary>
        public bool AutoStart
        {
            get
            {
                // The presence of the value under the application name is the whole test; its
                // content is not checked.
                using (var key = Registry.CurrentUser.CreateSubKey(AutoStartPath))
                {
                    return key.GetValue(ApplicationName) != null;
                }
            }
            set
            {
                using (var key = Registry.CurrentUser.CreateSubKey(AutoStartPath))
                {
                    if (value)
                    {
                        // GetEntryAssembly can be null when the code is not started from an
                        // executable, so the executing assembly serves as fallback; the path is
                        // quoted so the Run entry works with spaces in it.
                        var exePath = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
                        key.SetValue(ApplicationName, "\"" + exePath + "\"");
                    }
                    else
                    {
                        key.DeleteValue(ApplicationName, false);
                    }
                }
            }
        }

        public bool ServerDiagnostic
        {
            get { return GetBool("ServerDiagnostic", false); }
            set { SetBool("ServerDiagnostic", value); }
        }

        public bool SqlLogging
        {
            get { return GetBool("SqlLogging", false); }
            set { SetBool("SqlLogging", value); }
        }

        public bool DisableLogging
        {
            get { return GetBool("DisableLogging", false); }
            set { SetBool("DisableLogging", value); }
        }

        public string DatabaseFileName
        {
            // The default is built from the internal name, giving "CyleVel.db".
            get { return GetString("DatabaseFileName", ApplicationNameInternal + ".db"); }
            set { SetString("DatabaseFileName", value); }
        }

        public string Language
        {
            get { return GetString("Language", string.Empty); }
            set { SetString("Language", value); }
        }

        public string ApplicationName
        {
            get { return "CyleVel"; }
        }

        public string ApplicationNameInternal
        {
            get { return "CyleVel"; }
        }

        public string ApplicationNameInApp
        {
            get { return "CyleVel"; }
        }

        public string RemoteApplicationName
        {
            get { return "CyleVel Web"; }
        }

        /// <summary>
        /// Polling interval in milliseconds (default 3000, minimum 1500, maximum 300000).
        /// </summary>
        public int PollingInterval
        {
            // Clamped on read and on write: a stored 1000 reads as 1500, 600000 as 300000, and a
            // missing value as 3000.
            get { return Math.Min(300000, Math.Max(1500, GetInt("PollingInterval", 3000))); }
            set { SetInt("PollingInterval", Math.Min(300000, Math.Max(1500, value))); }
        }

        public string CurrentThemePath
        {
            get
            {
                var themePath = GetString("CurrentThemePath", null);
                // The default theme folder lies under InstallDir, so it follows that property's
                // fallback.
                return string.IsNullOrEmpty(themePath) ? System.IO.Path.Combine(InstallDir, "Themes", "Default") : themePath;
            }
            set { SetString("CurrentThemePath", value); }
        }

        public string ForegroundColor
        {
            get { return GetString("ForegroundColor", "#FF000000"); }
            set { SetString("ForegroundColor", value); }
        }

        public string BackgroundColor
        {
            get { return GetString("BackgroundColor", "#FFFFFFFF"); }
            set { SetString("BackgroundColor", value); }
        }

        public string FooterColor
        {
            get { return GetString("FooterColor", "#FFF0F0F0"); }
            set { SetString("FooterColor", value); }
        }

        public int ConnectionLimit
        {
            get { return GetInt("ConnectionLimit", 10); }
            set { SetInt("ConnectionLimit", value); }
        }

        public ProxyMode ProxyMode
        {
            // Stored as the enum's integer value; a missing value reads as System.
            get { return (ProxyMode)GetInt("ProxyMode", (int)ProxyMode.System); }
            set { SetInt("ProxyMode", (int)value); }
        }

        public string ProxyHost
        {
            get { return GetString("ProxyHost", string.Empty); }
            set { SetString("ProxyHost", value); }
        }

        public int ProxyPort
        {
            get { return GetInt("ProxyPort", 8080); }
            set { SetInt("ProxyPort", value); }
        }

        public bool ProxyAuthentication
        {
            get { return GetBool("ProxyAuthentication", false); }
            set { SetBool("ProxyAuthentication", value); }
        }

        public string ProxyUserName
        {
            get { return GetString("ProxyUserName", string.Empty); }
            set { SetString("ProxyUserName", value); }
        }

        public string ProxyPassword
        {
            // Read through Decrypt, so a value that cannot be decrypted gives an empty password
            // instead of an exception.
            get { return Decrypt(GetString("ProxyPassword", string.Empty)); }
            set { SetString("ProxyPassword", Encrypt(value)); }
        }

        public bool WarnIfShellExtensionIsNotInstalled
        {
            get { return GetBool("WarnIfShellExtensionIsNotInstalled", true); }
            set { SetBool("WarnIfShellExtensionIsNotInstalled", value); }
        }

        public bool IsMenuEntryHidden(string entryName)
        {
            // Hidden entries are value names under HiddenMenuEntries set to non-zero; a missing
            // value means shown.
            using (var key = OpenKey(HiddenMenuEntriesKey))
            {
                return GetBool(key, entryName, false);
            }
        }

        public UpdateMode UpdateMode
        {
            get { return (UpdateMode)GetInt("UpdateMode", (int)UpdateMode.Automatic); }
            set { SetInt("UpdateMode", (int)value); }
        }

        /// <summary>
        /// True when secrets are encrypted with DPAPI (older configurations used AES).
        /// </summary>
        public bool DPMode
        {
            // Read by every Encrypt and Decrypt; setting it does not re-encrypt values already
            // stored.
            get { return GetBool("DPMode", false); }
            set { SetBool("DPMode", value); }
        }

        public string GuardSecret
        {
            // Stored like ProxyPassword, through the crypt that DPMode selects at the time of the
            // call.
            get { return Decrypt(GetString("GuardSecret", string.Empty)); }
            set { SetString("GuardSecret", Encrypt(value)); }
        }

        public bool CustomizeFolderSettingsAllowed
        {
            get { return GetBool("CustomizeFolderSettingsAllowed", true); }
            set { SetBool("CustomizeFolderSettingsAllowed", value); }
        }

        public bool ChangeLocalSyncFolderAllowed
        {
            get { return GetBool("ChangeLocalSyncFolderAllowed", true); }
            set { SetBool("ChangeLocalSyncFolderAllowed", value); }
        }

        public bool ChangeFoldersToSyncAllowed
        {
            get { return GetBool("ChangeFoldersToSyncAllowed", true); }
            set { SetBool("ChangeFoldersToSyncAllowed", value); }
        }

        public string CopyrightName
        {
            get { return "ZenneNor"; }
        }

        public bool UpsellAvailable
        {
            get { return GetBool("UpsellAvailable", false); }
            set { SetBool("UpsellAvailable", value); }
        }

        public bool ServerAddressChangeable
        {
            get { return GetBool("ServerAddressChangeable", true); }
            set { SetBool("ServerAddressChangeable", value); }
        }

        /// <summary>
        /// The server url given by the installer; "https://" means none.
        /// </summary>
        public string HardcodedServerUrl
        {
            get { return GetString("HardcodedServerUrl", "https://"); }
            set { SetString("HardcodedServerUrl", value); }
        }

        public bool GetALinkAvailable
        {
            get { return GetBool("GetALinkAvailable", true); }
            set { SetBool("GetALinkAvailable", value); }
        }

        public bool InvitePeopleAvailable
        {
            get { return GetBool("InvitePeopleAvailable", true); }
            set { SetBool("InvitePeopleAvailable", value); }
        }

        public bool DisableContextMenuExplorer
        {
            get { return GetBool("DisableContextMenuExplorer", false); }
            set { SetBool("DisableContextMenuExplorer", value); }
        }

        public bool SelectiveSyncMyFilesAvailable
        {
            get { return GetBool("SelectiveSyncMyFilesAvailable", true); }
            set { SetBool("SelectiveSyncMyFilesAvailable", value); }
        }

        public bool SelectiveSyncPublicAvailable
        {
            get { return GetBool("SelectiveSyncPublicAvailable", true); }
            set { SetBool("SelectiveSyncPublicAvailable", value); }
        }

        public bool SelectiveSyncSharedAvailable
        {
            get { return GetBool("SelectiveSyncSharedAvailable", true); }
            set { SetBool("SelectiveSyncSharedAvailable", value); }
        }

        public bool HelpLinkAvailable
        {
            get { return GetBool("HelpLinkAvailable", true); }
            set { SetBool("HelpLinkAvailable", value); }
        }

        public bool ShortcutToRoot
        {
            get { return GetBool("ShortcutToRoot", false); }
            set { SetBool("ShortcutToRoot", value); }
        }

        public bool AllowMultipleAccounts
        {
            get { return GetBool("AllowMultipleAccounts", true); }
            set { SetBool("AllowMultipleAccounts", value); }
        }

        public bool ServerAddressVisible
        {
            get { return GetBool("ServerAddressVisible", true); }
            set { SetBool("ServerAddressVisible", value); }
        }

        public bool RSWording
        {
            get { return GetBool("RSWording", false); }
            set { SetBool("RSWording", value); }
        }

        public string Company
        {
            get { return GetString("Company", string.Empty); }
            set { SetString("Company", value); }
        }

        public bool ShowPPWizard
        {
            get { return GetBool("ShowPPWizard", false); }
            set { SetBool("ShowPPWizard", value); }
        }

        public bool ShowPPAbout
        {
            get { return GetBool("ShowPPAbout", false); }
            set { SetBool("ShowPPAbout", value); }
        }

        public bool PPOnline
        {
            get { return GetBool("PPOnline", false); }
            set { SetBool("PPOnline", value); }
        }

        public string PPOnlineUrl
        {
            get { return GetString("PPOnlineUrl", string.Empty); }
            set { SetString("PPOnlineUrl", value); }
        }

        public bool WhatsNew
        {
            get { return GetBool("WhatsNew", false); }
            set { SetBool("WhatsNew", value); }
        }

        #endregion
    }
}
