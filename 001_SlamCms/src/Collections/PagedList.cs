using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Collections
{
    /// <summary>
    /// One page of a query: the items of page <see cref="PageIndex"/> (zero-based) plus the counts
    /// needed to page through the rest.
    /// </summary>
    public class PagedList<T> : List<T>
    {
        public PagedList(IQueryable<T> source, int index, int pageSize)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (pageSize < 1)
            {
                throw new ArgumentOutOfRangeException("pageSize");
            }

            PageIndex = index;
            PageSize = pageSize;
            TotalCount = source.Count();
            AddRange(source.Skip(index * pageSize).Take(pageSize));
        }

        public int PageIndex { get; private set; }
        public int PageSize { get; private set; }
        public int TotalCount { get; private set; }

        public int TotalPages
        {
            get { return (TotalCount + PageSize - 1) / PageSize; }
        }
    }
}
