using System;
using System.Linq;
using SlamCms.SharePoint.Data;
using System.Data.Entity.Core.Objects;
using Slam.SharePoint;

namespace SlamCms.SharePoint.Tagging.Services
{
	/// <summary>
	/// Resolves the data mapping and Entity Framework connection for the current site, and creates
	/// the user table on first use.
	/// </summary>
	public class TaggingServices
	{
		#region Fields (4) 

		private string _connectionString = null;
		private Slam.Configuration.DataMapping _currentDataMapping = null;
		private string _dataSchema = null;
		/// <summary>
		/// Static, so once the table is seen or created no later instance in the process queries
		/// for it again.
		/// </summary>
		private static bool _userTableExists = false;

		#endregion Fields 

		#region Properties (5) 

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		protected string ConnectionString
		{
			get
			{
				return _connectionString; 
			}
		}	
		
		/// <summary>
		/// Gets the current data mapping.
		/// </summary>
		/// <value>The current data mapping.</value>
		protected Slam.Configuration.DataMapping CurrentDataMapping
		{
			get
			{
				return _currentDataMapping;
			}
		}
        
        protected string DataSchema
		{
			get
			{
				return _dataSchema;
			}
		}
                
		
		protected string ModelName
		{
			get
			{
				return "Data.SlamCms"; 
			}
		}

		protected string TagsEntitySetName
		{
			get
			{
				return "Tags";
			}
		}
		#endregion Properties 

		#region Constructors (1) 

		public TaggingServices()
		{
			Slam.Configuration.IConfigurationManager mgr = Slam.ComponentService.GetInstance<Slam.Configuration.IConfigurationManager>();

			_currentDataMapping = mgr.DataMapping;
			
			// Server-relative URL without the leading slash, e.g. "/sites/news" becomes
			// "sites/news", which is the key form used for per-site data mappings; the root site
			// gives an empty string and keeps the default mapping.
			string absoluteUrl = Microsoft.SharePoint.SPContext.GetContext(System.Web.HttpContext.Current).Site.ServerRelativeUrl.TrimStart('/');

			if (!string.IsNullOrEmpty(absoluteUrl) && mgr.DataMappings.ContainsKey(absoluteUrl))
            {
                _currentDataMapping = mgr.DataMappings[absoluteUrl];
            }

            // Only the XML configuration manager supplies a schema and a named connection;
            // otherwise the schema stays null.
            if (mgr is Slam.Configuration.XmlConfigurationManager)
            {
                _dataSchema = ((Slam.Configuration.XmlSqlDataMapping)_currentDataMapping).GetDataSchema();
                _connectionString = ((Slam.Configuration.XmlSqlDataMapping)_currentDataMapping).GetConnectionString();
            }

			// An empty value falls back to the default connection; a non-empty one is a name
			// looked up in the ConnectionStrings section.
			if (string.IsNullOrEmpty(_connectionString))
			{
				_connectionString = mgr.GetSection<Slam.Configuration.ConnectionStringSection>("ConnectionStrings").Default;
			}
			else
			{
				_connectionString = mgr.GetSection<Slam.Configuration.ConnectionStringSection>("ConnectionStrings").GetConnectionString(_connectionString);
			}
			
			System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder entBuilder = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder();

			entBuilder.Provider = "System.Data.SqlClient";

			// For example "Server=x;Database=y;" becomes "Server=x;Database=y;Persist Security
			// Info=True;".
			if (!_connectionString.Contains("Persist Security Info"))
			{
				_connectionString = _connectionString.TrimEnd(';') + ";Persist Security Info=True;";
			}

			entBuilder.ProviderConnectionString = _connectionString;
			// Metadata points at the embedded csdl, ssdl and msl resources named after ModelName.
			entBuilder.Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", ModelName);

			// From here on the field holds the full entity connection string, not the provider
			// one.
			_connectionString = entBuilder.ToString();

			EnsureTaggingTablesExist();
		}
		#endregion Constructors

		

		/// <summary>
		/// Ensures the tagging tables exist.
		/// </summary>
		private void EnsureTaggingTablesExist()
		{
			// check that the User table is setup in the database
			Entities data = new Entities(_connectionString);
			
			// Only check if the user table exists once as there has already been some setup correctly
			// This code will remain here until a later date to aid in automated setting up of sites

            if (!_userTableExists)
			{
			   // The user table is looked up in the mapping's schema.
			   var tableExists = data.ExecuteStoreQuery<int>(string.Format(Data.Queries.VerifyTableExists,     _dataSchema, "User")).FirstOrDefault();
			
			   _userTableExists = tableExists > 0;
			}

			if (!_userTableExists)
			{
				data.ExecuteStoreCommand(string.Format(Data.Queries.CreateUserTable, _dataSchema + "."));
				_userTableExists = true; 

			}
		}
	
		/// <summary>
		/// Get the scope fo the current list item
		/// ie Atricle, Press Release, Event
		/// </summary>
		public string GetScopeForListItem(Microsoft.SharePoint.SPListItem listItem)
		{
			Slam.Configuration.ConfiguredType config = listItem.GetSlamConfiguredType();
			string scope = this.CurrentDataMapping.GetTypeAttribute(config.Id, config.Name, "ContentItemType");
            if (string.IsNullOrEmpty(scope))
                scope = config.Name;
			return scope;
		}
	}
}
