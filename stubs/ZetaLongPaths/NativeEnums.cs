/*
 * Stand-in for ZetaLongPaths' Win32 enums (ZetaLongPaths.Native, not served by NuGet): only the
 * members the client names, with their Win32 values, since the client also casts plain numbers.
 */
using System;

namespace ZetaLongPaths.Native
{
    /// <summary>
    /// What to do when the file exists or not (Win32 CreateFile dwCreationDisposition).
    /// </summary>
    public enum CreationDisposition : uint
    {
        /// <summary>Open the file; fail if it does not exist.</summary>
        OpenExisting = 3,
        /// <summary>Open the file; create it if it does not exist.</summary>
        OpenAlways = 4
    }

    /// <summary>
    /// Access rights asked for (Win32 dwDesiredAccess): the generic rights, or the file rights
    /// 1 (read data), 2 (write data) and 4 (append data).
    /// </summary>
    [Flags]
    public enum FileAccess : uint
    {
        /// <summary>Read and write access.</summary>
        GenericAll = 0x10000000
    }

    /// <summary>
    /// What others may do with the file while it is open (Win32 dwShareMode: 1 read, 2 write,
    /// 4 delete).
    /// </summary>
    [Flags]
    public enum FileShare : uint
    {
        /// <summary>Others may write.</summary>
        Write = 2
    }

    /// <summary>
    /// File attributes (Win32 values, which are those of System.IO.FileAttributes).
    /// </summary>
    [Flags]
    public enum FileAttributes
    {
        /// <summary>The item is a directory.</summary>
        Directory = 0x10
    }
}
