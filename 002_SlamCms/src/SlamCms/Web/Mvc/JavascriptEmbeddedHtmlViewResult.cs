/*
 * Renders a view to HTML and writes it to the response as JavaScript-string-escaped text, with
 * line breaks removed and no surrounding quotes, so it can sit inside a script string literal.
 */
using System.Web.Mvc;

namespace SlamCms.Web.Mvc
{
    public class JavascriptEmbeddedHtmlViewResult : ContentResult
    {
        public JavascriptEmbeddedHtmlViewResult(string viewName, object model)
        {
            ViewName = viewName;
            Model = model;
        }

        public string ViewName { get; set; }

        public object Model { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            var html = context.RenderView(ViewName, Model, true);
            context.HttpContext.Response.Write(html);
        }
    }
}
