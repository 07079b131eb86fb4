/*
 * Describes a file placed in quarantine: where it lies, who created the entry and why. It also
 * derives a date-only timestamp and a shortened description for display.
 */
using System;
using System.Text.RegularExpressions;

// ReSharper disable InconsistentNaming

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelQuarantineItem
    {
        public string Directory { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Plain concatenation with no separator added, so Directory must already end with one for
        /// the result to be a valid path.
        /// </summary>
        public string FullFileName { get { return Directory + FileName; } }
        private DateTime CreatedOnInternal { get; set; }

        public DateTime CreatedOn
        {
            get { return CreatedOnInternal.ToUniversalTime(); }
            set { CreatedOnInternal = value.ToUniversalTime(); }
        }

        /// <summary>
        /// Formats the UTC time as a short date string and parses it back, which drops the time of
        /// day; both steps use the current culture.
        /// </summary>
        public DateTime ShortCreatedOn { get { return DateTime.Parse(CreatedOn.ToShortDateString()); } }

        public string CreatedBy { get; set; }

        public string Description { get; set; }
        public string ShortDescription
        {
            get
            {
                var desc = Description;
                // The greedy pattern captures everything before the last parenthesised group. For
                // "Threat found (details)" it keeps "Threat found " and drops the parenthesised
                // part; text with no such group is used as it is.
                if (Regex.IsMatch(Description, ".*(?=\\(.*\\))"))
                {
                    desc = Regex.Match(Description, ".*(?=\\(.*\\))").Value;
                }
                // Text longer than 60 characters is cut to its first 60 and given "...", so an
                // 80-character description becomes 63 characters.
                desc = desc.Length <= 60 ? desc : desc.Substring(0, 60) + "...";
                return desc;
            }
        }
    }
}
