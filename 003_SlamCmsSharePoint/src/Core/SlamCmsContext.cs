using System;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Services;
using SlamCms.SharePoint.Data;
using System.Data.Entity.Core.EntityClient;

namespace SlamCms.SharePoint.Core
{
    /// <summary>
    /// The SharePoint side's entry to SlamCms: the content data of the request's scope, the EF
    /// entities of the SLAM mapping of the current site collection (one context per request, kept
    /// in the request's items under Constants.AutofacHttpRequestTagName), a new SharePoint action
    /// chain on each call, and the SlamCms user of the current SharePoint user.
    /// </summary>
    public static class SlamCmsContext
    {
        [ThreadStatic]
        private static Entities _entitiesWithoutRequest;

        public static DataContext Data
        {
            get { return SlamCmsConfiguration.Instance.DependencyResolver.GetService<DataContext>(); }
        }

        public static Entities Entities
        {
            get
            {
                var httpContext = HttpContext.Current;
                var entities = httpContext != null ? (Entities)httpContext.Items[Constants.AutofacHttpRequestTagName] : _entitiesWithoutRequest;
                if (entities == null)
                {
                    entities = new Entities(GetEntityConnectionString());
                    if (httpContext != null)
                        httpContext.Items[Constants.AutofacHttpRequestTagName] = entities;
                    else
                        _entitiesWithoutRequest = entities;
                }
                return entities;
            }
        }

        public static SharePointApplication SharePoint
        {
            get { return new SharePointApplication(); }
        }

        /// <summary>
        /// The user whose user name is the current SharePoint user's login name without its claims
        /// prefix (the part after '|'), as the user synchronisation writes it; null without one.
        /// </summary>
        public static SlamCms.Data.User User
        {
            get
            {
                if (SPContext.Current == null || SPContext.Current.Web.CurrentUser == null)
                    return null;
                var loginName = SPContext.Current.Web.CurrentUser.LoginName;
                var userName = loginName.Contains("|") ? loginName.Split('|').Last() : loginName;
                return Data.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Runs the action on the GlobalSettings site of the current site collection.
        /// </summary>
        public static void GlobalSettings(Action<SPWeb> action)
        {
            SharePoint.SiteCollection().Site(Constants.SiteNames.GlobalSettings, action);
        }

        private static string GetEntityConnectionString()
        {
            var configurationManager = ComponentService.GetInstance<IConfigurationManager>();
            DataMapping dataMapping = configurationManager.DataMapping;
            if (SPContext.Current != null)
            {
                var siteRelativePath = SPContext.Current.Site.ServerRelativeUrl.TrimStart('/');
                if (siteRelativePath.Length > 0 && configurationManager.DataMappings.ContainsKey(siteRelativePath))
                    dataMapping = configurationManager.DataMappings[siteRelativePath];
            }
            var connectionStrings = configurationManager.GetSection<ConnectionStringSection>("ConnectionStrings");
            var connectionName = dataMapping is XmlSqlDataMapping ? ((XmlSqlDataMapping)dataMapping).GetConnectionString() : null;
            var builder = new EntityConnectionStringBuilder();
            builder.Provider = "System.Data.SqlClient";
            builder.ProviderConnectionString = String.IsNullOrEmpty(connectionName) ? connectionStrings.Default : connectionStrings.GetConnectionString(connectionName);
            builder.Metadata = "res://*/Data.SlamCms.csdl|res://*/Data.SlamCms.ssdl|res://*/Data.SlamCms.msl";
            return builder.ToString();
        }
    }
}
