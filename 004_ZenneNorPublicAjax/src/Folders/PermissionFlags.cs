/*
 * Encodes a folder permission as one long bit set, with separate bit groups for folder, read,
 * modify, delete and admin rights. PermissionLevels names common combinations as levels 0 to 8.
 */
using System;

namespace ZenneNor.Public.Ajax.Folders
{
    [Flags()]
    public enum PermissionFlags : long
    {
        /// <summary>
        /// Every NoPermissions member is 0, so HasFlag on it is always true; an area has no rights
        /// only when none of its bits are set.
        /// </summary>
        Folder_NoPermissions = 0,
        Folder_SeeFolder = 1,
        Folder_CreateObjects = 2,
        Folder_CreateSubfolders = 4,
        /// <summary>
        /// The areas use disjoint bits: folder up to 64, read 128 to 8192, modify 16384 to 1048576,
        /// delete from 2097152 and admin 268435456.
        /// </summary>
        Folder_Admin = 64,
        Read_NoPermissions = 0,
        Read_OwnObjects = 128,
        Read_AllObjects = 256,
        Read_Admin = 8192,
        Modify_NoPermissions = 0,
        Modify_OwnObjects = 16384,
        Modify_AllObjects = 32768,
        Modify_Admin = 1048576,
        Delete_NoPermissions = 0,
        Delete_OwnObjects = 2097152,
        Delete_AllObjects = 4194304,
        Delete_Admin = 134217728,
        Admin_NoPermissions = 0,
        Admin_ModifyPermissions = 268435456
    }

    public static class PermissionLevels
    {
        public const PermissionFlags LEVEL_0 = PermissionFlags.Folder_NoPermissions;

        public const PermissionFlags LEVEL_1 = PermissionFlags.Folder_CreateObjects;

        public const PermissionFlags LEVEL_2 = PermissionFlags.Folder_SeeFolder | PermissionFlags.Read_AllObjects;

        public const PermissionFlags LEVEL_3 = PermissionFlags.Folder_CreateObjects | PermissionFlags.Read_AllObjects;

        /// <summary>
        /// Worked value: 2 + 256 + 16384 + 2097152 = 2113794.
        /// </summary>
        public const PermissionFlags LEVEL_4 = PermissionFlags.Folder_CreateObjects | PermissionFlags.Read_AllObjects | PermissionFlags.Modify_OwnObjects | PermissionFlags.Delete_OwnObjects;

        public const PermissionFlags LEVEL_5 = PermissionFlags.Folder_CreateSubfolders | PermissionFlags.Read_AllObjects | PermissionFlags.Modify_OwnObjects | PermissionFlags.Delete_OwnObjects;

        public const PermissionFlags LEVEL_6 = PermissionFlags.Folder_CreateObjects | PermissionFlags.Read_AllObjects | PermissionFlags.Modify_AllObjects | PermissionFlags.Delete_AllObjects;

        public const PermissionFlags LEVEL_7 = PermissionFlags.Folder_CreateSubfolders | PermissionFlags.Read_AllObjects | PermissionFlags.Modify_AllObjects | PermissionFlags.Delete_AllObjects;

        /// <summary>
        /// Sets every area's admin bit: 64 + 8192 + 1048576 + 134217728 + 268435456 = 403710016.
        /// </summary>
        public const PermissionFlags LEVEL_8 = PermissionFlags.Folder_Admin | PermissionFlags.Read_Admin | PermissionFlags.Modify_Admin | PermissionFlags.Delete_Admin | PermissionFlags.Admin_ModifyPermissions;
    }
}
