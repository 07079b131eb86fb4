using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32.SafeHandles;
using ZenneNor.CyleVel.Logging;

namespace ZenneNor.CyleVel.Core.FileSystem.Util {
    public static class DirectoryHelper {
        
        private enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        [Flags]
        private enum EFileAccess : uint
        {
            //
            // Standart Section
            //

            AccessSystemSecurity = 0x1000000,   // AccessSystemAcl access type
            MaximumAllowed = 0x2000000,     // MaximumAllowed access type

            Delete = 0x10000,
            ReadControl = 0x20000,
            WriteDac = 0x40000,
            WriteOwner = 0x80000,
            Synchronize = 0x100000,

            StandardRightsRequired = 0xF0000,
            StandardRightsRead = ReadControl,
            StandardRightsWrite = ReadControl,
            StandardRightsExecute = ReadControl,
            StandardRightsAll = 0x1F0000,
            SpecificRightsAll = 0xFFFF,

            //
            // Generic ACCESS_MASK
            //

            FileReadData = (0x0001),    // file & pipe
            FileListDirectory = (0x0001),        // directory

            FileWriteData = (0x0002),    // file & pipe

            FileAddFile = (0x0002),        // directory
            FileAppendData = (0x0004),   // file

            FileAddSubdirectory = (0x0004),  // directory

            FileCreatePipeInstance = (0x0004),   // named pipe

            FileReadEa = (0x0008),          // file & directory

            FileWriteEa = (0x0010),         // file & directory

            FileExecute = (0x0020),          // file
            FileTraverse = (0x0020),        // directory

            FileDeleteChild = (0x0040),     // directory

            FileReadAttributes = (0x0080),       // all

            FileWriteAttributes = (0x0100),      // all
            //
            // Keep FILE_* as compatibility for desktop API
            //

            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,

            FileAllAccess = StandardRightsRequired | Synchronize | 0x1FF,
            FileGenericRead = StandardRightsRead | FileReadData | FileReadAttributes | FileReadEa | Synchronize,
            FileGenericWrite = StandardRightsWrite | FileWriteData | FileWriteAttributes | FileWriteEa | FileAppendData | Synchronize,
            FileGenericExecute = StandardRightsExecute | FileReadAttributes | FileExecute | Synchronize
        }

        [Flags]
        private enum EFileShare : uint
        {
            None = 0x00000000,
            /// <summary>
            /// Enables subsequent open operations on an object to request read access. 
            /// Otherwise, other processes cannot open the object if they request read access. 
            /// If this flag is not specified, but the object has been opened for read access, the function fails.
            /// </summary>
            Read = 0x00000001,
            /// <summary>
            /// Enables subsequent open operations on an object to request write access. 
            /// Otherwise, other processes cannot open the object if they request write access. 
            /// If this flag is not specified, but the object has been opened for write access or has a file mapping with write access, the function fails.
            /// </summary>
            Write = 0x00000002,
            /// <summary>
            /// Enables subsequent open operations on an object to request delete access. 
            /// Otherwise, other processes cannot open the object if they request delete access.
            /// If this flag is not specified, but the object has been opened for delete access, the function fails.
            /// </summary>
            Delete = 0x00000004
        }

        [Flags]
        private enum EFileAttributes : uint {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            WriteThrough = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern SafeFileHandle CreateFile(
            string lpFileName,
            EFileAccess dwDesiredAccess,
            EFileShare dwShareMode, // "File access sharing mode"
            IntPtr securityAttributes, // Use System.IntPtr.Zero
            ECreationDisposition dwCreationDisposition,
            EFileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile // Use System.IntPtr.Zero
        );

        /// <summary>
        /// Diese Methode ist ähnlich wie MoveFileEx funktioniert jedoch ignoriert Sie dabei Dateien, bei denen die Permissions nicht passen.
        /// Des weiteren werden per default Folder erstellt, falss der Zielfolder nicht existiert.
        /// Diese Methode verschiebt einen Ordner inklusiver aller Inhalt. Rekursivität ist vorhanden.
        /// </summary>
        public static bool MoveFolderEx(string sourceDirectory, string destinationDirectory, List<FileError> filesNotMoved, List<string> foldersNotMoved = null) {

            if (!Directory.Exists(destinationDirectory)) {
                Directory.CreateDirectory(destinationDirectory);
            }

            if (filesNotMoved == null) {
                filesNotMoved = new List<FileError>();
            }

            foreach (string f in Directory.GetFiles(sourceDirectory)) {
                String name = Path.GetFileName(f);
                String dest = Path.Combine(destinationDirectory, name);
                try {
                    File.Move(f, dest);
                }
                catch (Exception ex) {
                    filesNotMoved.Add(new FileError() {
                        Exception = ex,
                        Source = new FileInfo(f),
                        Destination = new FileInfo(dest)
                    });
                }
            }

            foreach (string folder in Directory.GetDirectories(sourceDirectory)) {
                String name = Path.GetFileName(folder);
                String dest = Path.Combine(destinationDirectory, name);
                MoveFolderEx(folder, dest, filesNotMoved, foldersNotMoved);
            }

            if (IsEmptyDirectoryHelper.IsCompletlyEmpty(sourceDirectory)) {
                try {
                    Directory.Delete(sourceDirectory);
                    return true;
                }
                catch (System.IO.IOException ex) {
                    Logger.Verbose("DirectoryHelper.MoveFolderEx: Can not delete Folder: " + sourceDirectory + ", error message: " + ex.Message);
                    foldersNotMoved?.Add(sourceDirectory);
                }
            }
            return false;
        }

        public static void DeleteDirectory(string target_dir) {
            try {
                var files = Directory.GetFiles(target_dir);
                var dirs = Directory.GetDirectories(target_dir);

                foreach (var file in files) {
                    // reset attributes first
                    Alphaleonis.Win32.Filesystem.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                    // delete file
                    Alphaleonis.Win32.Filesystem.File.Delete(file);
                }

                foreach (var dir in dirs) {
                    DeleteDirectory(dir);
                }

                Directory.Delete(target_dir, false);
            }
            catch (Exception ex) {
                Logger.Error("Error deleting directory \"{0}\": {1}", target_dir, ex.Message);
                Logger.Verbose(ex.StackTrace);        
            }
        }

        public static SafeFileHandle OpenExclusive(DirectoryInfo directory)
        {
            SafeFileHandle handle = CreateFile(directory.FullName, DirectoryHelper.EFileAccess.GenericAll, DirectoryHelper.EFileShare.Read, IntPtr.Zero, DirectoryHelper.ECreationDisposition.OpenExisting, DirectoryHelper.EFileAttributes.BackupSemantics, IntPtr.Zero);
            return (handle == null || handle.IsInvalid)? null : handle;
        }

        public static List<string> GetDirectories(this string root, int depth)
        {
          List<string> directoryList = new List<string>();
          foreach (string directory in Directory.EnumerateDirectories(root))
          {
            directoryList.Add(directory);
            if (depth > 0)
              directoryList.AddRange(DirectoryHelper.GetDirectories(directory, depth - 1));
          }

          return directoryList;
        }
    }

    public class FileError {
        public FileInfo Source { get; set; }
        public FileInfo Destination { get; set; }
        public Exception Exception { get; set; }
    }
}
