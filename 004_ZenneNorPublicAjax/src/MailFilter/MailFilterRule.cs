/*
 * Holds one mail filter rule as a plain object that JsonFx maps to and from JSON, with each wire
 * name set by JsonName. Id and Position start at int.MinValue, the same value their DefaultValue
 * attributes declare.
 */
using System;
using JsonFx.Json;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterRule
    {
        [JsonIgnore]
        private int id = int.MinValue;
        [JsonName("id"), DefaultValue(int.MinValue )]
        public int Id
        {
            set { id = value; }
            get { return id; }
        }
        
        [JsonIgnore]
        private int position=int.MinValue;
        [JsonName("position"), DefaultValue(int.MinValue)]
        public int Position
        {
            set { position = value; }
            get { return position; }
        }

        [JsonName("rulename")]
        public string RuleName
        {
            set;
            get;
        }

        [JsonName("active")]
        public bool Active { get; set; }

        [JsonName("flags"), DefaultValue(null)]
        public string[] Flags
        {
            set;
            get;
        }

        [JsonName("test"), DefaultValue(null)]
        public MailFilterTest Test
        {
            get;
            set;
        }

        [JsonName("actioncmds"), DefaultValue(null)]
        public MailFilterActionCommand[] ActionCmds
        {
            set;
            get;
        }

        [JsonName("text"), DefaultValue(null)]
        public string Text
        {
            set;
            get;
        }

        [JsonName("errormsg"), DefaultValue(null)]
        public string ErrorMsg
        {
            set;
            get;
        }

        /// <summary>
        /// JsonIgnore keeps this flag out of the JSON in both directions, so it lives only on the
        /// in-memory object.
        /// </summary>
        [JsonIgnore]
        public bool Changed{get;set;}

        /// <summary>
        /// Returns RuleName unchanged, which is null when no name was set.
        /// </summary>
        public override String ToString() { return this.RuleName; }
    }
}
