/*
 * Picks an unused local folder for the application under the user's profile. It starts from a
 * folder named after the application and adds a rising " (n)" suffix until a candidate is found
 * that no known folder uses and that is absent or empty on disk.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    internal class IncrementalLocalDefaultDirectory : ILocalDefaultDirectory
    {
        private readonly IConfiguration configuration;

        public IncrementalLocalDefaultDirectory(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <inheritdoc />
        public string GetLocalDefaultDirectory()
        {
            // The first candidate always ends with a backslash, which the separator checks below
            // rely on when they trim and rebuild the name.
            string suggestion = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + String.Format("\\{0}\\", configuration.ApplicationName);

            return FindDefaultDirectory(1, suggestion);
        }

        /// <summary>
        /// Recursion ends only when a free candidate is found, and each call raises the suffix by
        /// one. For example, "&lt;profile&gt;\App\" leads to "&lt;profile&gt;\App (2)\", then
        /// "&lt;profile&gt;\App (3)\", and so on.
        /// </summary>
        private string FindDefaultDirectory(int suggestionLevel, string suggestionDirectory)
        {
            // A candidate counts as taken when any known folder's local path equals the candidate
            // plus "My files\", compared as exact strings.
            var accountMappedDirectory = DirectoryManager.Instance.Folders.Find(f=>f.LocalFolderPath == Alphaleonis.Win32.Filesystem.Path.Combine(suggestionDirectory,"My files\\"));
            // Even a candidate that is mapped but missing on disk falls through to the renaming
            // below.
            if (accountMappedDirectory==null)
            {
                if(Directory.Exists(suggestionDirectory))
                {
                    if (Directory.EnumerateFileSystemEntries(suggestionDirectory).Any() == false && Directory.EnumerateDirectories(suggestionDirectory).Any() == false) //we can use the directory if it's empty
                    {
                        return suggestionDirectory;
                    }
                }
                else
                {
                    return suggestionDirectory;
                }
               
            }
            // The trailing separator is removed so that the suffix regex can anchor at the end of
            // the name.
            if(suggestionDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                suggestionDirectory = suggestionDirectory.Remove(suggestionDirectory.LastIndexOf(Path.DirectorySeparatorChar));
            // Matches a final parenthesised group containing a number and no backslash, such as
            // "(2)" at the end of "App (2)".
            var rx = new Regex("\\([^\\d\\\\]*(\\d+)[^\\d\\\\]*\\)$");
            var match = rx.Match(suggestionDirectory);
            if(match.Success)
                suggestionDirectory = suggestionDirectory.Substring(0,suggestionDirectory.LastIndexOf(match.Value, StringComparison.Ordinal) - 1);
            suggestionDirectory = suggestionDirectory + " (" + (suggestionLevel+1) + ")";
            if(!suggestionDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                suggestionDirectory= suggestionDirectory + Path.DirectorySeparatorChar;
            return FindDefaultDirectory(suggestionLevel + 1, suggestionDirectory);
        }
    }
}
