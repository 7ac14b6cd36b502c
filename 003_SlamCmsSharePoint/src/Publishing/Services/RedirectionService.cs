/*
 * Static helpers that find a content item by its SLAM id in a SQL database and redirect the
 * current response, either to the document file (optionally its last published version) or to its
 * edit form. GetDataContext and GetDataSchema choose the connection and schema from the configured
 * data mapping for the current site collection. The schema and escaped id are formatted into query
 * templates. Each redirect throws when the lookup returns no row.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using SlamCms.Common;
using SlamCms.SharePoint.Publishing.Data;
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using ConfigurationManager = SlamCms.Configuration.ConfigurationManager;

namespace SlamCms.SharePoint.Publishing.Services
{
    public static class RedirectionService
    {
        /// <summary>
        /// The RedirectToDocument method redirects the response to the requested document.
        /// </summary>
        /// <param name="slamId">Globally unique ID of document.</param>
        public static void RedirectToDocument(string slamId)
        {
            // With published set to false, the current file URL is used whatever the moderation
            // state.
            RedirectToDocument(slamId, false);
        }

        public static void RedirectToDocument(string slamId, bool published)
        {
            using (var db = GetDataContext())
            {
                // The id is embedded in the SQL text itself, with its single quotes doubled first.
                // Only the first returned row is used.
                var cItem = db.ExecuteQuery<ContentItemLocation>(
                    string.Format(
                    Queries.RetrieveContentItemLocation, GetDataSchema(), EscapeSqlLiteral(slamId)))
                    .FirstOrDefault();

                if (cItem != null)
                {
                    // The using blocks dispose the site and web even though Response.Redirect ends
                    // the request by throwing.
                    using (SPSite site = new SPSite(cItem.SiteCollectionID))
                    {
                        using (SPWeb web = site.AllWebs[cItem.SiteID])
                        {
                            SPList documentLibrary = web.Lists[cItem.ListID];
                            SPListItem documentLibraryItem = documentLibrary.Items.GetItemById(cItem.ListRelativeID);
                            
                            // versioning override virtual pathing / default behavior to second version
                            if (documentLibraryItem.File != null)
                            {
                                // The file URL is relative to the web, so its leading slash is
                                // trimmed to avoid a double slash when joined below.
                                string itemPath = documentLibraryItem.File.Url.TrimStart('/');
                                
                                // A history path is considered only when moderation and versioning
                                // are both on and a published version exists. Otherwise the
                                // current file is linked.
                                if (documentLibrary.EnableModeration && documentLibrary.EnableVersioning && documentLibraryItem.HasPublishedVersion)
                                { // only check if library supports moderation
                                    if (published)
                                    {
                                        if (documentLibraryItem.ModerationInformation.Status != SPModerationStatusType.Approved)
                                        {
                                            // If no version has the Published level, the id stays
                                            // 0 and the path still gets the _vti_history prefix.
                                            int publishedVersionId = 0;
                                            // The first version in collection order with the
                                            // Published level wins, and the loop stops there.
                                            for (int i = 0; i < documentLibraryItem.Versions.Count; i++)
                                            {
                                                // Level == Published (1)
                                                if (documentLibraryItem.Versions[i].Level == SPFileLevel.Published)
                                                {
                                                    publishedVersionId = documentLibraryItem.Versions[i].VersionId;
                                                    break;
                                                }
                                            }
                                            // Example: version id 512 and path "Docs/a.pdf" give
                                            // "_vti_history/512/Docs/a.pdf".
                                            itemPath = "_vti_history/" + publishedVersionId.ToString() + "/" + itemPath;
                                        }
                                    }
                                }

                                // build link for new window
                                string targetUrlFormat = @"{0}/{1}/{2}";
                                string siteUrl = ConfigurationManager.Environment.DefaultApplication.AdminUrl.TrimEnd('/');
                                string serverRelativeUrl = web.ServerRelativeUrl.TrimStart('/');
                                string url = string.Format(targetUrlFormat, siteUrl, serverRelativeUrl.TrimEnd('/'), itemPath);

                                HttpContext.Current.Response.Redirect(url);

                            }
                            else
                            {
                                throw new Exception("Retrieve document failed.  SlamId does not match a docoument library item.");
                            }

                        }
                    }
                }
                else
                {
                    throw new Exception("Retrieve document failed.  SlamId does not match ContentItem.");
                }
            }
        }

        public static void RedirectToEditForm(string slamId)
        {
            // The front-end URL of the default application is used as the page to return to.
            RedirectToEditForm(slamId, ConfigurationManager.Environment.DefaultApplication.FrontEndUrl);
        }

        /// <summary>
        /// The RedirectToEditForm method redirects the response to the edit form associated with the requested document.
        /// </summary>
        /// <param name="slamId">Globally unique ID of document</param>
        /// <param name="returnUrl">Url to return to after editing</param>
        public static void RedirectToEditForm(string slamId, string returnUrl)
        {
            using (var db = GetDataContext())
            {
                var editFormUrl = db.ExecuteQuery<string>(
                    string.Format(
                    Queries.RetrieveEditFormUrlForContentItem, GetDataSchema(), EscapeSqlLiteral(slamId)))
                    .FirstOrDefault();

                // A null or empty URL from the query means no edit form is known, and the method
                // throws.
                if (!string.IsNullOrEmpty(editFormUrl))
                {

                    // define variables for string.Format interpolation
                    string redirectorUrl = "/_layouts/SlamCMS/Redirector.aspx?to=frontEnd&ReturnUrl={0}".F(HttpContext.Current.Server.UrlEncode(returnUrl));
                    // The redirector URL already holds an encoded ReturnUrl. Encoding the whole
                    // URL again keeps it as one Source value, so its own "?", "&" and "=" do not
                    // split the outer query string.
                    string encodedRedirectorUrl = HttpContext.Current.Server.UrlEncode(redirectorUrl);

                    // build url with return query string
                    string url = "{0}&Source={1}".F(editFormUrl, encodedRedirectorUrl);
                    
                    // set virutal path context
                    url = System.IO.Path.Combine(ConfigurationManager.Environment.DefaultApplication.AdminUrl, url.TrimStart('/'));

                    HttpContext.Current.Response.Redirect(url);
                }
                else
                {
                    throw new Exception("Retrieve edit form url query failed.");
                }
            }
        }

        /// <summary>
        /// Builds a LINQ to SQL context on an unopened SqlClient connection. Only an XML
        /// configuration yields a value from the SQL data mapping, and that value is then used as a
        /// key in the ConnectionStrings section. An empty value falls back to the section's Default
        /// entry.
        /// </summary>
        public static DataContext GetDataContext()
        {
            var config = ComponentService.GetInstance<IConfigurationManager>();
            string connectionString = string.Empty;
            
            // we can't get the default sql connection string from a non xml config
            if (config is XmlConfigurationManager)
            {
                var sqlMapping = (XmlSqlDataMapping)GetDataMapping();
                connectionString = sqlMapping.GetConnectionString();
            }

            var connectionStringsSection = config.GetSection<ConnectionStringSection>("ConnectionStrings");
            connectionString = string.IsNullOrEmpty(connectionString) ? connectionStringsSection.Default : connectionStringsSection.GetConnectionString(connectionString);

            // The exception is raised when the resolved string is empty, whether a named key
            // matched nothing or there is no default.
            if (connectionString == string.Empty)
            {
                throw new Exception("Connection string not found in slam.config");
            }

            var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
            connection.ConnectionString = connectionString;
            return new DataContext(connection);
        }

        /// <summary>
        /// Starts from the configured default mapping and switches to the entry keyed by the
        /// current site collection's server-relative URL without its leading slash. Example:
        /// "/sites/hr" looks up "sites/hr". The root site gives "", so the default is kept. A
        /// SharePoint context must exist for the current HTTP request.
        /// </summary>
        public static DataMapping GetDataMapping()
        {
            var config = ComponentService.GetInstance<IConfigurationManager>();
            var dataMapping = config.DataMapping;
            var webUrl = SPContext.GetContext(HttpContext.Current).Site.ServerRelativeUrl.TrimStart('/');
            if (!string.IsNullOrEmpty(webUrl))
            {
                if (config.DataMappings.ContainsKey(webUrl))
                {
                    dataMapping = config.DataMappings[webUrl];
                }
            }

            return dataMapping;
        }

        public static string GetDataSchema()
        {
            var config = ComponentService.GetInstance<IConfigurationManager>();

            // we can't get the data schema from a non xml config
            if (config is XmlConfigurationManager)
            {
                var sqlMapping = (XmlSqlDataMapping)GetDataMapping();
                return sqlMapping.GetDataSchema();
            }
            else
            {
                // Query templates then get an empty schema part.
                return string.Empty;
            }
        }

        /// <summary>
        /// Example: "a'b" becomes "a''b" so the value cannot close the SQL string literal. Null
        /// passes through unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }

}
