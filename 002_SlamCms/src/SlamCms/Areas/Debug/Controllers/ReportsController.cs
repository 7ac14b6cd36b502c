/*
 * Builds two debug reports. Cache walks the cache manager's keys in sorted order and sorts each
 * entry into one of three lists: plain items without metadata, query results whose keys start with
 * "SLAMCMS_Query", and other entries that have metadata. Routes lists every entry of
 * RouteTable.Routes while holding its read lock. It turns defaults, constraints and data tokens
 * into text through FormatDictionary and FormatObject, which call each other for nested
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;
using SlamCms.Areas.Debug.Models;
using SlamCms.Caching;
using SlamCms.Data;

namespace SlamCms.Areas.Debug.Controllers
{
	public class ReportsController : DebugBaseController
	{
		/// <summary>
		/// Value is first read in Cache, so the Routes action never touches the cache manager.
		/// </summary>
		readonly Lazy<HttpRuntimeCacheManager> _cacheManager;

		public ReportsController(Lazy<HttpRuntimeCacheManager> cacheManager)
		{
			_cacheManager = cacheManager;
		}

		[HttpGet]
		public ActionResult Cache()
		{
			var cachedQueryResults = new List<SlamCmsQueryResultCacheEntry>();
			var slamCmsCachedItem = new List<SlamCmsCacheEntry>();
			var simpleCachedItems = new List<SimpleCacheEntry>();

			foreach (var key in _cacheManager.Value.Keys.OrderBy(x => x))
			{
				// Keys ending in "_m" are left out of all three lists.
				if (key.EndsWith("_m"))
					continue;

				var metadata = _cacheManager.Value.GetCacheEntryMetadata(key);

				// Entries without metadata go to the Other list with only their key and runtime
				// type name.
				if (metadata == null)
				{
					var data = _cacheManager.Value.Get<object>(key, true);
					var cacheEntry = new SimpleCacheEntry
						{
							Key = key,
							Type = data.GetType().Name
						};

					simpleCachedItems.Add(cacheEntry);
					continue;
				}

				SlamCmsCacheEntry entry;
				if (key.StartsWith("SLAMCMS_Query"))
				{
					var cachedQueryResultEntry = new SlamCmsQueryResultCacheEntry();

					var data = _cacheManager.Value.Get<object>(key, true);

					var queryResultType = data?.GetType();
					// For a generic result, the first type argument names the content type; for
					// example, QueryResult<ContentItem> gives "ContentItem".
					if (queryResultType != null && queryResultType.IsGenericType)
					{
						var generics = data.GetType().GetGenericArguments();
						var t = generics[0];

						cachedQueryResultEntry.ContentType = t.Name;
					}

					// Item count and timings are filled only when the data is a
					// QueryResult<ContentItem>; other results keep the entry's default values.
					var queryResult = data as QueryResult<ContentItem>;
					if (queryResult != null)
					{
						cachedQueryResultEntry.Items = queryResult.Count();
						cachedQueryResultEntry.QueryExecutionMs = queryResult.Statistics.QueryExecution.TotalMilliseconds;
						cachedQueryResultEntry.QueryDeserializationMs = queryResult.Statistics.Deserialization.TotalMilliseconds;
					}

					cachedQueryResults.Add(cachedQueryResultEntry);

					entry = cachedQueryResultEntry;
				}
				else
				{
					entry = new SlamCmsCacheEntry();
					slamCmsCachedItem.Add(entry);
				}

				// The metadata is copied after the branch, so query rows and plain rows, already
				// added to their lists, get the same fields.
				entry.Key = key;
				entry.DateCreated = metadata.DateCreated;
				entry.LastAccessed = metadata.LastAccessed;
				entry.Duration = metadata.Duration;
				entry.SlidingExpiration = metadata.SlidingExpiration;
				entry.IsDirty = metadata.IsDirty;
				entry.Type = metadata.Type;
				entry.Data = metadata.Data;
			}

			var model = new ReportsCacheViewModel
			{
				Other = simpleCachedItems,
				SlamCms = slamCmsCachedItem,
				SlamCmsQueryResults = cachedQueryResults
			};

			ViewData.Model = model;

			return View();
		}

		[HttpGet]
		public ActionResult Routes()
		{
			var routes = new List<RouteInformation>();

			// The read lock stops the route collection from changing during enumeration, and the
			// using block releases it even if formatting throws.
			using (RouteTable.Routes.GetReadLock())
			{
				foreach (var routeBase in RouteTable.Routes)
				{
					// A route that is not a Route and exposes no inner Route gets "n/a" in every
					// column.
					var route = this.CastRoute(routeBase);

					if (route != null)
					{
						routes.Add(new RouteInformation
						{
							Url = route.Url,
							Defaults = this.FormatDictionary(route.Defaults),
							Constraints = this.FormatDictionary(route.Constraints),
							DataTokens = this.FormatDictionary(route.DataTokens)
						});
					}
					else
					{
						routes.Add(new RouteInformation
						{
							Url = "n/a",
							Defaults = "n/a",
							Constraints = "n/a",
							DataTokens = "n/a"
						});
					}
				}
			}

			var model = new ReportsRoutesViewModel { Routes = routes };

			ViewData.Model = model;

			return View();
		}

		/// <summary>
		/// Returns the route itself when it is a Route. Otherwise it reads a non-public instance
		/// property named "__DebugRoute" by reflection and returns that value if it is a Route,
		/// else null.
		/// </summary>
		private Route CastRoute(RouteBase routeBase)
		{
			var route = routeBase as Route;

			if (route == null)
			{
				var type = routeBase.GetType();

				var routeBaseRouteField = type.GetProperty("__DebugRoute", BindingFlags.NonPublic | BindingFlags.Instance);

				if (routeBaseRouteField != null)
					route = routeBaseRouteField.GetValue(routeBase, null) as Route;
			}

			return route;
		}

		/// <summary>
		/// For example, { controller = "Home", id = UrlParameter.Optional } becomes "controller =
		/// Home, id = UrlParameter.Optional"; a null dictionary gives "(null)" and an empty one
		/// "(empty)".
		/// </summary>
		private string FormatDictionary(IDictionary<string, object> values)
		{
			if (values == null)
				return "(null)";

			if (values.Count == 0)
				return "(empty)";

			var s = string.Empty;

			foreach (var key in values.Keys)
			{
				s += string.Format("{0} = {1}, ", key, FormatObject(values[key]));
			}

			// Each pair appends ", ", so the final separator is cut here.
			if (s.EndsWith(", "))
				s = s.Substring(0, s.Length - 2);

			return s;
		}

		/// <summary>
		/// Object arrays are joined with ", " from each element's ToString, and nested dictionaries
		/// recurse into FormatDictionary. A value whose type is named UrlParameter prints as
		/// UrlParameter.Optional, and anything else uses its ToString.
		/// </summary>
		private string FormatObject(object value)
		{
			if (value == null)
				return "(null)";

			var arrays = value as object[];
			if (arrays != null)
			{
				var joined = string.Join(", ", arrays);
				return joined;
			}

			var dictionaryArray = value as IDictionary<string, object>;
			if (dictionaryArray != null)
			{
				var d = this.FormatDictionary(dictionaryArray);
				return d;
			}

			var typeName = value.GetType().Name;
			if (typeName == "UrlParameter")
				return "UrlParameter.Optional";

			return value.ToString();
		}
	}
}
