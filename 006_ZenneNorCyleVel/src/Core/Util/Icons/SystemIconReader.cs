using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.Core.Util.Icons
{
    public static class SystemIconReader
    {
        // ReSharper disable InconsistentNaming

        private const uint ShgfiIcon = 0x000000100; // get icon
        private const uint ShgfiLinkoverlay = 0x000008000; // put a link overlay on icon
        private const uint ShgfiLargeicon = 0x000000000; // get large icon
        private const uint ShgfiSmallicon = 0x000000001; // get small icon
        private const uint ShgfiUsefileattributes = 0x000000010; // use passed dwFileAttribute
        private const uint ShgfiLinkOverlay = 0x000008000; // put a link overlay on icon
        private const uint FileAttributeNormal = 0x00000080;
        private const uint FileAttributeDirectory = 0x00000010;
        // ReSharper restore InconsistentNaming

        /// <summary>
        ///     Stores the path and file name (PIDL - pointer to an item identifier list)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct Itemidlist
        {
            // ReSharper disable MemberCanBePrivate.Global
            // ReSharper disable FieldCanBeMadeReadOnly.Global
            public Shitemid mkid;
            // ReSharper restore FieldCanBeMadeReadOnly.Global
            // ReSharper restore MemberCanBePrivate.Global
        }

        /// <summary>
        ///     Structure containing information about the files
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct Shfileinfo
        {
            public const int Namesize = 80;

            /// <summary>
            ///     Handle to the icon that represents the file
            /// </summary>
#pragma warning disable 169
#pragma warning disable 649
            public IntPtr hIcon;
#pragma warning restore 649
            /// <summary>
            ///     Index of the icon within the image list
            /// </summary>
            public int iIcon;
            /// <summary>
            ///     Various attributes of the file
            /// </summary>
#pragma warning disable 649
            public uint dwAttributes;
#pragma warning restore 649
            /// <summary>
            ///     Path to the file
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDisplayName;
            /// <summary>
            ///     File type
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Namesize)]
            public string szTypeName;
        }

        /// <summary>
        ///     Stores an item indentifier (PIDL - pointer to an item identifier list)
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Shitemid
        {
            /// <summary>
            ///     Size of the ITEMIDLIST (in BYTES)
            /// </summary>
            // ReSharper disable FieldCanBeMadeReadOnly.Global
            public ushort cb;
            // ReSharper restore FieldCanBeMadeReadOnly.Global
            /// <summary>
            ///     The item identifier
            /// </summary>
            // ReSharper disable FieldCanBeMadeReadOnly.Global
            [MarshalAs(UnmanagedType.LPArray)] public byte[] abID;
            // ReSharper restore FieldCanBeMadeReadOnly.Global
        }

        /// <summary>
        ///     File and folder icon sizes that may be retrieved
        /// </summary>
        public enum IconSize
        {
            /// <summary>
            ///     10
            /// </summary>
            // ReSharper disable UnusedMember.Global
            IconSize16 = 0,
            // ReSharper restore UnusedMember.Global
            /// <summary>
            ///     20
            /// </summary>
            // ReSharper disable UnusedMember.Global
            IconSize32 = 1
            // ReSharper restore UnusedMember.Global
        }

        /// <summary>
        ///     Retrieve icons with or without overlay graphics
        /// </summary>
        public enum IconStyle
        {
            /// <summary>
            ///     Plain icon
            /// </summary>
            StylePlain = 0,
            /// <summary>
            ///     Icon with link overlay
            /// </summary>
            StyleWithOverlay = 1
        }

        /// <summary>
        ///     Indicate the type of item supplied for retreiving icons
        /// </summary>
        public enum ItemType
        {
            /// <summary>
            ///     File icon
            /// </summary>
            // ReSharper disable UnusedMember.Global
            File = 0,
            // ReSharper restore UnusedMember.Global
            /// <summary>
            ///     Directory icon
            /// </summary>
            Directory = 1
        }

        /// <summary>
        ///     Used to access system folder and file icons, new for .NET 3.0.
        /// </summary>
        /// <remarks>
        ///     https://code.msdn.microsoft.com/windowsdesktop/C-Get-System-Folder-and-8c21c297
        /// </remarks>
        /// <param name="fullItemPath">
        ///     Long path to a file or directory
        /// </param>
        /// <param name="type">
        ///     File/Directory as type
        /// </param>
        /// <param name="size">
        ///     large/small icon
        /// </param>
        /// <param name="style">
        ///     icon style
        /// </param>
        /// <returns></returns>
        // ReSharper disable once MemberCanBePrivate.Global
        public static Icon GetFilesystemItemIcon(string fullItemPath, ItemType type, IconSize size = IconSize.IconSize16, IconStyle style = IconStyle.StylePlain)
        {
            // 1. Setup properties for the call
            var shinfo = new Shfileinfo();
            uint flags = ShgfiIcon | ShgfiUsefileattributes;
            if (style == IconStyle.StyleWithOverlay) flags += ShgfiLinkOverlay;
            if (size == IconSize.IconSize16)
                flags += ShgfiSmallicon;
            else {
                flags += ShgfiLargeicon;
            }

            // 2. Set requested item type (i.e. file or directory)
            uint fileattribute = FileAttributeNormal;
            if (type == ItemType.Directory)
                fileattribute += FileAttributeDirectory;

            // 3. Get the icon
            SHGetFileInfo(fullItemPath,
                fileattribute,
                ref shinfo,
                (uint)Marshal.SizeOf(shinfo),
                flags);

            // 4. Clone and free the icon since the GDI doesn't do this for us
            Icon icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
            DestroyIcon(shinfo.hIcon);
            return icon;
        }

        /// <summary>
        ///     Obtain icon of any file/directory
        /// </summary>
        /// <param name="pszPath">
        ///     Path to the file/directory
        /// </param>
        /// <param name="dwFileAttributes">
        ///     File attribute Normal/Directory
        /// </param>
        /// <param name="psfi">
        ///     Reference to the Shfileinfo structure
        /// </param>
        /// <param name="cbFileInfo">
        ///     Count of the Shfileinfo structure
        /// </param>
        /// <param name="uFlags">
        ///     Flags defined to set properties for the call
        /// </param>
        /// <returns></returns>
        [DllImport("Shell32.dll")]
        private static extern IntPtr SHGetFileInfo(
            [MarshalAs(UnmanagedType.LPStr)] string pszPath,
            uint dwFileAttributes,
            ref Shfileinfo psfi,
            uint cbFileInfo,
            uint uFlags
        );

        /// <summary>
        ///     Destroys the icon and frees all memory
        /// </summary>
        /// <param name="hIcon">
        ///     Handle of icon
        /// </param>
        [DllImport("User32.dll", EntryPoint = "DestroyIcon")]
#pragma warning restore 169
        private static extern int DestroyIcon(IntPtr hIcon);
    }
}
