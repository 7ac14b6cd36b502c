/*
 * Adds URL helpers for MVC views and UrlHelper. They build absolute action URLs from the base URI
 * given by the resolved IBaseUriResolver, and read the ReturnUrl query value. Content-item edit
 * and download links go through AdminRedirector and the "SharepointDownload" route. Resource URLs
 * are built from the configurable static folder names via GetUrl. SharePoint image and document
 * URLs are obtained from services resolved through DependencyResolver.
 */
using System;
using System.Web.Routing;
using SlamCms.Data;
using SlamCms.SharePointServices;
using SlamCms.Web;
using SlamCms.Common;
using System.Web.UI;

namespace System.Web.Mvc
{
    public static partial class UrlHelperExtensions
    {
        /// <summary>
        /// Sets the folder defaults once per app domain. The properties are static and settable, so
        /// any change applies to every later call.
        /// </summary>
        static UrlHelperExtensions()
        {
            ContentBaseUrl = "~";
            ContentFolder = "Content";
            StylesFolder = "Styles";
            ImagesFolder = "Images";
            ScriptsFolder = "Scripts";
        }

        public static string ContentBaseUrl { get; set; }
        public static string ContentFolder { get; set; }
        public static string StylesFolder { get; set; }
        public static string ImagesFolder { get; set; }
        public static string ScriptsFolder { get; set; }

        #region route methods
        public static IHtmlString AbsoluteAction(this UrlHelper urlHelper, string actionName, string controllerName, object routeValues)
        {
            return urlHelper.AbsoluteAction(actionName, controllerName, new RouteValueDictionary(routeValues));
        }

        public static IHtmlString AbsoluteAction(this UrlHelper urlHelper, string actionName, string controllerName, RouteValueDictionary routeValues)
        {
            var relativeUrl = urlHelper.Action(actionName, controllerName, routeValues);
            var siteSettings = DependencyResolver.Current.GetService<IBaseUriResolver>();
            var absoluteUri = new Uri(siteSettings.GetBaseUri(), new Uri(relativeUrl, UriKind.Relative));
            return absoluteUri.ToString().ToHtml();
        }

        public static string GetReturnUrl(this UrlHelper helper)
        {
            return GetReturnUrl(helper.RequestContext.HttpContext);
        }

        public static string GetReturnUrl(this ViewPage pg)
        {
            return GetReturnUrl(((ControllerContext)pg.ViewContext).HttpContext);
        }

        public static string GetReturnUrl(this ViewMasterPage pg)
        {
            // Master pages and user controls are resolved through their hosting Page, cast to
            // ViewPage, to reach the same HttpContext.
            return GetReturnUrl(((Control)pg).Page as ViewPage);
        }

        public static string GetReturnUrl(this ViewUserControl pg)
        {
            return GetReturnUrl(((Control)pg).Page as ViewPage);
        }

        /// <summary>
        /// Returns an empty string, not null, when ReturnUrl is absent from the query string.
        /// </summary>
        public static string GetReturnUrl(HttpContextBase context)
        {
            var returnUrl = "";
            if(context.Request.QueryString["ReturnUrl"] != null)
            {
                returnUrl = context.Request.QueryString["ReturnUrl"];
            }
            return returnUrl;
        }
        #endregion

        #region base url

        /// <summary>
        /// These overloads ignore their receiver and all return the same value as the parameterless
        /// GetBaseUrl.
        /// </summary>
        public static IHtmlString GetBaseUrl(this UrlHelper urlHelper)
        {
            return GetBaseUrl();
        }

        public static IHtmlString GetBaseUrl(this ViewPage viewPage)
        {
            return GetBaseUrl();
        }

        public static IHtmlString GetBaseUrl(this ViewUserControl viewUserControl)
        {
            return GetBaseUrl();
        }

        public static IHtmlString GetBaseUrl(this WebViewPage webViewPage)
        {
            return GetBaseUrl();
        }

        public static IHtmlString GetBaseUrl()
        {
            var baseUriResolver = DependencyResolver.Current.GetService<IBaseUriResolver>();
            return baseUriResolver.GetBaseUri().ToString().ToHtml();
        }
        #endregion

        #region content items
        public static string ContentItemEdit(this UrlHelper urlHelper, ContentItem contentItem)
        {
            return urlHelper.ContentItemEdit(contentItem.ContentItemId);
        }

        public static string ContentItemEdit(this UrlHelper urlHelper, string contentItemId)
        {
            return urlHelper.AdminRedirector("EditForm", contentItemId, null, null);
        }

        public static string ContentItemDownload(this UrlHelper urlHelper, ContentItem contentItem, string slug = null)
        {
            // Downloads are keyed by PrimaryContentItemId rather than ContentItemId. An explicit
            // slug overrides the item's own Slug.
            return urlHelper.ContentItemDownload(contentItem.PrimaryContentItemId, slug ?? contentItem.Slug);
        }

        public static string ContentItemDownload(this UrlHelper urlHelper, string contentItemId, string slug = null)
        {
            // Requires a route registered under the name "SharepointDownload".
            return urlHelper.RouteUrl("SharepointDownload", new { contentItemId, slug });
        }
        #endregion

        #region resources
        public static string GetImageUrl(string fileName)
        {
            return GetUrl(ImagesFolder, fileName);
        }

        public static string GetStyleUrl(string fileName)
        {
            // Appends ".css" only when the name lacks it and has no query string: "site" becomes
            // "site.css", while "site.css" and "site?v=2" are left unchanged.
            if (!fileName.EndsWith(".css") && !fileName.Contains("?"))
            {
                fileName += ".css";
            }
            return GetUrl(StylesFolder, fileName);
        }

        public static string GetScriptUrl(string fileName)
        {
            // Same rule as the styles helper: ".js" is appended unless the name already ends with
            // it or contains '?'.
            if (!fileName.EndsWith(".js") && !fileName.Contains("?"))
            {
                fileName += ".js";
            }
            return GetUrl(ScriptsFolder, fileName);
        }

        public static IHtmlString Image(this UrlHelper urlHelper, string fileName)
        {
            return GetImageUrl(fileName).ToHtml();
        }
        #endregion

        #region sharepoint services

        public static string SharePointImage(this UrlHelper urlHelper, string url, int width = 0, int height = 0,bool crop = false, int quality = 95)
        {

            var service = DependencyResolver.Current.GetService<SharePointImageService>();
            // Width and height default to 0 and quality to 95; the final argument is always passed
            // as false.
            return service.RetrieveUrl(url, width, height, crop, quality, false);
        }

        public static string SharePointDocument(this UrlHelper urlHelper, string url)
        {
            var service = DependencyResolver.Current.GetService<SharePointDocumentService>();
            return service.RetrieveUrl(url);
        }

        #endregion

        public static bool IsCurrentUrl(this UrlHelper urlHelper, string url)
        {
            return urlHelper.RequestContext.HttpContext.Request.Url.AbsoluteUri.Contains(url);
        }
    }
}
