/*
 * Records a page view through the registered ITrackingService after an action has run, unless one
 * of several checks rejects the request. Static switches, read once from environment settings,
 * decide whether child actions and AJAX requests count. An optional static callback can veto
 * tracking for each request. A NoTrack instance skips everything.
 */
using System;
using System.Web;
using System.Web.Mvc;
using SlamCms.Data;
using SlamCms.Tracking;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class TrackingAttribute : ActionFilterAttribute
    {
        static TrackingAttribute()
        {
            // Both switches default to false when the setting is absent. Because they are static,
            // they apply to every TrackingAttribute instance.
            TrackingChildActionsEnabled = ConfigurationHelpers.GetEnvironmentSetting<bool>("TrackingChildActionsEnabled", false);
            TrackingAjaxRequestsEnabled = ConfigurationHelpers.GetEnvironmentSetting<bool>("TrackingAjaxRequestsEnabled", false);
        }

        public static bool TrackingChildActionsEnabled { get; set; }

        public static bool TrackingAjaxRequestsEnabled { get; set; }

        /// <summary>
        /// Returning false from this callback suppresses tracking for that request. When it is
        /// null, no veto applies.
        /// </summary>
        public static Func<HttpContextBase, bool> OnPageTracking { get; set; }

        public TrackingAttribute()
            : this(TrackingBehavior.Track)
        {
        }

        public TrackingAttribute(TrackingBehavior trackingBehavior)
        {
            TrackingBehavior = trackingBehavior;
        }

        public TrackingBehavior TrackingBehavior { get; set; }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (TrackingBehavior == TrackingBehavior.NoTrack)
                return;

            // Do not record child action requests, we want a 1 to 1 match between a visitor and a handler only
            if (!TrackingChildActionsEnabled && filterContext.IsChildAction)
                return;

            // A missing user agent is checked as an empty string.
            if ((filterContext.HttpContext.Request.UserAgent ?? string.Empty).In("crawler", "Googlebot", "Google"))
                return;

            // AJAX requests for progressive loading (endless paging) will make the stats bad
            if (!TrackingAjaxRequestsEnabled && filterContext.HttpContext.Request.IsAjaxRequest())
                return;

            if (OnPageTracking != null && !OnPageTracking(filterContext.HttpContext))
                return;

            // The service is resolved on each call from the MVC dependency resolver, so an
            // ITrackingService must be registered there.
            ITrackingService service = DependencyResolver.Current.GetService<ITrackingService>();
            service.TrackCurrentPage();
        }
    }
}
