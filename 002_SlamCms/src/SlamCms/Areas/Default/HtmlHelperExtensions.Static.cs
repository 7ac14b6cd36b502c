/*
 * Builds link and script tags for stylesheets and scripts embedded in the Default area. Both tags
 * get their address from StaticUrl, which points at the Static controller's Index action and
 * passes the file name as the name route value.
 */
using System.Web;
using System.Web.Mvc;
using SlamCms.Common;

namespace SlamCms.Areas.Default
{
	public static partial class HtmlHelperExtensions
	{
		/// <summary>
		/// Links a stylesheet embedded in the SlamCms admin theme.
		/// </summary>
		public static IHtmlString StaticStyleSheet(this HtmlHelper htmlHelper, string fileName)
		{
			var tagBuilder = new TagBuilder("link");
			tagBuilder.MergeAttribute("href", StaticUrl(htmlHelper, fileName));
			tagBuilder.MergeAttribute("rel", "stylesheet");
			tagBuilder.MergeAttribute("type", "text/css");

			// A link tag is rendered self-closing. The script tag below uses Normal mode so that a
			// closing script tag is written.
			return tagBuilder.ToString(TagRenderMode.SelfClosing).ToHtml();
		}

		/// <summary>
		/// Loads a script embedded in the SlamCms admin theme.
		/// </summary>
		public static IHtmlString StaticScript(this HtmlHelper htmlHelper, string fileName)
		{
			var tagBuilder = new TagBuilder("script");
			tagBuilder.MergeAttribute("src", StaticUrl(htmlHelper, fileName));
			tagBuilder.MergeAttribute("type", "text/javascript");

			return tagBuilder.ToString(TagRenderMode.Normal).ToHtml();
		}

		private static string StaticUrl(HtmlHelper htmlHelper, string fileName)
		{
			var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
			// Setting area makes the link point into the Default area even when the calling view
			// belongs to another area.
			return urlHelper.Action("Index", "Static", new { name = fileName, area = "Default" });
		}
	}
}
