using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Common
{
    public static class ObjectExtensionMethods
    {
        /// <summary>
        /// True when item equals one of the values (default equality); false for null values.
        /// </summary>
        public static bool In<T>(this T item, params T[] values)
        {
            return values != null && values.Contains(item);
        }

        public static bool In<T>(this T item, IEnumerable<T> values)
        {
            return values != null && values.Contains(item);
        }
    }
}
