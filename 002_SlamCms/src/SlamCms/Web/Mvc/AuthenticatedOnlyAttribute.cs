/*
 * Redirects anonymous requests to a login action before the controller action runs, passing the
 * requested address along as returnUrl. The login target comes from the shared static
 * LoginRouteValues, which is copied for each request. Each attribute instance can be switched off
 * through its status value. Authenticated users and child actions pass through untouched.
 */
using System;
using System.Web.Mvc;
using SlamCms.Data;
using SlamCms.Common;
using System.Web;
using System.Web.Routing;

namespace SlamCms.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthenticatedOnlyAttribute : ActionFilterAttribute, IAuthorizationFilter
    {
        protected AuthenticatedOnly status;

        static AuthenticatedOnlyAttribute()
        {
            // The default login target is the Membership controller's Login action in the root
            // area. The public setter lets the whole application point somewhere else.
            LoginRouteValues = new RouteValueDictionary(new
            {
                action = "Login",
                controller = "Membership",
                area = ""
            });
        }

        public AuthenticatedOnlyAttribute()
            : this(AuthenticatedOnly.Enabled)
        {
        }

        public static RouteValueDictionary LoginRouteValues { get; set; }

        public AuthenticatedOnlyAttribute(AuthenticatedOnly status)
        {
            this.status = status;
        }

        public virtual void OnAuthorization(AuthorizationContext filterContext)
        {
            if (status == AuthenticatedOnly.Disabled)
                return;

            if (filterContext.HttpContext.User.Identity.IsAuthenticated || filterContext.IsChildAction)
                return;

            var url = filterContext.HttpContext.Request.Url;
            var returnUrl = url.Query.StartsWith("?404;")
                    ? url.Query.Substring(5)
                    : url.ToString();

            // Override LoginUrl from Membership configuration
            var routeValues = new RouteValueDictionary(LoginRouteValues);
            // Working on a copy leaves the shared dictionary unchanged. Add throws if
            // LoginRouteValues already holds a returnUrl key. The action and controller keys must
            // be present, or the ToString calls below fail.
            routeValues.Add("returnUrl", returnUrl);

            var actionName = routeValues["action"].ToString();
            var controllerName = routeValues["controller"].ToString();

            var urlHelper = new UrlHelper(filterContext.RequestContext);
            var loginUrl = urlHelper.Action(actionName, controllerName, routeValues);

            // Redirect if anonymous and not a child action request
            filterContext.Result = new RedirectResult(loginUrl);
        }
    }
}
