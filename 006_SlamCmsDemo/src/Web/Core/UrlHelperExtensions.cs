/*
 * URL helpers for content items: details links, icon image paths and the admin redirector target
 * for downloads.
 */
using System.Web.Mvc;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.Web.Core
{
    public static class UrlHelperExtensions
    {
        public static string ContentItemDetails(this UrlHelper urlHelper, ContentItem contentItem)
        {
            // Supplies contentType, contentItemId and slug, the segments of the ContentItemDetails
            // route.
            return urlHelper.Action("Details", "ContentItem", new { contentType = contentItem.ContentTypeId, contentItemId = contentItem.ContentItemId, slug = contentItem.Slug });
        }

        public static string ContentItemDetails(this UrlHelper urlHelper, ContentListItem contentListItem)
        {
            return urlHelper.ContentItemDetails(contentListItem.ContentItem);
        }
        
        public static string ContentItemIcon(this UrlHelper urlHelper, ContentItem contentItem, string size = null)
        {
            // With no size an Article icon is icons/Article.png; size "small" gives
            // icons/Article_small.png.
            var sizeString = (size == null) ? string.Empty : "_{0}".F(size);
            return urlHelper.Image("icons/{0}{1}.png".F(contentItem.ContentTypeId, sizeString)).ToHtmlString();
        }

        public static string DownloadFile(this UrlHelper urlHelper, Download contentItem)
        {
            // Builds the same redirector target as the ContentItem Download action, choosing draft
            // or live from the item's state.
            var target = urlHelper.AdminRedirectorRelative("document", contentItem.PrimaryContentItemId, new { state = contentItem.IsDraft() ? "draft" : "live" });
            return target;
        }        
    }
}
