/*
 * Extension methods that give MVC controllers shortcuts for CMS result types, error responses,
 * message pages and rendering a view to a string. Most helpers only construct a result object. The
 * message and partial-javascript helpers attach the controller's own ViewData and TempData, so the
 * view sees what the action stored. RenderView is the only one with side effects: it temporarily
 * replaces HttpContext.Current with a context whose response writes into memory, renders the
 * partial through HtmlHelper, then restores the real context.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.WebPages;
using System.Web.WebPages.Html;
using Newtonsoft.Json;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Services;
using SlamCms.Web.Mvc;
using Formatting = Newtonsoft.Json.Formatting;

namespace System.Web.Mvc
{
    public static class ControllerExtensions
    {
        //
        // Not Found
        // 

        [DebuggerStepThrough]
        public static ActionResult NotFound(this Controller controller, string message = null)
        {
            // This never returns normally. The HttpException carries status 404, with a default
            // message when none is given, and the ActionResult return type lets callers write the
            // call in a return statement.
            throw new HttpException(404, message ?? "The page you're looking for doesn't exist");
        }

        [DebuggerStepThrough]
        public static ActionResult NotAuthorized(this Controller controller, string message = null)
        {
            // Same pattern as NotFound, with status 401.
            throw new HttpException(401, message ?? "You're not authorized to see this page");
        }

        //
        // Helpers
        //

        public static SlamCms.Web.Mvc.JavascriptFunctionResult JavascriptFunction(this Controller controller, string javascriptFunction)
        {
            return new SlamCms.Web.Mvc.JavascriptFunctionResult(javascriptFunction);
        }

        public static SlamCms.Web.Mvc.JsonpResult Jsonp(this Controller controller, object data)
        {
            return new SlamCms.Web.Mvc.JsonpResult(data);
        }

        public static SlamCms.Web.Mvc.EmbeddedResourceFileResult EmbeddedResource(this Controller controller, string name, string contentType = null)
        {
            return new SlamCms.Web.Mvc.EmbeddedResourceFileResult(name, contentType);
        }

        //
        // Add ViewData and TempData support for partial views that render javaascript
        //

        public static SlamCms.Web.Mvc.PartialJavascriptViewResult PartialJavascriptView(this Controller controller)
        {
            return controller.PartialJavascriptView(null, null);
        }

        public static SlamCms.Web.Mvc.PartialJavascriptViewResult PartialJavascriptView(this Controller controller, string viewName)
        {
            return controller.PartialJavascriptView(viewName, null);
        }

        public static SlamCms.Web.Mvc.PartialJavascriptViewResult PartialJavascriptView(this Controller controller, object model)
        {
            return controller.PartialJavascriptView(null, model);
        }

        public static SlamCms.Web.Mvc.PartialJavascriptViewResult PartialJavascriptView(this Controller controller, string viewName, object model)
        {
            // A null model keeps whatever model the controller's ViewData already holds; otherwise
            // that model is replaced. The result shares the controller's ViewData and TempData
            // instances rather than copies of them.
            if (model != null)
            {
                controller.ViewData.Model = model;
            }

            return new SlamCms.Web.Mvc.PartialJavascriptViewResult
            {
                ViewName = viewName,
                ViewData = controller.ViewData,
                TempData = controller.TempData
            };
        }

        //
        // Message view
        //

        public static ViewResult MessageView(this Controller controller, string title, string description, Link link = null)
        {
            return controller.MessageView(null, title, description, link);
        }

        public static ViewResult MessageView(this Controller controller, string viewName, string title, string description, Link link = null)
        {
            var m = new MessageViewModel()
            {
                Title = title.ToHtml(),
                Description = description.ToHtml(),
                Link = link // not html
            };

            return controller.MessageView(viewName, m);
        }

        public static ViewResult MessageView(this Controller controller, string viewName, MessageViewModel model)
        {
            var view = new ViewResult();
            view.TempData = controller.TempData;
            view.ViewData = controller.ViewData;

            if (model != null)
            {
                view.ViewData.Model = model;
            }

            // A null view name falls back to the "Message" view, and a null model leaves
            // ViewData's model unchanged.
            if (viewName != null)
            {
                view.ViewName = viewName;
            }
            else
            {
                view.ViewName = "Message";
            }

            return view;
        }

        //
        // JavascriptEmbeddedHtml
        //

        public static JavascriptEmbeddedHtmlViewResult JavascriptEmbeddedHtml(this Controller controller, string viewName, object model = null)
        {
            return new JavascriptEmbeddedHtmlViewResult(viewName, model);
        }

        //
        // RedirectToReferer
        //

        public static RedirectToRefererResult RedirectToReferer(this Controller controller, string defaultUrl = null)
        {
            return new RedirectToRefererResult(defaultUrl);
        }

        //
        // File
        // 

        public static SlamCms.Web.Mvc.FileDataResult FileData(this Controller controller, FileData fileData)
        {
            return new FileDataResult(fileData);
        }

        //
        // URL helpers
        //

        public static string GetBaseUrl(this Controller controller)
        {
            // The controller argument is not read; the base URL comes from UrlHelperExtensions.
            return UrlHelperExtensions.GetBaseUrl().ToString();
        }

        //
        // Render
        //

        public static string RenderView(this Controller controller, string viewName, object viewData = null, bool forJavascript = false)
        {
            return controller.ControllerContext.RenderView(viewName, viewData, forJavascript);
        }

        public static string RenderView(this ControllerContext controllerContext, string viewName, object viewData = null, bool forJavascript = false)
        {
            // Create memory writer
            var sb = new StringBuilder();
            // Everything the view writes ends up in this StringWriter, which fills sb.
            var memWriter = new StringWriter(sb);

            // Create fake http context to render the view
            var fakeResponse = new HttpResponse(memWriter);
            // This requires an active request, because HttpContext.Current must be non-null. The
            // real request is reused, so the view sees the actual URL, headers and query string;
            // only the response is sent to memory.
            var fakeContext = new HttpContext(HttpContext.Current.Request, fakeResponse);
            var fakeControllerContext = new ControllerContext(
                new HttpContextWrapper(fakeContext),
                controllerContext.RouteData,
                controllerContext.Controller);
            // Copying the user keeps authorization checks inside the view behaving as they would
            // in the real request.
            fakeContext.User = controllerContext.HttpContext.User;
            var oldContext = HttpContext.Current;
            // From here until the restore below, HttpContext.Current points at the fake context.
            // The restore runs even if RenderPartial throws.
            HttpContext.Current = fakeContext;
            try
            {
                //
                // Use HtmlHelper to render partial view to fake context
                var helper = new HtmlHelper(new ViewContext(fakeControllerContext, new FakeView(), new ViewDataDictionary(), new TempDataDictionary(), memWriter), new ViewPage());
                helper.RenderPartial(viewName, viewData);
            }
            finally
            {
                // Later code in the request reads HttpContext.Current and would otherwise see the
                // fake context with its memory response.
                HttpContext.Current = oldContext;
            }

            // Return the string that was rendered
            memWriter.Flush();
            var str = sb.ToString();

            // Example: output "a", a newline, then b"c becomes ab\"c, because newlines are removed
            // and then quotes and backslashes are escaped. Only Environment.NewLine is removed;
            // other line-break forms are escaped instead.
            if (forJavascript)
            {
                return HttpUtility.JavaScriptStringEncode(str.Replace(Environment.NewLine, string.Empty));
            }

            return str;
        }

        /// <summary>
        /// This only fills the view slot that ViewContext requires, and its Render throws if it is
        /// ever called.
        /// </summary>
        private class FakeView : IView
        {
            public void Render(ViewContext viewContext, TextWriter writer)
            {
                throw new NotImplementedException();
            }
        }
    }
}
