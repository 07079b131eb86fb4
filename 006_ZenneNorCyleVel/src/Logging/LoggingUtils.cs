/*
 * Two log-file helpers: WriteZipFile packs a list of files into one Zip64 archive, and
 * DeleteOldLogFiles removes aged .log files from the local application directory. Both catch every
 * exception themselves; WriteZipFile logs failures through Logger, while DeleteOldLogFiles drops
 * them silently, so callers cannot tell whether either succeeded.
 */
using System;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Logging
{
    public static class LoggingUtils
    {
        /// <summary>
        /// Zips the given files in to one big file.
        /// </summary>
        /// <param name="filesToZip">
        /// The files to zip.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        public static void WriteZipFile(List<string> filesToZip, string path)
        {
            // All arguments are checked before the archive is created, so a null path, a missing
            // target directory or any missing input file leaves no output file; each such
            // exception lands in the catch below.
            try
            {
                // Compression level on SharpZipLib's 0 to 9 scale.
                const int level = 5;

                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    throw new System.IO.DirectoryNotFoundException(path);
                }

                if (filesToZip == null)
                {
                    throw new ArgumentNullException("filesToZip");
                }

                // check that all files that should be zipped, exists
                foreach (string file in filesToZip)
                {
                    if (!File.Exists(file))
                    {
                        throw new System.IO.FileNotFoundException(file);
                    }
                }

                using (var fsOut = new System.IO.FileStream(path, System.IO.FileMode.Create))
                {
                    using (var zipStream = new ZipOutputStream(fsOut))
                    {
                        zipStream.SetLevel(level);
                        zipStream.UseZip64 = UseZip64.On;

                        ZipEntry newEntry = null;
                        var buffer = new byte[4097];
                        int size = 0;
                        System.IO.FileStream fs = null;

                        for (int i = 0; i < filesToZip.Count; i++)
                        {
                            // Entries keep only the file name, without its folder, and are stamped
                            // with the current time rather than the file's own time.
                            newEntry = new ZipEntry(Path.GetFileName(filesToZip[i]));
                            newEntry.DateTime = DateTime.Now;

                            zipStream.PutNextEntry(newEntry);

                            // FileShare.ReadWrite lets a file be read while another stream still
                            // has it open for writing, such as an active log file.
                            using (fs = new System.IO.FileStream(filesToZip[i], System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                            {
                                // Copies in 4097-byte chunks until Read returns 0; the last pass
                                // writes zero bytes.
                                do
                                {
                                    size = fs.Read(buffer, 0, buffer.Length);
                                    zipStream.Write(buffer, 0, size);
                                }
                                while (size > 0);

                                fs.Close();
                            }
                        }

                        // Finish writes the zip central directory; the archive is not complete
                        // without it.
                        zipStream.Finish();
                        zipStream.Close();
                        fsOut.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error writing zip file: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Deletes old log files in the application directory
        /// </summary>
        /// <param name="days">
        /// Log files that are older than the number of days should be deleted
        /// </param>
        public static void DeleteOldLogFiles(int days)
        {
            // Nothing is deleted unless HKCU Software\ZenneNor\CyleVel exists; the using has no
            // braces, so it covers only the if statement below.
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\ZenneNor\\CyleVel"))

                if (key != null)
                {
                    // the log files are written to the application directory (LoggingInitialiser)
                    var installdir = new LocalApplicationDirectory(new RegistryConfiguration(new DPCrypt())).ApplicationDirectory;
                    // Only *.log files directly in the application directory are considered, not
                    // those in subfolders.
                    if (!string.IsNullOrEmpty(installdir))
                    {
                        var di = new DirectoryInfo(installdir);
                        if (Directory.Exists(installdir))
                        {
                            foreach (var file in di.GetFiles("*.log"))
                            {
                                var lastwritetime = file.LastWriteTime;

                                TimeSpan ts = DateTime.Now - lastwritetime;

                                // Age is whole days rounded down: a file written 2.9 days ago
                                // counts as 2 and survives days = 3; with days = 0 every file
                                // whose write time is not in the future is deleted.
                                int ageInDays = Convert.ToInt32(Math.Floor(ts.TotalDays));

                                try
                                {
                                    // A file that fails to delete, for example one still open, is
                                    // skipped so the remaining files are still processed.
                                    if (ageInDays >= days)
                                    {
                                        file.Delete();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
