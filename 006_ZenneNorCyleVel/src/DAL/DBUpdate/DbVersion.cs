namespace ZenneNor.CyleVel.DAL.DBUpdate
{
    using System;

    /// <summary>
    /// Version of the database schema (major.minor.revision).
    /// </summary>
    public class DbVersion : IComparable<DbVersion>
    {
        /// <summary>
        /// Creates a version.
        /// </summary>
        public DbVersion(int major, int minor, int revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        /// <summary>
        /// Gets the major part.
        /// </summary>
        public int Major { get; private set; }

        /// <summary>
        /// Gets the minor part.
        /// </summary>
        public int Minor { get; private set; }

        /// <summary>
        /// Gets the revision part.
        /// </summary>
        public int Revision { get; private set; }

        /// <summary>
        /// Compares by major, then minor, then revision; null is lower than any version.
        /// </summary>
        public int CompareTo(DbVersion other)
        {
            if (other == null)
            {
                return 1;
            }

            if (Major != other.Major)
            {
                return Major.CompareTo(other.Major);
            }

            if (Minor != other.Minor)
            {
                return Minor.CompareTo(other.Minor);
            }

            return Revision.CompareTo(other.Revision);
        }

        public static bool operator >(DbVersion left, DbVersion right)
        {
            return Compare(left, right) > 0;
        }

        public static bool operator <(DbVersion left, DbVersion right)
        {
            return Compare(left, right) < 0;
        }

        /// <summary>
        /// Gives the version as "major.minor.revision".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Revision);
        }

        private static int Compare(DbVersion left, DbVersion right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null) ? 0 : -1;
            }

            return left.CompareTo(right);
        }
    }
}
