/*
 * The sharing window of an item the user administers. It hands the work to the invite view model
 * of the item's kind (SharingInviteDirectoryWindowViewModel for a folder,
 * SharingInviteFileWindowViewModel for a file), which lists the permissions, finds recipients,
 * changes roles and saves; the window binds to it through Invite and closes when it does.
 */
using System;
using System.IO;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class SharingViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        public SharingViewModel(string itemToShare)
        {
            if (string.IsNullOrEmpty(itemToShare))
            {
                throw new ArgumentException("Can not find any item to share", nameof(itemToShare));
            }

            var isDirectory = Alphaleonis.Win32.Filesystem.File.GetAttributes(itemToShare).HasFlag(FileAttributes.Directory);
            Invite = isDirectory
                ? (ZenneNor.PublicUI.WPF.MVVM.ViewModel)new SharingInviteDirectoryWindowViewModel(itemToShare.EndsWith(@"\") ? itemToShare : itemToShare + @"\")
                : new SharingInviteFileWindowViewModel(itemToShare);
            IsDirectory = isDirectory;
            Title = Invite.Title;
            Invite.RequestClosing += (sender, e) => OnRequestClosing(e);
        }

        /// <summary>
        /// The invite view model of the shared folder or file.
        /// </summary>
        public ZenneNor.PublicUI.WPF.MVVM.ViewModel Invite { get; private set; }

        /// <summary>
        /// Whether a folder is shared (else a file).
        /// </summary>
        public bool IsDirectory { get; private set; }

        protected override void Dispose(bool disposing)
        {
            Invite.Dispose();
            base.Dispose(disposing);
        }
    }
}
