using SlamCms.Web;

namespace System.Web.Mvc
{
    public static partial class UrlHelperExtensions
    {
        /// <summary>
        /// Starts a link to the tag browser of the current request, keeping its tags and page.
        /// </summary>
        public static TagBrowserUrlBuilder TagBrowser(this UrlHelper urlHelper, TagBrowserParameters parameters)
        {
            return new TagBrowserUrlBuilder(urlHelper, parameters.TagBrowserId, parameters.FilteredTags, parameters.PageNumber);
        }

        /// <summary>
        /// Starts a link to the tag browser mapped with this id, with no tags on page 1.
        /// </summary>
        public static TagBrowserUrlBuilder TagBrowser(this UrlHelper urlHelper, string tagBrowserId)
        {
            return new TagBrowserUrlBuilder(urlHelper, tagBrowserId);
        }
    }
}
