using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using SlamCms.Common;
using SlamCms.Configuration;

namespace System.Web.Mvc
{
    public static partial class UrlHelperExtensions
    {
        /// <summary>
        /// Path of the SharePoint page that redirects to a content item's document, edit form or
        /// front-end page, relative to the admin site.
        /// </summary>
        public static string AdminRedirectorPath = "_layouts/SlamCMS/Redirector.aspx";

        /// <summary>
        /// Absolute URL on the admin (SharePoint) site of the redirector for the content item, e.g.
        /// {AdminUrl}/_layouts/SlamCMS/Redirector.aspx?to=editform&amp;id=42&amp;ReturnUrl=...
        /// </summary>
        public static string AdminRedirector(this UrlHelper urlHelper, string action, string contentItemId, object routeValues, string returnUrl)
        {
            var values = new RouteValueDictionary(routeValues);
            if (!returnUrl.IsNullOrEmpty())
            {
                values["ReturnUrl"] = returnUrl;
            }

            return ConfigurationManager.Environment.DefaultApplication.AdminUrl.EnsureEndsWith("/")
                   + urlHelper.AdminRedirectorRelative(action, contentItemId, values);
        }

        /// <summary>
        /// The redirector URL relative to the admin site: "to" is the lower-cased action, "id" the
        /// content item id and the route values follow as query string values.
        /// </summary>
        public static string AdminRedirectorRelative(this UrlHelper urlHelper, string action, string contentItemId, object routeValues)
        {
            var values = routeValues as RouteValueDictionary ?? new RouteValueDictionary(routeValues);
            var query = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("to", action.ToLowerInvariant()),
                new KeyValuePair<string, object>("id", contentItemId)
            };
            query.AddRange(values);

            return AdminRedirectorPath + "?" + string.Join("&", query.Select(p =>
                HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(Convert.ToString(p.Value))));
        }

        /// <summary>
        /// URL of a file in a resource folder: {ContentBaseUrl}/{ContentFolder}/{folder}/{fileName}.
        /// An application-relative result ("~/...") is made absolute.
        /// </summary>
        public static string GetUrl(string folder, string fileName)
        {
            var url = string.Join("/", new[] { ContentBaseUrl, ContentFolder, folder, fileName }
                .Where(p => !p.IsNullOrEmpty())
                .Select((p, i) => i == 0 ? p.TrimEnd('/') : p.Trim('/')));

            if (url.StartsWith("~") && HttpRuntime.AppDomainAppVirtualPath != null)
            {
                var queryIndex = url.IndexOf('?');
                return queryIndex < 0
                    ? VirtualPathUtility.ToAbsolute(url)
                    : VirtualPathUtility.ToAbsolute(url.Substring(0, queryIndex)) + url.Substring(queryIndex);
            }

            return url;
        }
    }
}
