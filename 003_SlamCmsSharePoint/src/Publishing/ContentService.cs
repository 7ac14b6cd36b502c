/*
 * Serves JSON lists of CMS content items to the signed-in user. Each item becomes one row of
 * display strings, and the rows are paged by start and length values read from the query string.
 * Each operation first resolves the user through GetUser, which yields null for any name other
 * than the signed-in user's; an unresolved user gets an empty page with totals of zero. GetContent
 * and GetExpiringContent restrict the query to the sites of the user's groups that have Edit,
 * while GetContentBySite takes a single site id. Items come from SlamCmsContext.Data queries with
 * results caching. GetStatus and GetFrontEndParameters turn the status text into the query filter
 * and into a preview suffix for front-end links.
 */
using SlamCms.Common;
using SlamCms.Configuration;
using SlamCms.Data;
using SlamCms.SharePoint.Core;
using Microsoft.SharePoint.Client.Services;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Globalization;

namespace SlamCms.SharePoint.Publishing
{
    /// <summary>
    /// ASP.NET compatibility is required because every operation reads paging values and the
    /// referrer through HttpContext.Current. IncludeExceptionDetailInFaults puts exception details,
    /// such as those from a failed Int32.Parse, into the returned fault.
    /// </summary>
    [BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    [ServiceContract(Namespace = "")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class ContentService
    {
        /// <summary>
        /// Lists content with the given status from all sites the user can edit, newest
        /// modification first. Status "Published" keeps only items modified strictly after midnight
        /// `days` days before today; for example, days = 7 keeps items modified after the start of
        /// the day a week ago. Any other status ignores days.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "GetContent?userName={userName}&status={status}&days={days}",
                   BodyStyle = WebMessageBodyStyle.Bare)]
        public DataTablesServiceResponse GetContent(String userName, String status, Int32 days)
        {
            // sEcho plays no part in the query; it is handed back unchanged in the response. A
            // missing or non-numeric value in any of these three parameters makes Int32.Parse
            // throw.
            var sEcho = Int32.Parse(HttpContext.Current.Request["sEcho"]);
            var iDisplayStart = Int32.Parse(HttpContext.Current.Request["iDisplayStart"]);
            var iDisplayLength = Int32.Parse(HttpContext.Current.Request["iDisplayLength"]);
            // The referring page's full URL is encoded into each edit link's Source parameter, so
            // the edit form can send the user back there.
            var sSearch = HttpContext.Current.Request.UrlReferrer.AbsoluteUri;

            var filterStatus = GetStatus(status);
            var user = GetUser(userName);

            IEnumerable<string[]> data = null;
            var totalRecords = 0;

            if (user != null && user.Groups != null)
            {
                // Only groups with Edit contribute sites. The ids of all their sites are joined
                // into one list, which can hold the same id more than once when groups share a
                // site.
                var groupsWithEdit = user.Groups.Where(g => g.Edit).ToList();
                if (groupsWithEdit != null)
                {
                    var siteIds = new List<Guid>();
                    foreach (var group in groupsWithEdit)
                    {
                        if (group.Sites != null)
                        {
                            siteIds.AddRange(group.Sites.Select(id => id.SiteId));
                        }
                    }

                    List<ContentItem> list;
                    if (status == "Published")
                    {
                        // Take(100) caps the fetch before the date filter and paging run in
                        // memory, so totalRecords never exceeds 100 here.
                        list = SlamCmsContext.Data.CreateQuery()
                        .FilterStatus(filterStatus)
                        .FilterSite(siteIds)
                        .Cache(QueryCacheBehavior.CacheResults)
                        .Take(100)
                        .Get()
                        .Where(item => item.ModifiedDate > DateTime.Today.AddDays(-days))
                        .OrderByDescending(item => item.ModifiedDate).ToList();
                    }
                    else
                    {
                        list = SlamCmsContext.Data.CreateQuery()
                        .FilterStatus(filterStatus)
                        .FilterSite(siteIds)
                        .Cache(QueryCacheBehavior.CacheResults)
                        .Take(100)
                        .Get()
                        .OrderByDescending(item => item.ModifiedDate).ToList();
                    }
                    // The total counts the whole filtered list, not just the page, so the caller
                    // can page over it.
                    totalRecords = list.Count();
                    // Paging happens in memory. With iDisplayStart = 20 and iDisplayLength = 10
                    // the page holds list entries 21 to 30, or fewer or none when the list is
                    // shorter.
                    var items = list.Skip(iDisplayStart).Take(iDisplayLength).ToList();

                    // The trailing slash is trimmed so that appending "/link/" gives a single
                    // slash.
                    var frontEndUrl = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');
                    // Only Draft yields a parameter, so draft links end in "?preview=true" and
                    // other links get no query string.
                    var frontEndParameters = !String.IsNullOrEmpty(GetFrontEndParameters(filterStatus)) ? "?" + GetFrontEndParameters(filterStatus) : String.Empty;

                    data = new List<string[]>();

                    var results = new List<string[]>();
                    foreach (var item in items)
                    {
                        var editFormUrl = "";
                        var siteUrl = "";
                        var zones = "";
                        var siteTitle = "";

                        // Items without a list or site keep an empty edit link, site URL and site
                        // label, so every row still has eight columns.
                        if (item.List != null && item.List.Site != null)
                        {
                            if (item.List.Site.SiteCollection != null)
                            {
                                // The edit link opens the list's edit form for this item's
                                // list-relative ID.
                                editFormUrl = item.List.EditFormUrl + "?ID=" + item.ListRelativeId + "&Source=" + SPHttpUtility.UrlKeyValueEncode(sSearch);
                                // The site URL joins the site collection's server-relative URL
                                // with the site's own Url.
                                siteUrl = item.List.Site.SiteCollection.ServerRelativeUrl + item.List.Site.Url;
                            }

                            if (item.List.Site.Zones != null && item.List.Site.Zones.Count() > 0)
                            {
                                // Only the first zone is shown. The label becomes "Zone: Site
                                // title", or just the site title when there is no zone.
                                zones = item.List.Site.Zones.FirstOrDefault().Title;
                            }

                            siteTitle = item.List.Site.Title;
                        }

                        // Column order is front-end link, edit link, title, site URL, zone and
                        // site label, content type, last modifier and modified date. The front-end
                        // link drops every "-p" from the item id, so "12-p" becomes "12".
                        results.Add(new[]
                        {
                            frontEndUrl + "/link/" + item.ContentItemId.Replace("-p", String.Empty) + frontEndParameters,
                            editFormUrl,
                            !String.IsNullOrEmpty(item.ReferenceTitle) ? item.ReferenceTitle : "no title",
                            siteUrl,
                            !string.IsNullOrEmpty(zones) ? zones + ": " + siteTitle : siteTitle,
                            item.ContentType != null ? item.ContentType.Title : String.Empty,
                            item.ModifiedByUser != null ? item.ModifiedByUser.Name : String.Empty,
                            item.ModifiedDate.ToShortDateString()
                        });
                    }

                    data = results;
                }
            }

            // The echo, both totals and the rows are returned. aaData is never null: it falls back
            // to an empty list when no user was resolved.
            return new DataTablesServiceResponse
            {
                sEcho = sEcho,
                iTotalRecords = totalRecords,
                iTotalDisplayRecords = totalRecords,
                aaData = data != null ? data : new List<string[]>()
            };
        }

        /// <summary>
        /// Works like GetContent, but for the single site named by siteId, with no check of the
        /// user's groups and no 100-item cap. Rows have six columns: front-end link, edit link,
        /// title, content type, last modifier and modified date.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "GetContentBySite?userName={userName}&status={status}&siteId={siteId}&days={days}",
                   BodyStyle = WebMessageBodyStyle.Bare)]
        public DataTablesServiceResponse GetContentBySite(String userName, String status, String siteId, Int32 days)
        {
            var sEcho = Int32.Parse(HttpContext.Current.Request["sEcho"]);
            var iDisplayStart = Int32.Parse(HttpContext.Current.Request["iDisplayStart"]);
            var iDisplayLength = Int32.Parse(HttpContext.Current.Request["iDisplayLength"]);
            var sSearch = HttpContext.Current.Request.UrlReferrer.AbsoluteUri;

            var filterStatus = GetStatus(status);
            var user = GetUser(userName);

            IEnumerable<string[]> data = null;
            var totalRecords = 0;

            if (user != null)
            {
                // siteId must be a GUID string; any other text makes the Guid constructor throw.
                var iSiteId = new Guid(siteId);
                List<ContentItem> list;
                if (status == "Published")
                {
                    list = SlamCmsContext.Data.CreateQuery()
                        .FilterStatus(filterStatus)
                        .FilterSite(new[] { iSiteId })
                        .Cache(QueryCacheBehavior.CacheResults)
                        .Get()
                        .Where(item => item.ModifiedDate > DateTime.Today.AddDays(-days))
                        .OrderByDescending(item => item.ModifiedDate).ToList();
                }
                else
                {
                    list = SlamCmsContext.Data.CreateQuery()
                        .FilterStatus(filterStatus)
                        .FilterSite(new[] { iSiteId })
                        .Cache(QueryCacheBehavior.CacheResults)
                        .Get()
                        .OrderByDescending(item => item.ModifiedDate).ToList();
                }
                totalRecords = list.Count();

                var items = list.Skip(iDisplayStart).Take(iDisplayLength).ToList();

                var frontEndUrl = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');
                var frontEndParameters = !String.IsNullOrEmpty(GetFrontEndParameters(filterStatus)) ? "?" + GetFrontEndParameters(filterStatus) : String.Empty;

                data = new List<string[]>();

                var results = new List<string[]>();
                foreach (var item in items)
                {
                    var editFormUrl = "";

                    // The edit link is built only when the item's list, site and site collection
                    // are all present; otherwise it stays empty.
                    if (item.List != null && item.List.Site != null && item.List.Site.SiteCollection != null)
                    {
                        editFormUrl = item.List.EditFormUrl + "?ID=" + item.ListRelativeId + "&Source=" + SPHttpUtility.UrlKeyValueEncode(sSearch);
                    }

                    results.Add(new[]
                    {
                        frontEndUrl + "/link/" + item.ContentItemId.Replace("-p", String.Empty) + frontEndParameters,
                        editFormUrl,
                        !String.IsNullOrEmpty(item.ReferenceTitle) ? item.ReferenceTitle : "no title",
                        item.ContentType != null ? item.ContentType.Title : String.Empty,
                        item.ModifiedByUser != null ? item.ModifiedByUser.Name : String.Empty,
                        item.ModifiedDate.ToShortDateString()
                    });
                }

                data = results;
            }

            return new DataTablesServiceResponse
            {
                sEcho = sEcho,
                iTotalRecords = totalRecords,
                iTotalDisplayRecords = totalRecords,
                aaData = data != null ? data : new List<string[]>()
            };
        }

        /// <summary>
        /// Lists published items whose expiration date is before today plus days. By default it
        /// excludes items that have already expired; includeExpired=true keeps them too. Sorting
        /// and paging are done by the data query rather than in memory.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "GetExpiringContent?userName={userName}&days={days}&includeExpired={includeExpiredContent}",
                   BodyStyle = WebMessageBodyStyle.Bare)]
        public DataTablesServiceResponse GetExpiringContent(String userName, Int32 days, Boolean includeExpiredContent)
        {
            var sEcho = Int32.Parse(HttpContext.Current.Request["sEcho"]);
            var iDisplayStart = Int32.Parse(HttpContext.Current.Request["iDisplayStart"]);
            var iDisplayLength = Int32.Parse(HttpContext.Current.Request["iDisplayLength"]);
            var sSearch = HttpContext.Current.Request.UrlReferrer.AbsoluteUri;

            var sortString = "ExpirationDate asc";
            // Sort column 2 sorts by title and any other column by expiration date. A direction is
            // appended only when it is asc or desc, in any case; without iSortCol_0 the order is
            // expiration date ascending.
            if (HttpContext.Current.Request["iSortCol_0"] != null)
            {
                sortString = HttpContext.Current.Request["iSortCol_0"] == "2" ? "ReferenceTitle" : "ExpirationDate";
                var sortDirection = HttpContext.Current.Request["sSortDir_0"];
                if (sortDirection != null &&
                    (sortDirection.Equals("asc", StringComparison.OrdinalIgnoreCase) || sortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase)))
                {
                    sortString += " " + sortDirection;
                }
            }

            var user = GetUser(userName);

            IEnumerable<string[]> data = null;
            var totalRecords = 0;

            if (user != null && user.Groups != null)
            {
                var groupsWithEdit = user.Groups.Where(g => g.Edit).ToList();
                if (groupsWithEdit != null)
                {
                    var siteIds = new List<Guid>();
                    foreach (var group in groupsWithEdit)
                    {
                        if (group.Sites != null)
                        {
                            siteIds.AddRange(group.Sites.Select(id => id.SiteId));
                        }
                    }

                    var today = DateTime.Today;
                    // For days = 30 the cutoff is midnight 30 days after today, and items must
                    // expire strictly before it.
                    var compareDate = today.AddDays(days);

                    // Dates are written as MM/dd/yyyy with the invariant culture, so the filter
                    // text does not depend on the server's culture. When expired items are
                    // excluded, placeholder {1} adds an inclusive lower bound of today; otherwise
                    // it is empty and earlier dates pass.
                    var expirationFilter = "ContentItem.ExpirationDate IS NOT NULL {1}and ContentItem.ExpirationDate < '{0}'"
                                    .F(compareDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), !includeExpiredContent ? "and ContentItem.ExpirationDate >= '" + today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "' " : "");

                    // A separate count query with the same filters gives the total without loading
                    // items.
                    totalRecords = SlamCmsContext.Data.CreateQuery()
                        .FilterStatus(FilterStatus.Published)
                        .Filter(expirationFilter)
                        .FilterSite(siteIds)
                        .Cache(QueryCacheBehavior.CacheResults)
                        .Count();

                    // The query returns the first iDisplayStart + iDisplayLength rows in sort
                    // order, and Skip drops the leading iDisplayStart. So start 20 and length 10
                    // fetch 30 rows and keep the last 10.
                    var items =
                        SlamCmsContext.Data.CreateQuery()
                            .FilterStatus(FilterStatus.Published)
                            .Filter(expirationFilter)
                            .FilterSite(siteIds)
                            .Cache(QueryCacheBehavior.CacheResults)
                            .OrderBy(sortString)
                            .Take(iDisplayStart + iDisplayLength)
                            .Get()
                            .Skip(iDisplayStart);

                    var frontEndUrl = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');

                    data = new List<string[]>();

                    var results = new List<string[]>();
                    foreach (var item in items)
                    {
                        var zones = "";
                        var siteTitle = "";
                        var siteUrl = "";

                        if (item.List != null && item.List.Site != null)
                        {
                            if (item.List.Site.Zones != null && item.List.Site.Zones.Count() > 0)
                            {
                                zones = item.List.Site.Zones.FirstOrDefault().Title;
                            }

                            // The site title is HTML-encoded because it is placed inside anchor
                            // markup below.
                            siteTitle = HttpUtility.HtmlEncode(item.List.Site.Title);
                            siteUrl = item.List.Site.SiteCollection != null ? item.List.Site.SiteCollection.ServerRelativeUrl + item.List.Site.Url : "";
                        }

                        // The expiration date has a value here because the filter excludes nulls.
                        // Column two is "True" or "False" from bool.ToString, and is true when the
                        // expiration is before today. This front-end link carries no preview
                        // parameter. The site column is an HTML anchor, prefixed by the first
                        // zone's title when there is one.
                        results.Add(new[]
                        {
                            item.ExpirationDate.Value.ToShortDateString(),
                            ((item.ExpirationDate < today) ? true.ToString() : false.ToString()),
                            !string.IsNullOrEmpty(item.ReferenceTitle) ? item.ReferenceTitle : "no title",
                            frontEndUrl + "/link/" + item.ContentItemId.Replace("-p", String.Empty),
                            !string.IsNullOrEmpty(zones) ? zones + ": " +  "<a href=\"{0}\">{1}</a>".F(siteUrl, siteTitle) :  "<a href=\"{0}\">{1}</a>".F(siteUrl, siteTitle),
                            item.ContentType != null ? item.ContentType.Title : String.Empty,
                            item.CreatedByUser != null ? item.CreatedByUser.Name : String.Empty,
                            item.CreatedDate.ToShortDateString()
                        });
                    }

                    data = results;
                }
            }

            return new DataTablesServiceResponse
            {
                sEcho = sEcho,
                iTotalRecords = totalRecords,
                iTotalDisplayRecords = totalRecords,
                aaData = data != null ? data : new List<string[]>()
            };
        }

        #region Helper Methods

        /// <summary>
        /// Maps Draft to "preview=true"; every other status returns an empty string.
        /// </summary>
        private string GetFrontEndParameters(FilterStatus filterStatus)
        {
            var frontEndParameters = "";
            switch (filterStatus)
            {
                case FilterStatus.Draft:
                    frontEndParameters = "preview=true";
                    break;
            }

            return frontEndParameters;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "draft", any other text or null falls to
        /// FilterStatus.Any.
        /// </summary>
        private FilterStatus GetStatus(String status)
        {
            FilterStatus returnValue;

            switch (status)
            {
                case "Draft":
                    returnValue = FilterStatus.Draft;
                    break;
                case "Published":
                    returnValue = FilterStatus.Published;
                    break;
                default:
                    returnValue = FilterStatus.Any;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// The signed-in user when userName is that user's own name; null for any other name.
        /// </summary>
        private User GetUser(String userName)
        {
            var currentUser = SlamCmsContext.User;
            // The name comparison ignores case, and the result is null when no user is signed in.
            return currentUser != null && currentUser.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase) ? currentUser : null;
        }

        #endregion
    }
}
