/*
 * Models one stored document as a set of public properties, each backed by a private field that
 * carries JsonIgnore, so JSON and the server column attributes sit only on the properties. Every
 * setter routes through the base class's Set with the field, the new value and the property's own
 * name. Numeric fields start at their type's minimum value, the same value their DefaultValue
 * attribute declares, and reference fields start at null. Two properties without JSON attributes,
 * CurrentVersion and LockedUntil, are typed views that read and write the raw JsonCurrentVersion
 * and JsonLockedUntil values.
 */
using System;
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.InfoStore
{
    /// <summary>
    /// This class represents a document stored in the InfoStore
    /// </summary>
    public class InfoItem : OXCommonObject<InfoItem>
    {
        [JsonIgnore]
        private string title;

        [JsonIgnore]
        private long fileSize = long.MinValue;

        [JsonIgnore]
        private string filename;

        [JsonIgnore]
        private string description;

        [JsonIgnore]
        private string fileMD5Sum;

        [JsonIgnore]
        private string fileMimeType;

        [JsonIgnore]
        private string version;

        [JsonIgnore]
        private string versionComment;

        /// <summary>
        /// Held as object rather than bool so it can stay null when no value has been set.
        /// </summary>
        [JsonIgnore]
        private object jsonCurrentVersion = null;

        /// <summary>
        /// Uses int.MinValue, matching the DefaultValue on NumberOfVersions.
        /// </summary>
        [JsonIgnore]
        private int numberOfVersions = int.MinValue;

        /// <summary>
        /// double.MinValue is the value LockedUntil treats as "no lock".
        /// </summary>
        [JsonIgnore]
        private double jsonLockedUntil = double.MinValue;

        [JsonIgnore]
        private ObjectPermission[] objectPermissions;

        [JsonIgnore]
        private long sequenceNumber = long.MinValue;

        /// <summary>
        /// The document's title.
        /// </summary>
        [JsonName("title")]
        [DefaultValue(null)]
        [OXColumnID(700)]
        public string Title
        {
            get => title;
            // The name string passed to Set must match the property name by hand, so renaming a
            // property means editing this string too.
            set => Set(ref title, value, "Title");
        }

        /// <summary>
        /// The document's file size in number of bytes.
        /// </summary>
        [JsonName("file_size")]
        [DefaultValue(long.MinValue)]
        [OXColumnID(704)]
        public long FileSize
        {
            get => fileSize;
            set => Set(ref fileSize, value, "FileSize");
        }

        /// <summary>
        /// The document's filename.
        /// </summary>
        [JsonName("filename")]
        [DefaultValue(null)]
        [OXColumnID(702)]
        public string Filename
        {
            get => filename;
            set => Set(ref filename, value, "Filename");
        }

        /// <summary>
        /// The document's description.
        /// </summary>
        [JsonName("description")]
        [DefaultValue(null)]
        [OXColumnID(706)]
        public string Description
        {
            get => description;
            set => Set(ref description, value, "Description");
        }

        /// <summary>
        /// The document's MD5 sum.
        /// </summary>
        [JsonName("file_md5sum")]
        [DefaultValue(null)]
        [OXColumnID(708)]
        public string FileMD5Sum
        {
            get => fileMD5Sum;
            set => Set(ref fileMD5Sum, value, "FileMD5Sum");
        }

        /// <summary>
        /// The document's MIME type.
        /// </summary>
        [JsonName("file_mimetype")]
        [DefaultValue(null)]
        [OXColumnID(703)]
        public string FileMimeType
        {
            get => fileMimeType;
            set => Set(ref fileMimeType, value, "FileMimeType");
        }

        /// <summary>
        /// The document's version.
        /// </summary>
        [JsonName("version")]
        [DefaultValue(null)]
        [OXColumnID(705)]
        public string Version
        {
            get => version;
            set => Set(ref version, value, "Version");
        }

        /// <summary>
        /// A comment of the document's version.
        /// </summary>
        [JsonName("version_comment")]
        [DefaultValue(null)]
        [OXColumnID(709)]
        public string VersionComment
        {
            get => versionComment;
            set => Set(ref versionComment, value, "VersionComment");
        }

        /// <summary>
        /// Indicates whether the document is the latest version or not.
        /// </summary>
        [JsonIgnore]
        public bool CurrentVersion
        {
            // A null value reads as false. Any other stored object is unboxed as bool, so only a
            // boxed bool can be read through this getter.
            get => JsonCurrentVersion != null && (bool)JsonCurrentVersion;
            // Writes through the JsonCurrentVersion setter. The change therefore reaches Set under
            // the name "JsonCurrentVersion", not "CurrentVersion".
            set => JsonCurrentVersion = value;
        }

        /// <summary>
        /// Indicates whether the document is the latest version or not.
        /// </summary>
        [JsonName("current_version")]
        [DefaultValue(null)]
        [OXColumnID(710)]
        public object JsonCurrentVersion
        {
            get => jsonCurrentVersion;
            set => Set(ref jsonCurrentVersion, value, "JsonCurrentVersion");
        }

        /// <summary>
        /// The number of document versions an InfoItem has.
        /// </summary>
        [JsonName("number_of_versions")]
        [DefaultValue(int.MinValue)]
        [OXColumnID(711)]
        public int NumberOfVersions
        {
            get => numberOfVersions;
            set => Set(ref numberOfVersions, value, "NumberOfVersions");
        }

        /// <summary>
        /// The date until which the InfoItem is locked, as JSON date value.
        /// </summary>
        [JsonName("locked_until")]
        [DefaultValue(double.MinValue)]
        [OXColumnID(707)]
        public double JsonLockedUntil
        {
            get => jsonLockedUntil;
            set => Set(ref jsonLockedUntil, value, "JsonLockedUntil");
        }

        /// <summary>
        /// The date until which the InfoItem is locked. <see cref="DateTime.MinValue"/> stands for no lock.
        /// </summary>
        [JsonIgnore]
        public DateTime LockedUntil
        {
            // A fresh item holds double.MinValue here and so reads as DateTime.MinValue with no
            // conversion. Any other number goes through Tools.JsonDateToDateTime.
            get => double.MinValue == JsonLockedUntil ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonLockedUntil);
            // Mirrors the getter: assigning DateTime.MinValue stores double.MinValue, so clearing
            // the lock round-trips exactly. Other dates go through Tools.DateTimeToJsonDate.
            set => JsonLockedUntil = DateTime.MinValue == value ? double.MinValue : Tools.DateTimeToJsonDate(value);
        }

        /// <summary>
        /// The objects permissions.
        /// </summary>
        [JsonName("object_permissions")]
        [DefaultValue(null)]
        [OXColumnID(108)]
        public ObjectPermission[] ObjectPermissions
        {
            get => objectPermissions;
            // Set sees only a whole-array replacement. Changing elements of the array already held
            // goes through no setter.
            set => Set(ref objectPermissions, value, "ObjectPermissions");
        }

        /// <summary>
        /// Sets or gets this object's sequence number.
        /// </summary>
        [JsonName("sequence_number")]
        [DefaultValue(long.MinValue)]
        [OXColumnID(751)]
        public long SequenceNumber
        {
            get => sequenceNumber;
            // Uses the same long.MinValue default as FileSize, matching the DefaultValue on the
            // property.
            set => Set(ref sequenceNumber, value, "SequenceNumber");
        }
    }
}
