/*
 * Looks up a user's display name in a SQL database chosen by configuration. The constructor picks
 * a data mapping, preferring one keyed by the current site's server-relative URL, then resolves
 * the schema and the connection string. GetUserName opens a fresh DataContext on each call and
 * runs a parameterised query against that schema.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Data.Linq;
using Slam.Configuration;
using Microsoft.SharePoint;
using System.Web;
using Slam;

namespace SlamCms.SharePoint.Publishing.Services
{
    public class UserService
    {
        #region Private
        private string _dataSchema;
        private string _connectionString;
        private DataMapping _currentDataMapping;
        private IConfigurationManager _configuration;

        private string GetUserNameQuery
        {
            get
            {
                // The doubled braces survive string.Format as {0}, which DataContext.ExecuteQuery
                // then binds to the username argument; with schema dbo the text becomes select
                // Name from [dbo].[User] where UserName like '%' + {0}, matching user names that
                // end with the given value.
                return "select Name from [{0}].[User] where UserName like '%' + {{0}} ";
            }
        }
        #endregion

        #region Constructor
        public UserService()
        {
            _configuration = ComponentService.GetInstance<IConfigurationManager>();
            _currentDataMapping = _configuration.DataMapping;

            //Get the Site and Content Management Website for the UI User; pull relevant settings
            string strWebAppUrl = SPContext.GetContext(HttpContext.Current).Site.ServerRelativeUrl.TrimStart('/');
            // The leading slash is trimmed, so a site at /sites/cms looks up key sites/cms; the
            // root site gives an empty string and keeps the default mapping.
            if (!string.IsNullOrEmpty(strWebAppUrl) && _configuration.DataMappings.ContainsKey(strWebAppUrl))
            {
                _currentDataMapping = _configuration.DataMappings[strWebAppUrl];
            }

            // The schema and the connection string name are read only from an XML SQL mapping;
            // otherwise both stay null.
            if (_configuration is XmlConfigurationManager)
            {
                _dataSchema = ((XmlSqlDataMapping)_currentDataMapping).GetDataSchema();
                _connectionString = ((XmlSqlDataMapping)_currentDataMapping).GetConnectionString();
            }

            //Fallback to default
            ConnectionStringSection connectionStrings = _configuration.GetSection<ConnectionStringSection>("ConnectionStrings");
            // A value taken from the mapping is treated as a name and resolved through the
            // ConnectionStrings section; with none, the section's default is used.
            if (string.IsNullOrEmpty(_connectionString))
            { 
                _connectionString = connectionStrings.Default;
            }
            else
            {
                //Use defined connection string name
                _connectionString = connectionStrings.GetConnectionString(_connectionString);
            }
        }
        #endregion

        public string GetUserName(string username)
        {
            var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
            connection.ConnectionString = _connectionString;
            DataContext _dataContext = new DataContext(connection);

            // Only the first returned name is used; when no row matches, the result is No Name.
            return _dataContext.ExecuteQuery<string>(string.Format(GetUserNameQuery, _dataSchema), username).FirstOrDefault() ?? "No Name";
        } 
    }
}
