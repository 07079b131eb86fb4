using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class FolderMapping : INotifyPropertyChanged
    {
        #region Members

        private string _remoteFolderName;

        #endregion

        public FolderMapping(string id, Account account, string linkID, string remoteFolderId, string remoteFolderName, string localName, string localFolderPath)
        {
            Id = id;
            Account = account;
            LinkID = linkID;
            RemoteFolderId = remoteFolderId;
            RemoteFolderName = remoteFolderName;
            LocalName = localName;
            LocalFolderPath = localFolderPath;

            SelectiveSync = new List<SelectiveSyncFolder>();
        }

        public FolderMapping() {}

        /// <summary>
        /// The uniquer identifier for the FolderMapping
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The local parent folder path
        /// </summary>
        public string LocalFolderPath { get; set; }

        /// <summary>
        /// The corresponding id of the remote folder
        /// </summary>
        public string RemoteFolderId { get; set; }

        /// <summary>
        /// The corresponding name of the remote folder
        /// </summary>
        public string RemoteFolderName
        {
            get { return _remoteFolderName; }
            set
            {
                if (value != _remoteFolderName)
                {
                    _remoteFolderName = value; 
                    OnPropertyChanged(nameof(ServerDisplayPath));
                }
            }
        }

        /// <summary>
        /// The local name
        /// </summary>
        public string LocalName { get; set; }

        /// <summary>
        /// The id of other folder mapping (of normal customer) for root folder case (as on premise customer don't have My files folder)
        /// </summary>
        public string LinkID { get; set; }

        /// <summary>
        /// List of selected selective sync folder, if empty sync all
        /// </summary>
        public List<SelectiveSyncFolder> SelectiveSync { get; set; }

        public string ServerDisplayPath
        {
            get
            {
                if (RemoteFolderName != null)
                {
                    return RemoteFolderName.Replace("/", " > ");
                }

                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Account Account { get; set; }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    class FolderMappingComparer : IEqualityComparer<FolderMapping>
    {
        public bool Equals(FolderMapping x, FolderMapping y)
        {
            return x.Id == y.Id && x.LinkID == y.LinkID && x.LocalFolderPath == y.LocalFolderPath && x.RemoteFolderId == y.RemoteFolderId && x.RemoteFolderName == y.RemoteFolderName;
        }

        public int GetHashCode(FolderMapping obj)
        {
            return obj.Id?.GetHashCode() ?? 0;
        }
    }
}
