using System;

namespace SlamCms.Web
{
	/// <summary>
	/// Model of the Pager display template: the paging figures and a resolver that builds the link
	/// of a page number.
	/// </summary>
	public class Pager
	{
		public Func<int, string> UrlResolver { get; set; }
		public int TotalCount { get; set; }
		public int TotalPages { get; set; }
		public int PageNumber { get; set; }
		public int PageSize { get; set; }

		public int PreviousPage
		{
			get { return PageNumber - 1; }
		}

		public int NextPage
		{
			get { return PageNumber + 1; }
		}

		public bool HasPreviousPage()
		{
			return PageNumber > 1;
		}

		public bool HasNextPage()
		{
			return PageNumber < TotalPages;
		}

		public string ResolveUrl(int pageNumber)
		{
			if (UrlResolver == null)
				throw new InvalidOperationException("The pager has no UrlResolver.");

			return UrlResolver(pageNumber);
		}
	}
}
