using System.Collections.Generic;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Util.Comparer
{
    public class DirectoryPatternComparer : IEqualityComparer<DirectoryPattern>
    {
        /// <summary>
        /// Equalses the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public bool Equals(DirectoryPattern x, DirectoryPattern y)
        {
            if (x.CaseSensitive == y.CaseSensitive && x.Type == y.Type && x.Path == y.Path)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <param name="obj">The object.</param>
        public int GetHashCode(DirectoryPattern obj)
        {
            return obj.Path.GetHashCode();
        }
    }
}
