/*
 * Holds per-request CMS state: the HTTP context, data context, configuration, the signed-in user
 * and the administration bar flags. The constructor resolves the user first, then reads the admin
 * bar and preview cookies for that user, and only then builds the AdministrationBar from those
 * flags, so the order of these calls matters. CreateQuery uses the preview flag to shape every
 * content query made through this context.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Logging;
using SlamCms.Profiling;
using SlamCms.Services;

namespace SlamCms.Web
{
    public class SlamCmsContext
    {
        private bool _showAdminBar;
        private bool _previewMode;
        private readonly HttpContextBase _httpContext;
        private readonly ICookieManager _cookieManager;
        private readonly SlamCmsConfiguration _configuration;
        private readonly DataContext _dataContext;
        private readonly AdministrationBar _administrationBar;

        public SlamCmsContext(HttpContextBase httpContext, DataContext dataContext,
                              SlamCmsConfiguration configuration)
        {
            _httpContext = httpContext;
            _cookieManager = httpContext.GetCookieManager();
            _configuration = configuration;
            _dataContext = dataContext;

            InitializeUser();
            InitializeAdminBar();

            // The bar is built after both initializers because it takes the flags they set. For
            // anonymous or unknown users, both flags stay false.
            _administrationBar = new AdministrationBar(_showAdminBar, _previewMode);
        }

        public HttpContextBase HttpContext
        {
            get { return _httpContext; }
        }

        public DataContext Data
        {
            get { return _dataContext; }
        }

        public SlamCmsConfiguration Configuration
        {
            get { return _configuration; }
        }

        /// <summary>
        /// This and Profiler are looked up in the configuration services on every access rather
        /// than held in a field.
        /// </summary>
        public ILogManager LogManager
        {
            get { return _configuration.Services.GetService<ILogManager>(); }
        }

        public IProfiler Profiler
        {
            get { return _configuration.Services.GetService<IProfiler>(); }
        }

        public ICookieManager CookieManager
        {
            get { return _cookieManager; }
        }

        public User User
        {
            get; 
            private set;
        }

        public AdministrationBar AdministrationBar
        {
            get { return _administrationBar; }
        }

        /// <summary>
        /// Delegates with an empty zone list, so the result has status filters but no zone filter.
        /// </summary>
        public QueryBuilder CreateQuery(QueryBuilderOptions options = null)
        {
            return CreateQuery(new string[0]);
        }

        public QueryBuilder CreateQuery(string zoneId)
        {
            return CreateQuery(new[] { zoneId });
        }

        /// <summary>
        /// Builds a content query with status filters. Preview mode adds drafts on top of the base
        /// status filter (a draft stands in for its live item) and turns caching off, so drafts are never served from the cache. A null
        /// or empty zone array leaves the query unfiltered by zone.
        /// </summary>
        public QueryBuilder CreateQuery(string[] zoneIds)
        {
            var query = _dataContext.CreateQuery();

            // The setting defaults to true, which gives expiration-aware NotExpired filtering.
            // When it is turned off, only Published is requested.
            if (ConfigurationHelpers.GetEnvironmentSetting("ContentExpiration.Enabled", true))
            {
                query.FilterStatus(FilterStatus.NotExpired);
            }
            else
            {
                query.FilterStatus(FilterStatus.Published);
            }

            if (_previewMode)
            {
                query.FilterStatus(FilterStatus.PreviewMode);
                query.Cache(QueryCacheBehavior.Disabled);
            }

            if (zoneIds != null && zoneIds.Any())
            {
                query.FilterZone(zoneIds);
            }

            return query;
        }

        public TagTree GetTagTree(string zoneId = null)
        {
            return _dataContext.GetTagTree(zoneId);
        }

        protected void InitializeUser()
        {
            if (!_httpContext.User.Identity.IsAuthenticated)
            {
                return;
            }

            var userName = _httpContext.User.Identity.Name;
            int userId;
            // An identity name that parses as an integer, such as "42", is matched against UserId.
            // Any other name is matched against UserName, ignoring case. If nothing matches, User
            // stays null.
            if (int.TryParse(userName, out userId))
                User = Data.Users.Where(x => x.UserId == userId).FirstOrDefault();
            else
                User = Data.Users.Where(x => x.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }

        protected void InitializeAdminBar()
        {
            // Anonymous requests and users not found in Data.Users leave both flags false.
            if (User == null)
                return;

            // Administrators get the "_ab" cookie on their first visit, so the bar decision below
            // has a stored value to read.
            if (User.IsAdministrator() && !_cookieManager.Contains("_ab"))
            {
                _cookieManager.Set("_ab");
            }

            // A missing cookie reads as "0". The bar shows only for administrators whose "_ab"
            // value is "1", while preview mode follows "_pm" for any user found, administrator or
            // not.
            _showAdminBar = User.IsAdministrator() && (_cookieManager.Get("_ab") ?? "0") == "1";
            _previewMode = (_cookieManager.Get("_pm") ?? "0") == "1";
        }
    }
}
