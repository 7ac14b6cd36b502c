using System;
using System.Web;
using SlamCms.Common;
using SlamCms.Configuration;

namespace SlamCms.Web
{
	/// <summary>
	/// Resolves the base URI from the default application's FrontEndUrl in Environment.config.
	/// When none is configured, the current request's scheme, host and application path are used.
	/// </summary>
	public class BaseUriResolver : IBaseUriResolver
	{
		private readonly HttpContextBase _httpContext;

		public BaseUriResolver(HttpContextBase httpContext)
		{
			_httpContext = httpContext;
		}

		public Uri GetBaseUri()
		{
			var application = ConfigurationManager.Environment.DefaultApplication;
			var frontEndUrl = application != null ? application.FrontEndUrl : null;

			if (frontEndUrl.IsNullOrWhiteSpace())
			{
				var request = _httpContext.Request;
				frontEndUrl = request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath;
			}

			return new Uri(frontEndUrl.EnsureEndsWith("/"), UriKind.Absolute);
		}
	}
}
