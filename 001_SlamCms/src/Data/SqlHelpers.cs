/*
 * Builds the comma-separated body of a SQL IN list. Values are quoted as string literals when
 * asStrings is true, or, when asStrings is null, when T is string, char or Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlamCms.Common;

namespace SlamCms.Data
{
    public static class SqlHelpers
    {
        public static string ToSqlIn<T>(this IEnumerable<T> items, bool? asStrings = null)
        {
            IEnumerable<string> values;
            if ((asStrings.HasValue && asStrings.Value) ||
                (!asStrings.HasValue && typeof(T).In(typeof(string), typeof(char), typeof(Guid))))
            {
                // Doubling single quotes keeps each value inside its literal, so it's becomes
                // 'it''s'. Unquoted items 1, 2, 3 give 1,2,3, and no items give an empty string.
                values = from i in items select "'{0}'".F(Convert.ToString(i).Replace("'", "''"));
            }
            else
            {
                values = from i in items select "{0}".F(i);
            }

            return string.Join(",", values.ToArray());
        }
    }
}
