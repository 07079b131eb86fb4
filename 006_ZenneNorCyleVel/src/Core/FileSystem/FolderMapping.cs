/*
 * Describes one local-to-remote folder pairing with its selective-sync list. Changes to
 * RemoteFolderName are reported through PropertyChanged under the derived ServerDisplayPath, so
 * bound views refresh the displayed path. FolderMappingComparer checks five identifying fields for
 * equality and hashes on Id alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZenneNor.CyleVel.Annotations;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public partial class FolderMapping : INotifyPropertyChanged
    {
        #region Members

        private string _remoteFolderName;

        #endregion

        /// <summary>
        /// A null linkID falls back to the account's Id, and to null when the account is also null.
        /// SelectiveSync starts empty here, meaning every folder is synced.
        /// </summary>
        public FolderMapping(string id, Account account, string linkID, string remoteFolderId, string remoteFolderName, string localName, string localFolderPath)
        {
            Id = id;
            // Account is found through LinkID (FolderMapping.Pairing.cs).
            LinkID = linkID ?? account?.Id;
            RemoteFolderId = remoteFolderId;
            RemoteFolderName = remoteFolderName;
            LocalName = localName;
            LocalFolderPath = localFolderPath;

            SelectiveSync = new List<SelectiveSyncFolder>();
        }

        /// <summary>
        /// Leaves every property, including SelectiveSync, at null.
        /// </summary>
        public FolderMapping() {}

        /// <summary>
        /// The corresponding name of the remote folder
        /// </summary>
        public string RemoteFolderName
        {
            get { return _remoteFolderName; }
            set
            {
                // Notifies only on a real change, and names ServerDisplayPath rather than
                // RemoteFolderName because that is the value derived from it.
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
        /// List of selected selective sync folder, if empty sync all
        /// </summary>
        public List<SelectiveSyncFolder> SelectiveSync { get; set; }

        public string ServerDisplayPath
        {
            get
            {
                if (RemoteFolderName != null)
                {
                    // For example, "Root/Docs/A" is shown as "Root > Docs > A"; a null name gives
                    // null.
                    return RemoteFolderName.Replace("/", " > ");
                }

                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Equality on Id, LinkID, LocalFolderPath, RemoteFolderId and RemoteFolderName; the Id-only
    /// hash stays consistent because equal mappings share an Id, and a null Id hashes to 0.
    /// </summary>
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
