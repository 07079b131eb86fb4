/*
 * Reads the value at a dotted property path ("Account.DisplayName") from an object, the way a
 * binding path would be followed once.
 */
using System.Reflection;

namespace ZenneNor.CyleVel.UI.View.i18n
{
    public static class PropertyPathHelper
    {
        /// <summary>
        /// Follows the path's public properties from the source; null when the source, a step on
        /// the way or a property is missing. An empty path gives the source itself.
        /// </summary>
        public static object GetValue(object source, string path)
        {
            var value = source;
            if (string.IsNullOrEmpty(path))
            {
                return value;
            }
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                {
                    return null;
                }
                var property = value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    return null;
                }
                value = property.GetValue(value, null);
            }
            return value;
        }
    }
}
