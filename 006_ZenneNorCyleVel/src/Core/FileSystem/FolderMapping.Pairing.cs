/*
 * Holds one local-to-remote folder pairing and keeps its local path ending in a backslash. Change
 * notifications fire from the property setters through the On... methods, which call handlers only
 * when some are attached. Equality and hashing use Id alone, and LinkID both ties the mapping to
 * an Account and marks the main mapping of a profile. The newer constructors leave the obsolete
 * server, user and pause settings at their defaults.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.Authentication;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public partial class FolderMapping
    {
        public delegate void EventDelegate();

        private bool isPaused;
        private string localFolderPath;
        private string mainFolderPath;


        [System.Obsolete("Please use Account instead")]
        public AbstractAuthenticationHandler AuthenticationHandler { get; set; }

        public event EventDelegate PausedChanged;

        public event EventDelegate LocalFolderPathChanged;

        [System.Obsolete("Please use Account instead")]
        public event EventDelegate MainFolderPathChanged;

        /// <summary>
        /// Two mappings are equal when their Id strings match, whatever their paths or names.
        /// </summary>
        protected bool Equals(FolderMapping other)
        {
            return string.Equals(Id, other.Id);
        }

        /// <summary>
        /// Id must be non-null before hashing, and the hash agrees with Equals because both use
        /// only Id.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        [System.Obsolete("Please use Account instead")]
        public void OnPausedChanged()
        {
            if(PausedChanged != null)
            {
                PausedChanged.Invoke();
            }
        }

        public void OnLocalFolderPathChanged()
        {
            if(LocalFolderPathChanged != null)
            {
                LocalFolderPathChanged.Invoke();
            }
        }
        
        [System.Obsolete("Please use Account instead")]
        public void OnMainFolderPathChanged()
        {
            if(MainFolderPathChanged != null)
            {
                MainFolderPathChanged.Invoke();
            }
        }

        [System.Obsolete("Please use Account instead")]
        public FolderMapping(string localId,
            string remoteServer,
            string remoteFolderId,
            string remoteFolderName,
            string localFolderPath,
            AbstractAuthenticationHandler authenticationHandler,
            bool isPaused,
            int userID,
            string linkID,
            string navPaneGUID,
            string mainFolderPath)
        {
            Id = localId;
            RemoteServer = remoteServer;
            RemoteFolderId = remoteFolderId;
            RemoteFolderName = remoteFolderName;
            LocalFolderPath = localFolderPath;
            AuthenticationHandler = authenticationHandler;
            IsPaused = isPaused;
            UserID = userID;
            // With no link id, the mapping links to itself, so IsMainFolderMappingOfProfile
            // becomes true.
            if (string.IsNullOrEmpty(linkID))
            {
                LinkID = Id;
            }
            else
            {
                LinkID = linkID;
            }
            // A null nav pane GUID is stored as an empty string, so readers of this object never
            // see null there.
            if (navPaneGUID != null)
            {
                NavPaneGUID = navPaneGUID;
            }
            else
            {
                NavPaneGUID = string.Empty;
            }
            MainFolderPath = mainFolderPath;
        }

        /// <summary>
        /// Gives the mapping a new GUID as Id and passes a null link id, so LinkID equals that Id.
        /// </summary>
        public FolderMapping(string remoteFolderId, string remoteFolderName, string localFolderPath)
            : this(System.Guid.NewGuid().ToString(), remoteFolderId, remoteFolderName, localFolderPath, null)
        {
        }

        /// <summary>
        /// Unlike the obsolete constructor, this leaves NavPaneGUID null and does not set
        /// RemoteServer, UserID or MainFolderPath.
        /// </summary>
        public FolderMapping(string localId,
            string remoteFolderId,
            string remoteFolderName,
            string localFolderPath,
            string linkID)
        {
            Id = localId;
            RemoteFolderId = remoteFolderId;
            RemoteFolderName = remoteFolderName;
            LocalFolderPath = localFolderPath;
            if (string.IsNullOrEmpty(linkID))
            {
                LinkID = Id;
            }
            else
            {
                LinkID = linkID;
            }
        }

        public string Id { get; set; }

        [System.Obsolete("Please use Account instead")]
        public string RemoteServer { get; set; }

        public string RemoteFolderId { get; set; }

        [System.Obsolete("Please use Account instead")]
        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                // Handlers run only on a real change, so setting the same value again raises
                // nothing.
                if(isPaused != value)
                {
                    isPaused = value;
                    OnPausedChanged();
                }
            }
        }

        [System.Obsolete("Please use Account instead")]
        public int UserID { get; set; }

        public string LocalFolderPath
        {
            get { return localFolderPath; }
            set
            {
                localFolderPath = value;
                // Null or empty values are stored unchanged, and any other path gains one trailing
                // backslash, so "C:\Sync" becomes "C:\Sync\" while "C:\Sync\" stays as it is.
                if (!string.IsNullOrEmpty(localFolderPath) && !localFolderPath.EndsWith("\\"))
                {
                    localFolderPath = localFolderPath + "\\";
                }
                // This setter raises the event on every assignment, even when the value is
                // unchanged, unlike IsPaused.
                OnLocalFolderPathChanged();
            }
        }

        public string LinkID { get; set; }

        [System.Obsolete("Please use Account instead")]
        public string NavPaneGUID { get; set; }


        [System.Obsolete("Please use Account instead")]
        public string MainFolderPath
        {
            get { return mainFolderPath; }
            set
            {
                mainFolderPath = value;
                OnMainFolderPathChanged();
            }
        }

        /// <summary>
        /// Reads the normalized field, so remote name "Docs" and path "C:\Sync" give "Docs -
        /// C:\Sync\".
        /// </summary>
        public string ShortDescription { get { return string.Format("{0} -  {1}", RemoteFolderName, localFolderPath); } }

        [System.Obsolete("Please use Account instead")]
        public bool IsMainFolderMappingOfProfile
        {
            get
            {
                // Holds when the link id was empty at construction or was later set to equal Id.
                return Id == LinkID;
            }
        }

        [System.Obsolete("Please use Account instead")]
        public DirectoryInfo MainFolder
        {
            get
            {
                // Builds the directory from the normalized local path and returns its parent.
                return new DirectoryInfo(LocalFolderPath).Parent;
            }
        }

        public Account Account
        {
            get
            {
                // The account is searched for on every read, matching an account Id against
                // LinkID, and the result is not cached.
                return DirectoryManager.Instance.Accounts.Find(
                    x => x.Id == LinkID);
            }
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a subclass never equals a
            // plain FolderMapping.
            if(obj.GetType() != this.GetType()) return false;
            return Equals((FolderMapping) obj);
        }
    }
}
