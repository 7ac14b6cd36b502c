/*
 * Wraps a query result as one page of items. The constructor counts the whole source and derives
 * the page count. It then skips to the requested page and copies that page's items into a list,
 * which enumeration walks. The navigation helpers compare the stored page number against the
 * computed total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data {
	public class QueryPagedResult<T> : IEnumerable<T> where T : ContentItem {
		private List<T> results;

		public QueryPagedResult(QueryResult<T> source, int pageNumber, int pageSize = 10) {
			if(source == null)
				throw new ArgumentNullException("source");
			if(pageNumber <= 0)
				throw new ArgumentNullException("pageNumber");
			if(pageSize <= 0)
				throw new ArgumentNullException("pageSize");

			TotalCount = source.Count();
			PageSize = pageSize;
			PageNumber = pageNumber;
			// Starts at 1 so an empty or single-page source still reports one page; CalculatePages
			// only raises it when there are more items than fit on one page.
			TotalPages = 1;
			CalculatePages();
			// Page numbers are 1-based: page 3 with size 10 skips 20 items and takes up to 10, so
			// the last page may hold fewer.
			results = source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
		}

		/// <summary>
		/// Not bounded by TotalPages or by 1; check HasNextPage or HasPreviousPage before linking
		/// to these.
		/// </summary>
		public int NextPage{ get { return PageNumber + 1; } }
		public int PreviousPage{ get { return PageNumber - 1; } }
		public int TotalCount{ get; protected set; }
		public int TotalPages{ get; protected set; }
		public int PageNumber{ get; protected set; }
		public int PageSize{ get; protected set; }

		public bool HasPreviousPage() {
			return PageNumber > 1;
		}
		public bool HasNextPage() {
			return PageNumber < TotalPages;
		}
		public bool IsCurrentPage(int pageNumber) {
			return pageNumber == PageNumber;
		}

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator() {
			return results.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return results.GetEnumerator();
		}

		#endregion

		protected void CalculatePages() {
			if(PageSize > 0 && TotalCount > PageSize) {
				// Ceiling division: 25 items at size 10 gives 25 / 10 = 2 with remainder 5, so
				// TotalPages becomes 3.
				TotalPages = TotalCount / PageSize;
				if(TotalCount % PageSize > 0)
					TotalPages += 1;
			}
		}
	}
}
