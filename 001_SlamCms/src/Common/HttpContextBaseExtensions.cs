/*
 * Returns the cookie manager registered with the configured dependency resolver, or builds one
 * over the given request context when the resolver supplies none.
 */
using System.Web;
using SlamCms.Services;
using SlamCms.Web;

namespace SlamCms.Common
{
    public static class HttpContextBaseExtensions
    {
        public static ICookieManager GetCookieManager(this HttpContextBase httpContextBase)
        {
            ICookieManager cookieManager = SlamCmsConfiguration.Instance.DependencyResolver.GetService<ICookieManager>();
            // A null result means nothing is registered; the fallback instance is created per call
            // and not kept.
            if (cookieManager == null)
            {
                cookieManager = new CookieManager(httpContextBase);
            }

            return cookieManager;
        }
    }
}
