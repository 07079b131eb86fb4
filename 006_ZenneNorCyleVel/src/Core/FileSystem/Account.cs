/*
 * Holds one account's settings: identity, BouncyCastle secret key ring, remote server, main folder
 * path, pause flags and its list of folder mappings. Setting the pause state or the main folder
 * path raises parameterless events for subscribers. AccountInfo, UserName and Host parse
 * RemoteServer as a Uri and cast AuthenticationHandler to CredentialAuthenticationHandler on every
 * read. They therefore need an absolute server URI and a credential handler. AccountComparer
 * treats two accounts as equal when Id, MainFolderPath and RemoteServer all match.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Bcpg.OpenPgp;
using ZenneNor.CyleVel.Core.Authentication;
using System.Windows;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class Account
    {
        #region Defines

        public delegate void EventDelegate();

        #endregion

        /// <summary>
        /// Starts as an empty list so Add, Update and Remove work on a freshly built account; the
        /// public setter can still replace it, including with null.
        /// </summary>
        public List<FolderMapping> FolderMappings { get; set; } = new List<FolderMapping>();

        /// <summary>
        /// Backing field for IsPaused, kept so the setter can compare old and new values before
        /// raising PausedChanged.
        /// </summary>
        private bool _isPaused;
        private string _mainFolderPath;


        /// <summary>
        /// Chains to the full constructor with a new GUID string as Id, int.MinValue as UserId,
        /// empty strings for the text fields, null key ring and handler, and every flag false.
        /// </summary>
        public Account()
            : this(Guid.NewGuid().ToString(), null, string.Empty, int.MinValue, false, null, string.Empty, false, string.Empty, string.Empty, false)
        {
        }

        /// <summary>
        /// Creates a new instance of an Account.
        /// </summary>
        /// <param name="userId">The userId associated with this account</param>
        public Account(string id, PgpSecretKeyRing keyRing, string navPaneGuid, int userId, bool standardAccount, AbstractAuthenticationHandler authenticationHandler, string mainFolderPath, bool isPaused, string remoteServer, string standardRemoteId, bool pausedMissingDrive)
        {
            Id = id;
            KeyRing = keyRing;
            NavPaneGuid = navPaneGuid;
            UserId = userId;
            StandardAccount = standardAccount;
            AuthenticationHandler = authenticationHandler;
            // Goes through the property setter, so OnMainFolderPathChanged runs, but no handler
            // can be attached yet during construction, so nothing is raised.
            MainFolderPath = mainFolderPath;
            // With false, the IsPaused setter sees no change from the default field value and
            // raises nothing; with true it calls OnPausedChanged, which still has no subscribers
            // here.
            IsPaused = isPaused;
            RemoteServer = remoteServer;
            StandardRemoteId = standardRemoteId;
            PausedMissingDrive = pausedMissingDrive;
        }

        /// <summary>
        /// The uniquer identifier for the Account
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The KeyRing
        /// </summary>
        public PgpSecretKeyRing KeyRing { get; set; }

        public string NavPaneGuid { get; set; }

        public int UserId { get; set; }

        public bool StandardAccount { get; set; }

        public string StandardRemoteId { get; set; }

        public string DisplayName
        { 
            get;
            set;
        }

        public string FirstName
        {
            get;
            set;
        }

        public string LastName
        {
            get;
            set;
        }

        public string Email { 
            get; 
            set; 
        }

        public AbstractAuthenticationHandler AuthenticationHandler { get; set; }

        public event EventDelegate PausedChanged;

        public event EventDelegate LocalFolderPathChanged;

        public event EventDelegate MainFolderPathChanged;

        public string MainFolderPath
        {
            get => _mainFolderPath;
            // Raises MainFolderPathChanged on every assignment, even when the new value equals the
            // old one, unlike IsPaused.
            set
            {
                _mainFolderPath = value;
                OnMainFolderPathChanged();
            }
        }

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                // The event fires only on a real change, so setting true twice in a row raises
                // PausedChanged once.
                if (_isPaused != value)
                {
                    _isPaused = value;
                    OnPausedChanged();
                }
            }
        }

        public bool PausedNetwork { get; set; }

        public bool PausedMissingDrive { get; set; }

        public string RemoteServer { get; set; }

        /// <summary>
        /// Joins the server and the main folder path with " -  " (a dash followed by two spaces);
        /// null parts become empty text.
        /// </summary>
        public string ShortDescription => $"{RemoteServer} -  {MainFolderPath}";

        /// <summary>
        /// Shows "username (host)"; the host comes from parsing RemoteServer, so a relative or
        /// empty RemoteServer makes the Uri constructor throw.
        /// </summary>
        public string AccountInfo => $"{(AuthenticationHandler as CredentialAuthenticationHandler).Username} ({new Uri(RemoteServer).Host})";

        public string UserName => (AuthenticationHandler as CredentialAuthenticationHandler).Username;

        public string Host => $"{new Uri(RemoteServer).Host}";

        /// <summary>
        /// Builds a display name from the name parts. For example, FirstName "Jo" with LastName
        /// null returns "Jo", both set returns "Jo Lee", and both null or empty returns "-".
        /// </summary>
        public string GeneratedDisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
                {
                    return $"{FirstName} {LastName}";
                }

                // Reached only when at least one part is null or empty, so these branches pick
                // whichever single part is present.
                if (!string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName))
                {
                    return $"{FirstName}";
                }
                else if (string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
                {
                    return $"{LastName}";
                }
                else
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// Public, so callers can raise PausedChanged without changing IsPaused; the null check
        /// skips the call when nobody has subscribed.
        /// </summary>
        public void OnPausedChanged()
        {
            if (PausedChanged != null)
            {
                PausedChanged();
            }
        }

        /// <summary>
        /// LocalFolderPathChanged is raised only through this method; no setter in Account calls
        /// it.
        /// </summary>
        public void OnLocalFolderPathChanged()
        {
            if (LocalFolderPathChanged != null)
            {
                LocalFolderPathChanged();
            }
        }

        public void OnMainFolderPathChanged()
        {
            if (MainFolderPathChanged != null)
            {
                MainFolderPathChanged();
            }
        }

        /// <summary>
        /// Appends in the given order with no duplicate check, so passing a mapping already in the
        /// list adds it a second time.
        /// </summary>
        public void AddFolderMappings(params FolderMapping[] folderMappings)
        {
            foreach (var folderMapping in folderMappings)
            {
                FolderMappings.Add(folderMapping);
            }
        }

        /// <summary>
        /// Each incoming mapping is matched by Id inside the FolderMappings of its own Account
        /// property, which need not be this account. LinkID, LocalFolderPath, RemoteFolderId and
        /// RemoteFolderName are copied onto the match. Unmatched entries are ignored.
        /// ConsolidateFolders runs once after the loop, even when nothing matched.
        /// </summary>
        public void UpdateFolderMappings(params FolderMapping[] folderMappings)
        {
            foreach (var folderMapping in folderMappings)
            {
                // List.Find returns the first mapping with the same Id, or null when none exists.
                var mapping = folderMapping.Account.FolderMappings.Find(m => m.Id == folderMapping.Id);

                if (mapping != null)
                {
                    mapping.LinkID = folderMapping.LinkID;
                    mapping.LocalFolderPath = folderMapping.LocalFolderPath;
                    mapping.RemoteFolderId = folderMapping.RemoteFolderId;
                    mapping.RemoteFolderName = folderMapping.RemoteFolderName;
                }
            }

            DirectoryManager.Instance.ConsolidateFolders();
        }

        /// <summary>
        /// List.Remove drops the first element equal to each argument and silently ignores ones not
        /// in the list.
        /// </summary>
        public void RemoveFolderMappings(params FolderMapping[] folderMappings)
        {
            foreach (var folderMapping in folderMappings)
            {
                FolderMappings.Remove(folderMapping);
            }
        }
    }

    /// <summary>
    /// Equality on three fields for set and dictionary use.
    /// </summary>
    class AccountComparer : IEqualityComparer<Account>
    {
        public bool Equals(Account x, Account y)
        {
            return x.Id == y.Id && x.MainFolderPath == y.MainFolderPath && x.RemoteServer == y.RemoteServer;
        }

        public int GetHashCode(Account obj)
        {
            // Hashing on Id alone stays consistent with Equals, because equal accounts always
            // share an Id; a null Id hashes to 0.
            return obj.Id?.GetHashCode() ?? 0;
        }
    }
}
