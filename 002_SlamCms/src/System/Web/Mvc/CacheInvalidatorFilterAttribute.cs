/*
 * Action filter that runs a cache check before each non-child action, except in the "admin" area
 * and in controllers named in IgnoreControllers. The check reads [Cache] rows flagged
 * MustInvalidate whose LastInvalidationCalled is more than 100 ms old. Each non-blank id is
 * lowercased and dispatched, where "tag" clears tags and "user" clears users. All non-blank ids
 * are then passed in their original case to MarkInvalidated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SlamCms.Caching;
using SlamCms.Common;
using SlamCms.Web;

namespace System.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public partial class CacheInvalidatorFilterAttribute : ActionFilterAttribute
    {
        public CacheInvalidatorFilterAttribute()
        {
            // Starts as an empty array, so the In check in OnActionExecuting has a non-null list
            // when nothing is configured.
            IgnoreControllers = new string[0];
        }

        public string[] IgnoreControllers { get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            //if its a child action no need to check the cache
            if (filterContext.IsChildAction)
            {
                return;
            }

            if (IsExcludedArea(filterContext))
            {
                return;
            }

            if(filterContext.ActionDescriptor.ControllerDescriptor.ControllerName.In(IgnoreControllers))
            {
                return;
            }

            CheckCacheInvalidation();
            
            base.OnActionExecuting(filterContext);
        }


        protected void CheckCacheInvalidation()
        {
            var context = DependencyResolver.Current.GetService<SlamCmsContext>();
            var query = @"select Id, LastInvalidationCalled, MustInvalidate 
						from [Cache] 
						where MustInvalidate = 1
						and datediff(ms, LastInvalidationCalled, getdate()) > 100";
            // The 100 ms age condition in the query applies only to rows that are still flagged
            // MustInvalidate.
            var result = context.Data.Database.ExecuteReader<SqlCache>(query, null);
            if (!result.Any())
            {
                return;
            }

            var invalidatedEntitiesIds = new List<string>();

            foreach (var item in result)
            {
                if (!item.Id.IsNullOrWhiteSpace())
                {
                    // The id is lowercased only for the switch in Invalidate; the list below keeps
                    // the original text so MarkInvalidated receives the ids as stored.
                    Invalidate(context, item.Id.ToLowerInvariant());
                    invalidatedEntitiesIds.Add(item.Id);
                }
            }
            MarkInvalidated(context, invalidatedEntitiesIds);
        }

        protected void Invalidate(SlamCmsContext slamCmsContext, string id)
        {
            // Any id other than "tag" or "user" is ignored, but it is still added to the list
            // passed to MarkInvalidated.
            switch (id)
            {
                case "tag":
                    slamCmsContext.Data.Cache.InvalidateTags();
                    break;
                case "user":
                    slamCmsContext.Data.Cache.InvalidateUsers();
                    return;
                default:
                    return;
            }
        }

        protected bool IsExcludedArea(ActionExecutingContext filterContext)
        {
            // A missing area value becomes an empty string, so ToString never runs on null.
            var area = filterContext.RouteData.Values["area"] ?? string.Empty;
            if (area.ToString().In("admin"))
            {
                return true;
            }

            return false;
        }
    }
}
