/*
 * HTML helpers for SlamCms views. StaticImage builds an img tag whose src points at the Static
 * controller, RenderTabs renders a tab strip through a child action, and Timago builds abbr
 * elements for the timeago class. StaticImage and Timago build their markup with TagBuilder, while
 * RenderTabs writes its markup through RenderAction.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using SlamCms.Common;

namespace SlamCms.Areas.Default
{
	public static partial class HtmlHelperExtensions
	{
        /// <summary>
        /// Render a static image from the SlamCms admin theme.
        /// </summary>
        /// <param name="htmlHelper">HTML Helper</param>
        /// <param name="fileName">Static file name</param>                                       
        /// <param name="alt">The title attribute.</param>
        /// <param name="htmlAttributes">HTML Attributes</param>
        /// <returns>Rendered image as a string.</returns>
        public static IHtmlString StaticImage(this HtmlHelper htmlHelper, string fileName, string alt, object htmlAttributes = null)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            var tagBuilder = new TagBuilder("img");
            tagBuilder.MergeAttribute("src", urlHelper.Action("Index", "Static", new { name = fileName, area = "Default" }));
            tagBuilder.MergeAttribute("alt", alt);
            tagBuilder.MergeAttribute("title", alt);
            if (htmlAttributes != null)
            {
                // Caller attributes are merged without replacing, so they cannot override the src,
                // alt and title already set.
                tagBuilder.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            }

            return tagBuilder.ToString().ToHtml();
        }

        public static IHtmlString RenderTabs(this HtmlHelper htmlHelper)
        {
            // A missing DebugTabSelected entry becomes an empty string, so the child action always
            // gets a lower-case, non-null tab name.
            var selectedTab = (htmlHelper.ViewData["DebugTabSelected"] ?? string.Empty).ToString().ToLowerInvariant();
            htmlHelper.RenderAction("Tabs", "Layout", new { selectedTab });
            // RenderAction has already written the tabs, so the method returns empty to avoid
            // emitting them twice.
            return MvcHtmlString.Empty;
        }

        public static IHtmlString Timago(this DateTime? date)
        {
            if (!date.HasValue)
            {
                return MvcHtmlString.Empty;
            }

            return Timago(date.Value);
        }

        public static IHtmlString Timago(this DateTime date)
        {
            var tagBuilder = new TagBuilder("abbr");
            tagBuilder.AddCssClass("timeago");
            // The "s" format gives yyyy-MM-ddTHH:mm:ss after converting to UTC, and the appended Z
            // marks the value as UTC.
            tagBuilder.Attributes.Add("title", date.ToUniversalTime().ToString("s") + "Z");
            tagBuilder.SetInnerText(date.ToString());
            return MvcHtmlString.Create(tagBuilder.ToString());
        }

	}
}
