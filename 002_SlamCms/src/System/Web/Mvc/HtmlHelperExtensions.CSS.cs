using System.Web;
using SlamCms.Common;

namespace System.Web.Mvc
{
    public static partial class HtmlHelperExtensions
    {
        /// <summary>
        /// A stylesheet link to the file in the styles folder (see UrlHelperExtensions.GetStyleUrl)
        /// for the given media.
        /// </summary>
        public static IHtmlString CSS(this HtmlHelper helper, string fileName, string media)
        {
            var link = new TagBuilder("link");
            link.MergeAttribute("href", UrlHelperExtensions.GetStyleUrl(fileName));
            link.MergeAttribute("rel", "stylesheet");
            link.MergeAttribute("type", "text/css");
            if (!string.IsNullOrEmpty(media))
            {
                link.MergeAttribute("media", media);
            }

            return link.ToString(TagRenderMode.SelfClosing).ToHtml();
        }
    }
}
