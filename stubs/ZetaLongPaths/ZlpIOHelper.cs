/*
 * Stand-in for ZetaLongPaths' ZlpIOHelper (not served by NuGet): opens a file handle through
 * System.IO, turning the Win32 creation disposition, access and share values into System.IO's.
 */
using System;
using Microsoft.Win32.SafeHandles;
using ZetaLongPaths.Native;

namespace ZetaLongPaths
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class ZlpIOHelper
    {
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint ReadData = 0x1;
        private const uint WriteOrAppendData = 0x2 | 0x4;

        /// <summary>
        /// Opens the file and returns its handle; the caller disposes it.
        /// </summary>
        /// <param name="filePath">The file to open.</param>
        /// <param name="creationDisposition">Whether to open only an existing file or create a missing one.</param>
        /// <param name="fileAccess">Win32 access rights: generic rights or read/write/append data.</param>
        /// <param name="fileShare">Win32 share mode: what others may do meanwhile.</param>
        /// <param name="useAsync">Opens the file for asynchronous (overlapped) use.</param>
        /// <exception cref="System.IO.IOException">The file cannot be opened, e.g. another process holds it.</exception>
        public static SafeFileHandle CreateFileHandle(string filePath, CreationDisposition creationDisposition, FileAccess fileAccess, FileShare fileShare, bool useAsync = false)
        {
            var access = (uint)fileAccess;
            bool read = (access & (GenericRead | (uint)FileAccess.GenericAll | ReadData)) != 0;
            bool write = (access & (GenericWrite | (uint)FileAccess.GenericAll | WriteOrAppendData)) != 0;
            var ioAccess = read && write ? System.IO.FileAccess.ReadWrite : write ? System.IO.FileAccess.Write : System.IO.FileAccess.Read;

            System.IO.FileMode mode;
            switch (creationDisposition)
            {
                case CreationDisposition.OpenExisting:
                    mode = System.IO.FileMode.Open;
                    break;
                case CreationDisposition.OpenAlways:
                    mode = System.IO.FileMode.OpenOrCreate;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("creationDisposition", creationDisposition, null);
            }

            // Win32 share bits 1, 2 and 4 are System.IO's Read, Write and Delete.
            var share = (System.IO.FileShare)((uint)fileShare & 0x7);

            var stream = new System.IO.FileStream(filePath, mode, ioAccess, share, 4096, useAsync ? System.IO.FileOptions.Asynchronous : System.IO.FileOptions.None);
            // The open handle is handed to a new SafeFileHandle that the caller owns. The stream and
            // its own handle object are dropped without closing it (their finalizers would).
            var streamHandle = stream.SafeFileHandle;
            GC.SuppressFinalize(stream);
            GC.SuppressFinalize(streamHandle);
            return new SafeFileHandle(streamHandle.DangerousGetHandle(), true);
        }
    }
}
