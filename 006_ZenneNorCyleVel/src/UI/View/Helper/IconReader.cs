/*
 * Fetches Windows shell icons through SHGetFileInfo. For a file, the icon comes from the name and
 * a normal-file attribute. For a folder, the generic directory icon is used.
 * SHGFI_USEFILEATTRIBUTES means nothing on disk is read, so the path need not exist. Each native
 * icon is copied into a managed Icon and then released.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public class IconReader
    {
        public enum IconSize
        {
            Large = 0,
            Small = 1
        }

        public enum FolderType
        {
            Open = 0,
            Closed = 1
        }

        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            var shfi = new Shell32.SHFILEINFO();
            const uint shgfi_icon = 0x000000100;
            var flags = shgfi_icon | Shell32.SHGFI_USEFILEATTRIBUTES;

            // Flags are combined with +=; this acts as a bitwise OR only because each flag is a
            // distinct bit and is added at most once.
            if (true == linkOverlay) flags += Shell32.SHGFI_LINKOVERLAY;

            switch (size)
            {
                // Only Small selects the small icon; any other IconSize value, including undefined
                // casts, falls to large.
                case IconSize.Small:
                    flags += Shell32.SHGFI_SMALLICON;
                    break;
                default:
                    flags += Shell32.SHGFI_LARGEICON;
                    break;
            }

            Shell32.SHGetFileInfo(name,
                Shell32.FILE_ATTRIBUTE_NORMAL,
                ref shfi,
                (uint) Marshal.SizeOf(shfi),
                flags);

            // Icon.FromHandle does not own the handle, so the clone is taken first; only then can
            // DestroyIcon free the native icon without breaking the returned one.
            var icon = (Icon) Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon);
            return icon;
        }


        public static Icon GetFolderIcon(IconSize size, FolderType folderType)
        {
            const uint shgfi_icon = 0x000000100;
            uint flags = shgfi_icon | Shell32.SHGFI_USEFILEATTRIBUTES;

            if (FolderType.Open == folderType)
                flags += Shell32.SHGFI_OPENICON;

            switch (size)
            {
                case IconSize.Small:
                    flags += Shell32.SHGFI_SMALLICON;
                    break;
                default:
                    flags += Shell32.SHGFI_LARGEICON;
                    break;
            }

            var shfi = new Shell32.SHFILEINFO();
            // The name is null and only the directory attribute is given, so the shell returns its
            // generic folder icon.
            Shell32.SHGetFileInfo(null,
                Shell32.FILE_ATTRIBUTE_DIRECTORY,
                ref shfi,
                (uint) Marshal.SizeOf(shfi),
                flags);

            var icon = (Icon) Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon);
            return icon;
        }
    }

    public class User32
    {
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
}
