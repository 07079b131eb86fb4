/*
 * Holds one activity-history record and derives display values from it. Plain settable properties
 * carry the stored data, and the computed properties read them on every access without caching
 * anything. ActivityEra places the timestamp in a time band, while ShortDirectory and FullName
 * turn the stored directory into a display path and a full path. ActivityTextBlock combines these
 * with the translation manager into a marked-up sentence chosen by ActivityType, IsDirectory and
 * StackCount. ShortDirectory and ActivityTextBlock resolve their services from IocContainer when
 * they are read, so the container must be set up before binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using ZenneNor.CyleVel.Annotations;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.ActivityLog
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings can subscribe, and only OnPropertyChanged
    /// raises the event.
    /// </summary>
    public class CyleVelActivityLogData : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for CreatedOn, which holds the value after ToUniversalTime, and that
        /// method treats a DateTime of Unspecified kind as local time.
        /// </summary>
        private DateTime CreatedOnInternal { get; set; }

        public long Id { get; set; }
        /// <summary>
        /// The getter's ToUniversalTime leaves an already-UTC value unchanged, so reads return what
        /// the setter stored.
        /// </summary>
        public DateTime CreatedOn { get { return CreatedOnInternal.ToUniversalTime(); } set { CreatedOnInternal = value.ToUniversalTime(); } }
        public string Directory { get; set; }
        public string DirectoryId { get; set; }
        public string FileName { get; set; }
        public string OldName { get; set; }
        public ActivityType ActivityType { get; set; }
        public string OriginDestination { get; set; }
        public int? CreatedBy { get; set; } //User ID
        public int? ModifiedBy { get; set; } //User ID
        public string DisplayName { get; set; }
        public bool IsDirectory { get; set; }
        /// <summary>
        /// Counts the further items grouped into this entry beyond the named one: 0 selects the
        /// single-item sentence, 1 selects the singular file sentence, and anything larger selects
        /// the plural sentence.
        /// </summary>
        public int StackCount { get; set; }
        /// <summary>
        /// Expected to hold a JSON array of strings, which is read back through AddedParticipant.
        /// </summary>
        public string AddedParticipantsJson { get; set; }
        public string RemovedParticipantsJson { get; set; }

        /// <summary>
        /// Deserializes the JSON on every read and returns its first entry, or null when the array
        /// is empty or the JSON is the literal null.
        /// </summary>
        public string AddedParticipant
        {
            get
            {
                var addedParticipants = JsonConvert.DeserializeObject<List<string>>(AddedParticipantsJson);
                return addedParticipants?.FirstOrDefault();
            }
        }
        
        /// <summary>
        /// Works like AddedParticipant, but over RemovedParticipantsJson.
        /// </summary>
        public string RemovedParticipant
        {
            get
            {
                var removedParticipants = JsonConvert.DeserializeObject<List<string>>(RemovedParticipantsJson);
                return removedParticipants?.FirstOrDefault();
            }
            
        }

        /// <summary>
        /// Chooses between the link-added and link-removed sentences for ShareLink entries.
        /// </summary>
        public bool HasLink { get; set; }

        /// <summary>
        /// Tests the bands from narrowest to widest, so the first match wins. An entry 3 hours old
        /// is Today if it falls on today's local date, but one made at 23:00 yesterday and read at
        /// 02:00 fails the date test and lands in LastSeven. A future timestamp gives a negative
        /// difference and counts as Recently, and anything older than 30 days is NoEra.
        /// </summary>
        public Era ActivityEra
        {
            get
            {
                // Both sides are in local time, so this difference and the date comparison below
                // agree.
                var diff = DateTime.Now.Subtract(CreatedOn.ToLocalTime());
                if (diff <= TimeSpan.FromMinutes(10)) return Era.Recently;
                if (diff <= TimeSpan.FromHours(1)) return Era.LastHour;
                if (CreatedOn.ToLocalTime().Date == DateTime.Now.Date) return Era.Today;
                if (diff <= TimeSpan.FromDays(7)) return Era.LastSeven;
                if (diff <= TimeSpan.FromDays(30)) return Era.LastThirty;

                return Era.NoEra;
            }
        }

        /// <summary>
        /// Cuts the main folder prefix off Directory and trims the backslashes. Directory must
        /// begin with the main folder path, otherwise Remove throws when the cut index is past the
        /// end of the string.
        /// </summary>
        public string ShortDirectory
        {
            get
            {
                var standardAccount = IocContainer.Get<IConfiguration>().GetStandardAccount();
                var mainFolderPath = standardAccount.MainFolderPath;
                int beginTrimIndex;

                // For the three root folders, matched by exact case-sensitive name, the cut starts
                // one level higher so the main folder's own name stays visible. With
                // MainFolderPath C:\Sync\ the path becomes C:\Sync and then C:, giving index 2. A
                // Directory of C:\Sync\My files\ for that folder loses "My files\", becomes
                // C:\Sync\, drops two characters and trims to Sync.
                if (FileName == "My files" || FileName == "Shared files" || FileName == "Public files")
                {
                    var trimmedMainFolder = mainFolderPath.EndsWith("\\") ? mainFolderPath.Remove(mainFolderPath.LastIndexOf("\\", StringComparison.Ordinal)) : mainFolderPath;
                    beginTrimIndex = trimmedMainFolder.Remove(trimmedMainFolder.LastIndexOf("\\", StringComparison.Ordinal)).Length;
                }
                else
                {
                    // With MainFolderPath C:\Sync\ the index is 8, so a file in C:\Sync\My
                    // files\Docs\ shows as My files\Docs.
                    beginTrimIndex = IocContainer.Get<IConfiguration>().GetStandardAccount().MainFolderPath.Length;
                }

                // For a folder entry, Directory ends with the folder's own name and a backslash,
                // so every occurrence of that segment is removed first and the parent path is what
                // gets shown.
                return (IsDirectory ? Directory.Replace(FileName + "\\", "") : Directory).Remove(0, beginTrimIndex).Trim('\\');
            }
        }

        /// <summary>
        /// For a folder, Directory already names the folder itself. For a file, the name is
        /// appended directly, so Directory needs a trailing backslash. Returns null when Directory
        /// is null.
        /// </summary>
        public string FullName
        {
            get
            {
                if (Directory != null)
                    return IsDirectory ? Directory : Directory + FileName;
                return null;
            }
        }

        /// <summary>
        /// Uses a substring test with backslashes on both sides, so it matches any path below a
        /// Shared files segment at any depth. Directory must not be null.
        /// </summary>
        public bool IsShared
        {
            get
            {
                return Directory.Contains("\\Shared files\\");
            }
        }

        public bool IsPublic
        {
            get
            {
                return Directory.Contains("\\Public files\\");
            }
        }

        /// <summary>
        /// Every sentence wraps names in b tags and wraps the location in an a tag whose braces
        /// hold FullName ahead of the ShortDirectory text. The result of Translate is turned into a
        /// string with ToString.
        /// </summary>
        public string ActivityTextBlock
        {
            get
            {
                var translationManager = IocContainer.Get<ITranslationManager>();

                switch (ActivityType)
                {
                    case ActivityType.Moved:
#region Moved

                        // Folders have only two wordings, so a StackCount of 1 uses the plural
                        // folder sentence.
                        if (IsDirectory)
                        {
                            //{0} was moved the folder {1} to {2} 
                            if (StackCount == 0)
                                return translationManager.Translate("ActivityLog_Text_MovedFolder", DisplayName, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                            //{0} moved the folder {1} and {2} more item(s) to {3}
                            return translationManager.Translate("ActivityLog_Text_MovedMoreFolder", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        }
                        if (StackCount == 0)
                            //{0} moved the file {1} to {2}
                            return translationManager.Translate("ActivityLog_Text_MovedFile", DisplayName, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        if (StackCount == 1)
                            //{0} moved the file {1} and {2} more item to {3}
                            return translationManager.Translate("ActivityLog_Text_MovedOneMoreFile", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        //{0} moved the file {1} and {2} more items to {3}
                        return translationManager.Translate("ActivityLog_Text_MovedMoreFiles", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion
                    case ActivityType.Added:
#region Added
                        // Inside Shared or Public files only folders get different wording, and
                        // files use the same Added keys as the branch below.
                        if (IsPublic || IsShared)
                        {
                            if (IsDirectory)
                            {
                                //{0} has shared an folder {1} with you
                                if (StackCount == 0)
                                    return translationManager.Translate("ActivityLog_Text_SharedFolder", DisplayName, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                                //{0} has shared an folder {1} and {2} more items with you
                                return translationManager.Translate("ActivityLog_Text_SharedMoreFolders", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                            }
                            if (StackCount == 0)
                                return translationManager.Translate("ActivityLog_Text_Added", DisplayName, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                            if (StackCount == 1)
                                return translationManager.Translate("ActivityLog_Text_AddedOneMoreFile", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                            return translationManager.Translate("ActivityLog_Text_AddedMoreFiles", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();

                        }

                        if (StackCount == 0)
                            //{0} added the file {1} to {2}
                            return translationManager.Translate("ActivityLog_Text_Added", DisplayName, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        if (StackCount == 1)
                            //{0} added the file {1} and {2} more item to {3}
                            return translationManager.Translate("ActivityLog_Text_AddedOneMoreFile", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        //{0} added the file {1} and {2} more items to {3}
                        return translationManager.Translate("ActivityLog_Text_AddedMoreFiles", DisplayName, "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    case ActivityType.Deleted:
#region Deleted
                        // Deleted sentences leave out DisplayName, so their placeholders start
                        // with the file name.
                        if (IsDirectory)
                        {
                            //Folder {0} was delete and can be found in {1}
                            if (StackCount == 0)
                                return translationManager.Translate("ActivityLog_Text_DeletedFolder", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                            //Folder {0} and {1} more items were delete and can be found in {2}
                            return translationManager.Translate("ActivityLog_Text_DeletedMoreFolders", "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        }
                        //File {0} was delete and can be found in {1}
                        if (StackCount == 0)
                            return translationManager.Translate("ActivityLog_Text_DeletedFile", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        if (StackCount == 1)
                            //File {0} and {1} more item were delete and can be found in {2}
                            return translationManager.Translate("ActivityLog_Text_DeletedOneMoreFile", "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        //File {0} and {1} more items were delete and can be found in {2}
                        return translationManager.Translate("ActivityLog_Text_DeletedMoreFiles", "<b>" + FileName + "</b>", StackCount, "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    // OldName fills the first bold slot and FileName the second, and StackCount is
                    // ignored.
                    case ActivityType.Renamed:
#region Renamed
                        return IsDirectory
                            ? translationManager.Translate("ActivityLog_Text_RenamedFolder", DisplayName, "<b>" + OldName + "</b>", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString()
                            //{0} renamed the file {1} to {2} in {3}
                            : translationManager.Translate("ActivityLog_Text_RenamedFile", DisplayName, "<b>" + OldName + "</b>", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    // Uses the file wording for folders too and ignores StackCount.
                    case ActivityType.Edited:
#region Edited
                        //{0} edited {1} in {2}
                        return translationManager.Translate("ActivityLog_Text_EditedFile", DisplayName, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    // The first bold argument is the first added participant, not the acting user.
                    // When StackCount is above 0, the count follows it as the number of further
                    // people.
                    case ActivityType.Shared:
#region Shared
                        if (StackCount == 0)
                            //{0} has shared {1} with {2}
                            return translationManager.Translate("ActivityLog_Text_AddedParticipant", "<b>" + AddedParticipant + "</b>", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        //{0} and {1} more people have been invited to {2}
                        return translationManager.Translate("ActivityLog_Text_AddedParticipants", "<b>" + AddedParticipant + "</b>", StackCount, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    // Mirrors the Shared case, using RemovedParticipant.
                    case ActivityType.ShareRevoked:
#region ShareRevoked
                        if (StackCount == 0)
                            //{0} has stopped sharing {1} with {2}
                            return translationManager.Translate("ActivityLog_Text_RemovedParticipant", "<b>" + RemovedParticipant + "</b>", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
                        //{0} and {1} more people have been removed from {2}
                        return translationManager.Translate("ActivityLog_Text_RemovedParticipants", "<b>" + RemovedParticipant + "</b>", StackCount, "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    case ActivityType.ShareLink:
#region ShareLink
                        // HasLink set to false gives the link-removed sentence, and true gives the
                        // link-added one.
                        return !HasLink ? translationManager.Translate("ActivityLog_Text_DeletedLink", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString() : 
                                translationManager.Translate("ActivityLog_Text_AddedLink", "<b>" + FileName + "</b>", "<a>{" + FullName + "}" + ShortDirectory + "</a>").ToString();
#endregion

                    default:
                        // Reached for any ActivityType value without a case, including integers
                        // cast to the enum.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the caller's member name filled in by CallerMemberName, and
        /// the null-conditional call does nothing when there are no subscribers.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
