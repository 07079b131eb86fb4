/*
 * Holds the fields of one mail as JSON-mapped properties, which the Mail class inherits through
 * the self-typed OXCommonObject base. Every backing field is marked JsonIgnore, so only the public
 * properties carry JSON names. Each setter ends in a call to the inherited Set method, which
 * receives a ref to the backing field. Unset numbers start at int.MinValue or double.MinValue and
 * unset references at null, matching each property's DefaultValue attribute. Dates and the
 * attachment flag are kept in their raw JSON form, and SentDate, Received_date and Attachment are
 * non-serialized views that convert on every read and write.
 */
using System;
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Mail
{
    /// <summary>
    /// Contains the data for a mail.
    /// </summary>
    /// <typeparam name="T">The class that follows the template pattern</typeparam>
    public abstract class MailData<T> : OXCommonObject<T> where T : class, new()
    {
        #region color_label

        /// <summary>
        /// Backing field for Color_label. Its int.MinValue start value equals the DefaultValue
        /// declared on the property, so a freshly created object reports the declared default.
        /// </summary>
        [JsonIgnore]
        int color_label = int.MinValue;

        /// <summary>
        /// Each mapped property pairs a JSON member name with an OXColumnID number. Its setter
        /// passes the backing field by ref to the inherited Set instead of assigning it directly.
        /// </summary>
        [JsonName("color_label"), DefaultValue(int.MinValue), OXColumnID(102)]
        public int Color_label
        {
            get
            {
                return color_label;
            }
            set
            {
                Set(ref color_label, value);
            }
        }
        #endregion
        #region id

        [JsonIgnore]
        string id = null;

        /// <summary>
        /// Identifier
        /// </summary>
        [JsonName("id"), DefaultValue(null), OXColumnID(600)]
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                Set(ref id, value);
            }
        }
        #endregion
        #region folderId

        [JsonIgnore]
        string folderId = null;

        /// <summary>
        /// Folder
        /// </summary>
        [JsonName("folder_id"), DefaultValue(null), OXColumnID(601)]
        public string FolderId
        {
            get
            {
                return folderId;
            }
            set
            {
                Set(ref folderId, value);
            }
        }

        #endregion
        #region Attachment

        /// <summary>
        /// Typed object so that it can hold either null, for an absent member, or the value read
        /// from the JSON.
        /// </summary>
        [JsonIgnore]
        object jsonAttachment = null;
        /// <summary>
        /// Checks if the mails has attachments
        /// </summary>
        [JsonIgnore]
        public bool Attachment
        {
            get
            {
                // A null value reads as false; any other value is unboxed as bool, so a stored
                // true yields true.
                return JsonAttachment != null && ((bool)JsonAttachment);
            }
            set
            {
                // The bool is boxed and written through JsonAttachment, so this write also runs
                // that property's Set call. After Attachment is set to false, JsonAttachment holds
                // false, not null.
                JsonAttachment = value;
            }
        }

        /// <summary>
        /// for JSON handling only
        /// </summary>
        [JsonName("attachment"), DefaultValue(null), OXColumnID(602)]
        public object JsonAttachment
        {
            get
            {
                return jsonAttachment;
            }
            set
            {
                Set(ref jsonAttachment, value);
            }
        }
        [JsonIgnore]
        MailAttachment[] attachments = null;
        
        /// <summary>
        /// Attachments carries a JSON name but, unlike the surrounding mapped properties, no
        /// OXColumnID.
        /// </summary>
        [JsonName("attachments"), DefaultValue(null)]
        public MailAttachment[] Attachments
        {
            get
            {
                return attachments;
            }
            set
            {
                Set(ref attachments, value);
            }
        }
        #endregion
        #region from

        /// <summary>
        /// Address lists are jagged string arrays. Their inner layout is taken as-is from the JSON
        /// and is not checked here.
        /// </summary>
        [JsonIgnore]
        string[][] from = null;

        /// <summary>
        /// Sender
        /// </summary>
        [JsonName("from"), DefaultValue(null), OXColumnID(603)]
        public string[][] From
        {
            get
            {
                return from;
            }
            set
            {
                Set(ref from, value);
            }
        }
        #endregion
        #region To

        [JsonIgnore]
        string[][] to = null;

        /// <summary>
        /// Recipients
        /// </summary>
        [JsonName("to"), DefaultValue(null), OXColumnID(604)]
        public string[][] To
        {
            get
            {
                return to;
            }
            set
            {
                Set(ref to, value);
            }
        }
        #endregion
        #region CC

        [JsonIgnore]
        string[][] cc = null;

        /// <summary>
        /// Recipients with copies
        /// </summary>
        [JsonName("cc"), DefaultValue(null), OXColumnID(605)]
        public string[][] Cc
        {
            get
            {
                return cc;
            }
            set
            {
                Set(ref cc, value);
            }
        }
        #endregion
        #region BCC

        [JsonIgnore]
        string[][] bcc = null;

        /// <summary>
        /// Recipients with hidden copies
        /// </summary>
        [JsonName("bcc"), DefaultValue(null), OXColumnID(606)]
        public string[][] Bcc
        {
            get
            {
                return bcc;
            }
            set
            {
                Set(ref bcc, value);
            }
        }
        #endregion
        #region Subject

        [JsonIgnore]
        string subject = null;
        [JsonName("subject"), DefaultValue(null), OXColumnID(607)]
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                Set(ref subject, value);
            }
        }
        #endregion
        #region Size

        [JsonIgnore]
        int size = int.MinValue;
        [JsonName("size"), DefaultValue(int.MinValue), OXColumnID(608)]
        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                Set(ref size, value);
            }
        }
        #endregion
        #region SentDate

        /// <summary>
        /// Stores the sent date as the raw JSON number, where double.MinValue means that no date is
        /// set.
        /// </summary>
        [JsonIgnore]
        double jsonSentDate = double.MinValue;

        [JsonName("sent_date"), DefaultValue(double.MinValue), OXColumnID(609)]
        public double JsonSentDate
        {
            get
            {
                return jsonSentDate;
            }
            set
            {
                Set(ref jsonSentDate, value);
            }
        }

        [JsonIgnore]
        public DateTime SentDate
        {
            get
            {
                // Unset dates skip conversion: when JsonSentDate is double.MinValue,
                // DateTime.MinValue is returned and Tools.JsonDateToDateTime is never called.
                return double.MinValue == JsonSentDate ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonSentDate);
            }
            set
            {
                // Keeps the unset marker on a round trip: assigning DateTime.MinValue stores
                // double.MinValue, and any other DateTime is converted by Tools.DateTimeToJsonDate
                // before it is stored.
                JsonSentDate = DateTime.MinValue == value ? double.MinValue : Tools.DateTimeToJsonDate(value);
            }
        }
        #endregion
        #region ReceivedDate
        [JsonIgnore]
        double jsonReceived_date = double.MinValue;

        /// <summary>
        /// for JSON handling only
        /// </summary>
        [JsonName("received_date"), DefaultValue(double.MinValue), OXColumnID(610)]
        public double JsonReceived_date
        {
            get
            {
                return jsonReceived_date;
            }
            set
            {
                Set(ref jsonReceived_date, value);
            }
        }

        [JsonIgnore]
        public DateTime Received_date
        {
            get
            {
                // Same sentinel rule as SentDate: a double.MinValue raw value reads as
                // DateTime.MinValue.
                return double.MinValue == JsonReceived_date ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonReceived_date);
            }
            set
            {
                // Assigning DateTime.MinValue clears the raw value back to double.MinValue instead
                // of converting it.
                JsonReceived_date = DateTime.MinValue == value ? double.MinValue : Tools.DateTimeToJsonDate(value);
            }
        }
        #endregion
        #region flags
        /// <summary>
        /// Bitfield for all kind of flags
        /// </summary>
        #endregion
        [JsonIgnore]
        int flags = int.MinValue;

        /// <summary>
        /// Flags keeps the whole bitfield in one int. The unset marker int.MinValue has only the
        /// sign bit set, so masking it with any low bit, for example 1, 2 or 4, gives zero.
        /// </summary>
        [JsonName("flags"), DefaultValue(int.MinValue), OXColumnID(611)]
        public int Flags
        {
            get
            {
                return flags;
            }
            set
            {
                Set(ref flags, value);
            }
        }
        #region level
        /// <summary>
        /// Message thread level
        /// </summary>
        #endregion

        [JsonIgnore]
        int level = int.MinValue;

        [JsonName("level"), DefaultValue(int.MinValue), OXColumnID(612)]
        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                Set(ref level, value);
            }
        }
        #region disp_notification_to
        /// <summary>
        /// Address a read notification has to be sent to.
        /// </summary>
        #endregion

        [JsonIgnore]
        string disp_notification_to = null;

        [JsonName("disp_notification_to"), DefaultValue(null), OXColumnID(613)]
        public string Disp_notification_to
        {
            get
            {
                return disp_notification_to;
            }
            set
            {
                Set(ref disp_notification_to, value);
            }
        }

        #region priority
        /// <summary>
        /// Priority, ranging from 1 to 5, 1 is low priority, 3 is normal priority and 5 is high priority.
        /// </summary>
        #endregion

        [JsonIgnore]
        int priority = int.MinValue;

        /// <summary>
        /// The setter does not enforce the 1-to-5 range described above; any int is stored, and
        /// int.MinValue stays the unset value.
        /// </summary>
        [JsonName("priority"), DefaultValue(int.MinValue), OXColumnID(614)]
        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                Set(ref priority, value);
            }
        }
        #region msg_ref
        /// <summary>
        /// E-Mail id for reply / forwarding.
        /// </summary>
        #endregion

        [JsonIgnore]
        string msg_ref = null;

        [JsonName("msg_ref"), DefaultValue(null), OXColumnID(615)]
        public string Msg_ref
        {
            get
            {
                return msg_ref;
            }
            set
            {
                Set(ref msg_ref, value);
            }
        }

        #region flag_seen
        /// <summary>
        /// True for already seen, false for not yet seen
        /// </summary>
        #endregion

        [JsonIgnore]
        string flag_seen = null;

        /// <summary>
        /// The value is kept as whatever string the JSON supplied; no conversion to bool happens
        /// here.
        /// </summary>
        [JsonName("flag_seen"), DefaultValue(null), OXColumnID(651)]
        public string Flag_seen
        {
            get
            {
                return flag_seen;
            }
            set
            {
                Set(ref flag_seen, value);
            }
        }

        #region account_name
        /// <summary>
        /// The name of the account the mail belongs to
        /// </summary>
        #endregion

        [JsonIgnore]
        string account_name = null;

        /// <summary>
        /// As with the other string members, null means unset and matches the DefaultValue(null)
        /// attribute.
        /// </summary>
        [JsonName("account_name"), DefaultValue(null), OXColumnID(652)]
        public string Account_name
        {
            get
            {
                return account_name;
            }
            set
            {
                Set(ref account_name, value);
            }
        }
    }
}
