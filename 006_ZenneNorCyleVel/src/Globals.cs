/*
 * Process-wide state shared through public static fields with no locking, so any layer can read or
 * change it at any time. It holds the display names of the top-level drive folders and the hidden
 * application folders, a password-keeping choice, flags for sync phases, the active watchers and
 * folder mappings, and one cancellation source whose token all holders share.
 */
namespace ZenneNor.CyleVel
{
    using ZenneNor.CyleVel.Core.ActivityLog;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.RemoteSettings;
    using ZenneNor.CyleVel.UI.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Stores global states that need to be accessible by all layers,
    /// only use when really needed, values should pretty much stay static.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The remote settings of each account, by account Id; the start fills them once it has
        /// logged in, the setup wizard when it finishes. FileFilters and IgnoreSyncFiles start as
        /// null until the start assigns them.
        /// </summary>
        public static Dictionary<string, IRemoteSettings> RemoteCapabilities = new Dictionary<string, IRemoteSettings>();

        /// <summary>
        /// Gets or sets the file filters.
        /// </summary>
        /// 
        /// <value>
        /// The file filters.
        /// </value>
        public static List<CyleVelFileFilter> FileFilters { get; set; }

        public static string MyFilesString = "My files";
        public static string PublicString = "Public files";
        public static string MySharesString = "Shared files";
        public static string DownloadsString = ".driveDownloads";
        public static string TrashString = ".driveTrash";

        public static string OtherFiles = "Other files";

        /// <summary>
        /// Static initializers run in order, so these lists copy the string fields' values at type
        /// load, and later changes to those fields do not reach the lists.
        /// </summary>
        public static List<string> MainDirectories = new List<string>() { MyFilesString, PublicString, MySharesString, OtherFiles };
        public static List<string> ApplicationDirectories = new List<string>() { DownloadsString, TrashString };
        public static PasswordSavingTime DecryptPasswordSavingTime = PasswordSavingTime.Never;
        public static DateTime DecryptPasswordTimeToCheck;
        public static bool ShownUpdate200Information = false;
        public static bool RunUpdate200 = true;
        public static bool NavigationPaneEntryPossible = false;
        public static bool IsInitialSync = true;
        public static bool PathAddedToIgnore = false;
        private static Dictionary<string, bool> _statusAccounts;

        public static bool OverviewVisible = false;

        public static CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Taken once from the first cts, so ct stays tied to that source even if cts is later
        /// given a new one.
        /// </summary>
        public static CancellationToken ct = cts.Token;
        public static List<CyleVelActivityLogData> CollectedActivities = new List<CyleVelActivityLogData>();
        public static List<FileSystemWatcher> Watchers = new List<FileSystemWatcher>();

        public static bool IsInitialSyncAfterFolderSelection = false;

        public static List<FolderMapping> MappingsInSync = new List<FolderMapping>();

        private static List<Account> _deactivatedAccounts;

        public static List<string> IgnoreSyncFiles;

        public static bool InitialSyncActivityLog = false;
    }
}
