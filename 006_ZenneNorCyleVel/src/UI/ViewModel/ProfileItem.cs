/*
 * One account profile in the preferences' profile list: its folder mapping, the server version
 * text, the quota and the visibility of the buttons the server allows. Changes are announced, so
 * the list follows them; a change of the mapping's paused state re-announces the mapping.
 */
using System.ComponentModel;
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class ProfileItem : INotifyPropertyChanged
    {
        private FolderMapping folderMapping;
        private bool isExpanded;
        private QuotaPrettyPrinter quotaPrettyPrinter;
        private Visibility quotaVisibility = Visibility.Collapsed;
        private Visibility buyQuotaVisibility = Visibility.Visible;
        private Visibility changeFolderVisibility = Visibility.Visible;
        private Visibility selectFoldersToSyncVisibility = Visibility.Visible;
        private string serverVersion;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The profile's folder mapping; its paused state is followed.
        /// </summary>
        public FolderMapping FolderMapping
        {
            get { return folderMapping; }
            set
            {
                if (folderMapping != null)
                {
                    folderMapping.PausedChanged -= folderMapping_PausedChanged;
                }
                folderMapping = value;
                if (folderMapping != null)
                {
                    folderMapping.PausedChanged += folderMapping_PausedChanged;
                }
                OnPropertyChanged(nameof(FolderMapping));
            }
        }

        /// <summary>
        /// Whether the profile is shown opened in the list.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        /// <summary>
        /// The account's quota as texts, null while unknown.
        /// </summary>
        public QuotaPrettyPrinter QuotaPrettyPrinter
        {
            get { return quotaPrettyPrinter; }
            set { quotaPrettyPrinter = value; OnPropertyChanged(nameof(QuotaPrettyPrinter)); }
        }

        public Visibility QuotaVisibility
        {
            get { return quotaVisibility; }
            set { quotaVisibility = value; OnPropertyChanged(nameof(QuotaVisibility)); }
        }

        public Visibility BuyQuotaVisibility
        {
            get { return buyQuotaVisibility; }
            set { buyQuotaVisibility = value; OnPropertyChanged(nameof(BuyQuotaVisibility)); }
        }

        public Visibility ChangeFolderVisibility
        {
            get { return changeFolderVisibility; }
            set { changeFolderVisibility = value; OnPropertyChanged(nameof(ChangeFolderVisibility)); }
        }

        public Visibility SelectFoldersToSyncVisibility
        {
            get { return selectFoldersToSyncVisibility; }
            set { selectFoldersToSyncVisibility = value; OnPropertyChanged(nameof(SelectFoldersToSyncVisibility)); }
        }

        /// <summary>
        /// The server and API versions as shown to the user.
        /// </summary>
        public string ServerVersion
        {
            get { return serverVersion; }
            set { serverVersion = value; OnPropertyChanged(nameof(ServerVersion)); }
        }

        /// <summary>
        /// Re-announces the folder mapping, so the texts bound to its state are read again.
        /// </summary>
        public void folderMapping_PausedChanged()
        {
            OnPropertyChanged(nameof(FolderMapping));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
