/*
 * Handles deletion of content items, changing what happens on lists that use both moderation and
 * versioning. There, depending on the item's publishing status, it unpublishes the item, reverts
 * it to its live version, keeps it, or deletes it. The constructor reads the data schema and
 * default connection string and registers a parser for the ContentItem configuration section.
 * Delete later uses that section to check whether the item's type prevents deletion. Event
 * handlers are off while Delete runs, and it returns true only when ContentItemEvents.Delete is
 * called and reports success.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Slam.Configuration;
using Slam.Data;
using Slam.Events;
using Slam.Logging;
using SlamCms.SharePoint.Core;
using System.Threading;
using SlamCms.Data.Repositories;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    public class ContentItemListItemDeleter : ListItemDeleter
    {
        private IConfigurationManager _configuration;
        private Data.DataService _dataService;
        private IDataServices _dataServices;
        private string _dataSchema;
        private ILogger _logger;

        public ContentItemListItemDeleter(IDataServices dataServices, IConfigurationManager configuration, ILogger logger)
            : base(dataServices, configuration, logger)
        {
            _configuration = configuration;
            _dataServices = dataServices;
            _dataSchema = ((XmlSqlDataMapping)configuration.DataMapping).GetDataSchema();
            _dataService = new Data.DataService(configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default);
            _logger = logger;

            // The factory builds a ContentItemProfileSection only from an XDocument; any other
            // configuration source gives null.
            _configuration.RegisterSection("ContentItem", (config) =>
            {
                object section = null;
                if (config is System.Xml.Linq.XDocument)
                {
                    section = new ContentItemProfileSection((System.Xml.Linq.XDocument)config);
                }

                return section;
            });

        }


        public override bool Delete(SPListItem listItem)
        {
            bool result = false;

            EventUtility eventUtility = new EventUtility();
            eventUtility.DisableEventHandlers();

            SPList list = listItem.ParentList;

            // Lists without both moderation and versioning skip all status checks and delete
            // directly.
            if (list.EnableModeration && list.EnableVersioning)
            {
                // The status is recalculated first, and document libraries get a 500 ms pause
                // before it is read back.
                listItem.SetPublishingStatus();

                if (list.BaseTemplate == SPListTemplateType.DocumentLibrary)
                {
                    System.Threading.Thread.Sleep(500);
                }

                string status = listItem.GetPublishingStatus();

                // A published item in any status other than Live is treated as Modified, so it
                // goes down the revert path.
                if (listItem.HasPublishedVersion && status != ContentItemStatus.Live.Name)
                {
                    status = ContentItemStatus.Modified.Name;
                }

                string serverRelativeUrl = listItem.Web.Site.ServerRelativeUrl.TrimStart('/');
                var section = _configuration.GetSection<ContentItemProfileSection>("ContentItem");

                // The type lookup uses the site collection's server-relative path without its
                // leading slash, plus SlamItemContext.TypeName. It matters only for the
                // PreventDelete check.
                var itemType = section.GetContentItemConfiguredType(serverRelativeUrl, "", SlamItemContext.TypeName);


                // Live items are not removed. Their moderation status is set to Denied, the
                // current version is overwritten, the status is recalculated, and the data store
                // is updated.
                if (status == ContentItemStatus.Live.Name)
                {
                    listItem.Web.AllowUnsafeUpdates = true;
                    listItem.ModerationInformation.Status = SPModerationStatusType.Denied;
                    listItem.UpdateOverwriteVersion();
                    listItem.SetPublishingStatus();

                    ContentItemEvents.Update(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Update LI", true);

                }
                else if (status == ContentItemStatus.Modified.Name || status == ContentItemStatus.PendingApprovalModified.Name)
                {
                    // The editor is captured first and written back with SystemUpdate(false) after
                    // the restore and approval writes. AllowUnsafeUpdates is set again before each
                    // write.
                    SPFieldUserValue author = new SPFieldUserValue(listItem.Web, listItem[SPBuiltInFieldId.Editor].ToString());
                    listItem.Web.AllowUnsafeUpdates = true;
                    // The live version is restored and approved over the current one, which
                    // discards the unpublished changes.
                    listItem.Versions.RestoreByID(listItem.GetLiveVersionId());
                    listItem.Web.AllowUnsafeUpdates = true;
                    listItem.ModerationInformation.Status = SPModerationStatusType.Approved;
                    listItem.UpdateOverwriteVersion();
                    listItem.Web.AllowUnsafeUpdates = true;
                    listItem[SPBuiltInFieldId.Editor] = author;
                    listItem.SystemUpdate(false);

                    ContentItemEvents.Update(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Update LI", true);

                }
                else if (status == ContentItemStatus.Retired.Name && itemType.PreventDelete)
                {
                    //Do nothing
                }
                else
                {
                    //Delete Content Item
                    result = ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");


                }
            }
            else
            {
                result = ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");
            }

            eventUtility.EnableEventHandlers();

            // The result stays false on the unpublish and revert paths, and also when a retired
            // item is kept because its type has PreventDelete.
            return result;
        }
    }
}
