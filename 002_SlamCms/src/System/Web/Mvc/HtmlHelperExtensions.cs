/*
 * HtmlHelper extensions for stylesheet links, image tags, rendering Web Forms user controls into
 * MVC views and creating the CMS helper objects.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.UI;
using System.Web.WebPages.Html;
using SlamCms.Common;

namespace System.Web.Mvc
{
    public static partial class HtmlHelperExtensions
    {
        //
        // CSS
        //

        public static IHtmlString CSS(this HtmlHelper helper, string fileName)
        {
            // Defaults the media value to "screen".
            return helper.CSS(fileName, "screen");
        }

        public static IHtmlString Image(this HtmlHelper helper, string fileName, string alt = "", object attributes = null)
        {
            var img = new TagBuilder("img");
            img.MergeAttribute("src", UrlHelperExtensions.GetImageUrl(fileName));
            img.MergeAttribute("alt", alt);
            img.MergeAttribute("title", alt);

            var routeValues = new RouteValueDictionary(attributes);
            // Properties of the anonymous object become attributes; for example, new { @class =
            // "logo" } adds class="logo". MergeAttributes does not replace existing keys, so the
            // src, alt and title set above win over entries with the same names.
            img.MergeAttributes(routeValues);

            return img.ToString(TagRenderMode.SelfClosing).ToHtml();
        }

        //
        // RenderControl
        //

        public static HtmlString RenderControl(this HtmlHelper helper, string path)
        {
            return helper.RenderControl<Web.UI.UserControl>(path, null);
        }

        public static HtmlString RenderControl<T>(this HtmlHelper helper, string path) where T : UserControl
        {
            return helper.RenderControl<T>(path,  null);
        }

        public static HtmlString RenderControl<T>(this HtmlHelper helper, string path, Action<T> action) where T : UserControl
        {
            // The control needs a hosting Page to run in. The optional action can set the
            // control's properties before it renders.
            var page = new Page();
            var control = (T)page.LoadControl(path);
            page.Controls.Add(control);

            if (action != null)
                action(control);

            using (var sw = new StringWriter()) {
                // Server.Execute runs the page against the current request and writes its output
                // to sw, so an active HttpContext.Current is required. Passing false clears the
                // query string and form collections for the executed page.
                HttpContext.Current.Server.Execute(page, sw, false);
                return new HtmlString(sw.ToString());
            }
        }

        //
        // SlamCms
        // 

        public static SlamCmsHtmlHelper SlamCms(this HtmlHelper htmlHelper)
        {
            return new SlamCmsHtmlHelper(htmlHelper);
        }

        public static SlamCmsHtmlHelper<TModel> SlamCms<TModel>(this HtmlHelper<TModel> htmlHelper)
        {
            return new SlamCmsHtmlHelper<TModel>(htmlHelper);
        }

        internal static HtmlHelper<TModel> HtmlHelperForModel<TModel>(this HtmlHelper htmlHelper, TModel model)
        {
            // The new helper shares the view context but sees model as its strongly typed model.
            return new HtmlHelper<TModel>(htmlHelper.ViewContext, new SlamCms.Web.Mvc.ViewDataContainer<TModel>(model));
        }
    }
}
