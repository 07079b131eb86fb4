/*
 * Holds one synchronization error: who created it and when, its message, and the directory and
 * file name it concerns, plus a short date string and a joined full path.
 */
using System;
using System.IO;

namespace ZenneNor.CyleVel.Core.FileSystem
{

    /// <summary>
    /// Represents a synchronization error 
    /// </summary>
    public class CyleVelSynchronizationError
    {
        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ShortCreatedOnString
        {
            get
            {
                return CreatedOn.ToShortDateString();
            }
        }

        public long Id { get; set; }

        public string Directory { get; set; }

        public string FileName { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Joins the two parts with exactly one separator, so "C:\Sync" or "C:\Sync\" with "a.txt"
        /// both give "C:\Sync\a.txt". Directory must not be null, and a null FileName leaves the
        /// directory with a trailing separator.
        /// </summary>
        public string FullPath
        {
            get
            {
                var path = Directory;
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {                
                    path += Path.DirectorySeparatorChar;
                }

                return path + FileName;
            }
        }
    }
}
