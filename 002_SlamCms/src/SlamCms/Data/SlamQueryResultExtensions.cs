/*
 * Builds a Pager from a paged query result by copying its total count, total pages, current page
 * number and page size, and storing the caller's int-to-string resolver unchanged for the Pager to
 * use.
 */
using System;
using System.Web;
using SlamCms.Data;
using SlamCms.Web;

namespace SlamCms.Data
{
	public static class SlamQueryResultExtensions
	{
		public static Pager ToPager<T>(this QueryPagedResult<T> slamQueryPagedResult, Func<int, string> urlResolver) where T : ContentItem
		{
		    var pager = new Pager
		        {
		            UrlResolver = urlResolver,
                    TotalCount = slamQueryPagedResult.TotalCount,
                    TotalPages = slamQueryPagedResult.TotalPages,
                    PageNumber = slamQueryPagedResult.PageNumber,
                    PageSize = slamQueryPagedResult.PageSize
                };
            return pager;
		}
	}
}
