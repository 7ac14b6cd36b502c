/*
 * Lets MVC model binding fill action parameters from request cookies. The factory wraps the
 * current request's cookie collection in a provider, which matches each key to a cookie by exact
 * name.
 */
namespace SlamCms.Web.Mvc {
	using System.Web;
	using System.Web.Mvc;

	public class CookieValueProviderFactory : ValueProviderFactory {

		private class CookieValueProvider : IValueProvider {

			private readonly HttpCookieCollection _cookieCollection;

			public CookieValueProvider(HttpCookieCollection cookieCollection) {
				_cookieCollection = cookieCollection;
			}

			public bool ContainsPrefix(string prefix) {
				// The prefix must be a whole cookie name, so dotted model prefixes match nothing.
				return _cookieCollection[prefix] != null;
			}

			public ValueProviderResult GetValue(string key) {

				var cookie = _cookieCollection[key];
				if(cookie == null) return null;
				// Both the raw and attempted values are the cookie string, converted using the
				// current UI culture.
				return new ValueProviderResult(cookie.Value, cookie.Value, System.Globalization.CultureInfo.CurrentUICulture);
			}
		}
			
		public override IValueProvider GetValueProvider(ControllerContext controllerContext) {
			return new CookieValueProvider(controllerContext.HttpContext.Request.Cookies);
		}
	}
}
