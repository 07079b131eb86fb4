/*
 * Holds a file filter with a pattern and a glob form, plus creation details. The creation time is
 * stored only as a string, and CreatedOn converts it both ways.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelFileFilter
    {
        public long Id { get; set; }
        public string Pattern { get; set; }
        public string GlobPattern { get; set; }

        [NotMapped]
        private DateTime CreatedOnInternal { get; set; }
        [NotMapped]
        private string CreatedOnStringInternal { get; set; }

        public String CreatedOnString{
            get { return CreatedOnStringInternal; }
            set { CreatedOnStringInternal = value; }
        }

        /// <summary>
        /// NotMapped, so only CreatedOnString holds the value; a string that fails to parse gives
        /// DateTime.MinValue converted to UTC instead of throwing.
        /// </summary>
        [NotMapped]
        public DateTime CreatedOn
        {
            get
            {
                DateTime dt;
                // The string is parsed with the current culture; AssumeUniversal with
                // AdjustToUniversal reads a string without an offset as UTC, so it is not shifted
                // by the local time zone.
                if(DateTime.TryParse(CreatedOnStringInternal,CultureInfo.CurrentCulture,DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,out dt)==true)
                {
                    return dt.ToUniversalTime();
                }
                return DateTime.MinValue.ToUniversalTime(); 
            }
            set
            {
                // Seven fractional-second digits keep the full tick precision, so a value written
                // here parses back to the same instant.
                CreatedOnString = value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                CreatedOnInternal = value.ToUniversalTime();
            }

        }
        public string CreatedBy { get; set; }
        public string Description { get; set; }
    }
}
