using System;
using System.Collections.Generic;

namespace SlamCms.Common
{
    public static class EnumerableExtensionMethods
    {
        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            Ensure.ArgumentNotNull(source, "source");
            Ensure.ArgumentNotNull(action, "action");

            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
