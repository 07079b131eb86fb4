using System.Collections.Generic;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Util.Comparer
{
    public class FilePatternComparer : IEqualityComparer<FilePattern>
    {
        /// <summary>
        /// Equalses the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public bool Equals(FilePattern x, FilePattern y)
        {
            if (x.CaseSensitive == y.CaseSensitive && x.Type == y.Type && x.Name == y.Name && x.Path == y.Path)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <param name="obj">The object.</param>
        public int GetHashCode(FilePattern obj)
        {
            return obj.Path.GetHashCode();
        }
    }
}
