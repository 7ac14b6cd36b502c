/*
 * Keeps the stored data of a list item in line with its content type and publishing state before
 * running the normal content-item update. It finds out whether the type changed from the saved
 * PreviousContentTypeId property or, when an item goes live, from the live version. On a change it
 * deletes the data held under the old type. SlamItemContext.TypeName is shared state that is
 * switched to the old type's parent name so each delete targets that type, and it is restored
 * before ContentItemEvents.Update runs under the current type.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Slam.SharePoint;
using Slam.Configuration;
using Slam.Data;
using Slam.Logging;
using SlamCms.Configuration;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Data;
using Slam.Events;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    public class ContentItemListItemUpdater : ListItemUpdater
    {
        IConfigurationManager _configuration;
        DataService _dataService;
        IDataServices _dataServices;
        ILogger _logger;
        string _dataSchema;

        public ContentItemListItemUpdater(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger)
        {
            _configuration = configuration;
            _dataServices = dataServices;
            // The data mapping must be an XmlSqlDataMapping; any other mapping type makes this
            // cast throw.
            _dataSchema = ((XmlSqlDataMapping)configuration.DataMapping).GetDataSchema();

            _dataService = new DataService(configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default);
            _logger = logger;

            // Registers a factory for the "ContentItem" section; it builds a
            // ContentItemProfileSection only from an XDocument and returns null for any other
            // config object.
            configuration.RegisterSection("ContentItem", (config) =>
            {
                object configSec = null;
                if (config is XDocument)
                {
                    configSec = new ContentItemProfileSection((XDocument)config);
                }
                return configSec;
            });
        }

        /// <summary>
        /// Returns the result of ContentItemEvents.Update, after any deletes needed for a type
        /// change or a move back to live.
        /// </summary>
        public override bool Update(SPListItem listItem)
        {
            SPList parentList = listItem.ParentList;
            string publishingStatus = listItem.GetPublishingStatus();
            string previousContentTypeId = listItem.GetSlamPropertyValue("PreviousContentTypeId");
            string currentContentTypeId = listItem.ContentTypeId.ToString();
            // Lists that use both content approval and versioning take the publishing branch; all
            // other lists only handle type changes.
            bool isBeingPublished = parentList.EnableModeration && parentList.EnableVersioning;

            string slamType = SlamItemContext.TypeName;

            // Counts as a change only when a previous type was saved, that type is still in the
            // list, and it differs ignoring case; e.g. saved 0x0100A, now 0x0100B, with 0x0100A
            // still on the list, gives true.
            bool contentTypeChanged = (!string.IsNullOrEmpty(previousContentTypeId)) && parentList.ContentTypes.Cast<SPContentType>().Any(c => c.Id.ToString() == previousContentTypeId) && (!previousContentTypeId.Equals(currentContentTypeId, StringComparison.OrdinalIgnoreCase));

            if (isBeingPublished)
            {
                listItem.SetPublishingStatus();

                // Document libraries get a 500 ms pause before the status is read back.
                if (parentList.BaseTemplate == SPListTemplateType.DocumentLibrary)
                {
                    System.Threading.Thread.Sleep(500);
                }

                string newPublishingStatus = listItem.GetPublishingStatus();

                // For an item that is going live with a published version, the live version's
                // content type replaces the saved one, and the check no longer requires that type
                // to still be on the list.
                if (newPublishingStatus.Equals(ContentItemStatus.Live.Name, StringComparison.OrdinalIgnoreCase) && listItem.HasPublishedVersion && listItem.GetLiveVersionId() != 0)
                {
                    previousContentTypeId = listItem.Versions.GetVersionFromID(listItem.GetLiveVersionId())["ContentTypeId"].ToString();
                    contentTypeChanged = !string.IsNullOrEmpty(previousContentTypeId) && !previousContentTypeId.Equals(currentContentTypeId, StringComparison.OrdinalIgnoreCase);
                }

                // Same type going live from Modified or PendingApprovalModified: the current type
                // is recorded and the old data is deleted before the update below writes the live
                // data.
                if (!contentTypeChanged && newPublishingStatus.Equals(ContentItemStatus.Live.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (publishingStatus.Equals(ContentItemStatus.Modified.Name, StringComparison.OrdinalIgnoreCase) || publishingStatus.Equals(ContentItemStatus.PendingApprovalModified.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        listItem.SetSlamProperty("PreviousContentTypeId", listItem.ContentTypeId.ToString());
                        // SystemUpdate(false) saves the property without creating a new version.
                        listItem.SystemUpdate(false);
                        ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");
                        publishingStatus = listItem.GetPublishingStatus();
                    }
                }

                // Type changed and item going live: data is deleted once under the current type
                // name and again under the old type, so neither copy remains.
                if (contentTypeChanged && newPublishingStatus.Equals(ContentItemStatus.Live.Name, StringComparison.OrdinalIgnoreCase))
                {
                    listItem.SetSlamProperty("PreviousContentTypeId", listItem.ContentTypeId.ToString());
                    listItem.SystemUpdate(false);

                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");

                    // The SLAM ID is set from the unique ID with every "-p" removed; e.g. "abc-p"
                    // becomes "abc".
                    listItem["SLAM ID"] = Regex.Replace(Convert.ToString(listItem.GetUniqueId()), "-p", "");

                    SlamItemContext.TypeName = parentList.ContentTypes[new SPContentTypeId(previousContentTypeId)].Parent.Name;

                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");

                    // Updating will cause an update of the newest content type!!! That's why Delete (draft) with the old type is called.
                    // Updating will not be done here! 

                    SlamItemContext.TypeName = slamType;
                    // The type name is restored before the status is re-read.
                    publishingStatus = listItem.GetPublishingStatus();
                }
                else if (contentTypeChanged && (newPublishingStatus.Equals(ContentItemStatus.New.Name, StringComparison.OrdinalIgnoreCase) || newPublishingStatus.Equals(ContentItemStatus.Modified.Name, StringComparison.OrdinalIgnoreCase) || newPublishingStatus.Equals(ContentItemStatus.PendingApprovalModified.Name, StringComparison.OrdinalIgnoreCase)) && (publishingStatus.Equals(ContentItemStatus.New.Name, StringComparison.OrdinalIgnoreCase) || publishingStatus.Equals(ContentItemStatus.Modified.Name, StringComparison.OrdinalIgnoreCase) || publishingStatus.Equals(ContentItemStatus.PendingApprovalModified.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    // updates with newest type, so old type must be used!
                    SlamItemContext.TypeName = parentList.ContentTypes[new SPContentTypeId(previousContentTypeId)].Parent.Name;

                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");

                    // Updating will cause an update of the newest content type!!! That's why Delete (draft) with the old type is called.
                    // Updating will not be done here! 

                    publishingStatus = listItem.GetPublishingStatus();
                }
            }
            else
            {
                // Lists without approval and versioning: on a type change the new type is recorded
                // and the old type's data is deleted.
                if (contentTypeChanged)
                {
                    SlamItemContext.TypeName = parentList.ContentTypes[new SPContentTypeId(previousContentTypeId)].Parent.Name;

                    listItem.SetSlamProperty("PreviousContentTypeId", listItem.ContentTypeId.ToString());
                    listItem.SystemUpdate(false);

                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete LI");
                }
            }

            // Restored on every path, so the update below always uses the type name the method
            // started with.
            SlamItemContext.TypeName = slamType;


            // An item with no status yet gets one before it is written.
            if (String.IsNullOrEmpty(publishingStatus))
            {
                listItem.SetPublishingStatus();
            }

            return ContentItemEvents.Update(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Update LI", true);
        }
    }
}
