/*
 * Creates SharePoint list items for the ContentItem profile. The constructor derives the data
 * schema, builds a database service from the default connection string and registers a ContentItem
 * configuration section. Create then passes the item and these shared services to
 * ContentItemEvents.Create.
 */
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using Slam.Data;
using Slam.Events;
using Slam.Logging;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Data;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    public class ContentItemListItemCreator: ListItemCreator
    {
        IConfigurationManager _configuration;
        DataService _dataService;
        IDataServices _dataServices;
        string _dataSchema;
        ILogger _logger;

        public ContentItemListItemCreator(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger)
        {
            _configuration = configuration;
            // The cast throws if the configured data mapping is not an XmlSqlDataMapping.
            _dataSchema = ((XmlSqlDataMapping)configuration.DataMapping).GetDataSchema();
            _dataService = new DataService(configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default);
            _logger = logger;
            _dataServices = dataServices;

            // The factory builds the section only from an XDocument; any other config yields null.
            _configuration.RegisterSection("ContentItem", delegate(object config)
            {
                object section = null;

                if (config is System.Xml.Linq.XDocument)
                {
                    section = new ContentItemProfileSection((System.Xml.Linq.XDocument)config);
                }

                return section;
            });
        }

        public override bool Create(Microsoft.SharePoint.SPListItem listItem)
        {
            // Returns the result of ContentItemEvents.Create as is, supplying the services
            // prepared in the constructor.
            return ContentItemEvents.Create(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Create LI");
        }
    }
}
