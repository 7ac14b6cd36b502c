/*
 * Turns any query into a PagedList for the given index and page size, ten when omitted.
 */
using System;
using System.Linq;

using SlamCms.Collections;

namespace SlamCms.Common
{
    public static class PaginationExtensions
    {
        public static PagedList<T> ToPagedList<T>(this IQueryable<T> source, Int32 index, Int32 pageSize = 10)
        {
            return new PagedList<T>(source, index, pageSize);
        }
    }
}
