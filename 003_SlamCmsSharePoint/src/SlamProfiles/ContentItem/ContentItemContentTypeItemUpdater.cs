using System;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Data;
using Slam.Logging;
using Slam.Events;
using Slam.SharePoint;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// Custom Slam Content type event handler
    /// </summary>
    public class ContentItemContentTypeItemUpdater : Slam.Events.ContentTypeItemUpdater
    {
        /// <summary>
        /// The updater keeps the content database in step when a list item's content type changes,
        /// deleting rows filed under the old type before the final update files the item under the
        /// current one.
        /// </summary>
        private IConfigurationManager _configuration;
        private IDataServices _dataServices;
        private Data.DataService _dataService;
        private ILogger _logger;
        private string _dataSchema;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentTypeItemUpdater"/> class.
        /// </summary>
        /// <param name="dataServices">The data services.</param>
        /// <param name="configuration">The configuration.</param>
        public ContentItemContentTypeItemUpdater(IDataServices dataServices, IConfigurationManager configuration, ILogger logger)
            : base(dataServices, configuration, logger)
        {
            _configuration = configuration;
            _dataServices = dataServices;
            // The cast assumes the configured data mapping is an XmlSqlDataMapping; any other
            // mapping throws here at construction.
            _dataSchema = ((XmlSqlDataMapping)configuration.DataMapping).GetDataSchema();
            _dataService = new Data.DataService(configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default);
            _logger = logger;
            // Registers the ContentItem section so profile settings can be read from XML
            // configuration; anything that is not an XDocument yields null.
            _configuration.RegisterSection<object>("ContentItem", config => (config is XDocument) ? new ContentItemProfileSection((XDocument)config) : null);
        }

        /// <summary>
        /// Updates the item.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        public override bool Update(SPListItem listItem)
        {
            // Update runs the deletions for the previous content type first and the regular update
            // last, so the item ends up recorded only under its current type.
            SPList list = listItem.ParentList;

            // Publishing Status
            string oldPublishingStatus = SPListItemExtender.GetPublishingStatus(listItem);

            // get the Previous Content Type Id slam property; used to compare content type id before and after update
            string previousContentTypeId = Slam.SharePoint.SPListItemExtender.GetSlamPropertyValue(listItem, "PreviousContentTypeId");
            // Content type IDs are compared as strings, ignoring case.
            string newContentTypeId = listItem.ContentTypeId.ToString();

            // check is list has moderation and versioning
            bool hasModeration = list.EnableModeration && list.EnableVersioning;

            // check if the content type id before and after the update is different
            bool contentTypeChanged = !string.IsNullOrEmpty(previousContentTypeId) && list.ContentTypes.Cast<SPContentType>().Any(c => c.Id.ToString() == previousContentTypeId) && !previousContentTypeId.Equals(newContentTypeId, StringComparison.OrdinalIgnoreCase);

            // SlamItemContext.TypeName is shared state that later steps switch to the old type's
            // name for deletions; it is saved here so it can be restored before the final update.
            string currentTypeName = SlamItemContext.TypeName;

            // if the list has moderation and versioning, update the publishing status; other wise assume that the list is already published and set to Live
            if (hasModeration)
            {
                SPListItemExtender.SetPublishingStatus(listItem);

                // check if the list is a document library; if so, give it some time to update the publishing status
                if (list.BaseTemplate == SPListTemplateType.DocumentLibrary)
                {
                    // Document libraries are given half a second before the status is read back;
                    // removing the pause may read a status that has not yet settled.
                    System.Threading.Thread.Sleep(500);
                }

                // get the new publishing status
                string newPublishingStatus = SPListItemExtender.GetPublishingStatus(listItem);

                // check for live versions; if there is a published version and the live version ID is not 0, set the previous content type ID to that item version's content type ID
                if (newPublishingStatus.Equals(ContentItemStatus.Live.Name, StringComparison.OrdinalIgnoreCase) && listItem.HasPublishedVersion && SPListItemExtender.GetLiveVersionId(listItem) != 0)
                {
                    // For a live item the content type of the published version is the one the
                    // database holds, so it replaces the stored property as the basis for
                    // comparison.
                    previousContentTypeId = listItem.Versions.GetVersionFromID(SPListItemExtender.GetLiveVersionId(listItem))["ContentTypeId"].ToString();
                    contentTypeChanged = !string.IsNullOrEmpty(previousContentTypeId) && list.ContentTypes.Cast<SPContentType>().Any(c => c.Id.ToString() == previousContentTypeId) && !previousContentTypeId.Equals(newContentTypeId, StringComparison.OrdinalIgnoreCase);
                }

                // if the content type change is false but the new publishing status is Live but where old publishing status is Modified or Pending Approval Modified, delete the item from the CMS
                if (!contentTypeChanged && newPublishingStatus.Equals(ContentItemStatus.Live.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (oldPublishingStatus.Equals(ContentItemStatus.Modified.Name, StringComparison.OrdinalIgnoreCase) || oldPublishingStatus.Equals(ContentItemStatus.PendingApprovalModified.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        //  property is set so that the event handler can check when the item is being moved to other SLAM content type; this is also used in checking the content type id before the change
                        Slam.SharePoint.SPListItemExtender.SetSlamProperty(listItem, "PreviousContentTypeId", listItem.ContentTypeId.ToString());
                        // SystemUpdate(false) saves the property without creating a new version or
                        // changing the modified metadata, so the moderation state is not
                        // disturbed.
                        listItem.SystemUpdate(false);

                        // delete a ContentItemLive item containing the new content type ID; 
                        ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete CT");

                        // get the new publishing status
                        oldPublishingStatus = SPListItemExtender.GetPublishingStatus(listItem);
                    }
                }

                // if the content type change is true and and the new publishing status is Live
                // perform item deletions and publishing status update
                if (contentTypeChanged && newPublishingStatus.Equals(ContentItemStatus.Live.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // property is set so that the event handler can check when the item is being moved to other SLAM content type; this is also used in checking the content type id before the change
                    Slam.SharePoint.SPListItemExtender.SetSlamProperty(listItem, "PreviousContentTypeId", listItem.ContentTypeId.ToString());
                    listItem.SystemUpdate(false);

                    // delete the ContentItemLive item 
                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete CT");

                    // The SLAM ID field still contains the of the item being deleted from the CMS and we want to preserve it and use that ID to the new item in CMS for the new content type;
                    // re-assign the old SLAM ID to the SLAM ID field
                    listItem["SLAM ID"] = Convert.ToString(listItem.GetUniqueId()).Replace("-p", "");

                    // set the type name to the name of the content type prior to the change; this will delete the ContentItemRetired item of that content type
                    SlamItemContext.TypeName = list.ContentTypes[new SPContentTypeId(previousContentTypeId)].Parent.Name;
                    // The second delete runs under the old content type's name, so it removes rows
                    // stored under the previous type rather than the current one.
                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete CT");
                    // The type name is restored at once so that nothing after this point acts on
                    // the old type.
                    SlamItemContext.TypeName = currentTypeName;

                    // get publishing status
                    oldPublishingStatus = SPListItemExtender.GetPublishingStatus(listItem);
                }
                else if (contentTypeChanged && (newPublishingStatus.Equals(ContentItemStatus.New.Name, StringComparison.OrdinalIgnoreCase) || newPublishingStatus.Equals(ContentItemStatus.Modified.Name, StringComparison.OrdinalIgnoreCase) || newPublishingStatus.Equals(ContentItemStatus.PendingApprovalModified.Name, StringComparison.OrdinalIgnoreCase)) && (oldPublishingStatus.Equals(ContentItemStatus.New.Name, StringComparison.OrdinalIgnoreCase) || oldPublishingStatus.Equals(ContentItemStatus.Modified.Name, StringComparison.OrdinalIgnoreCase) || oldPublishingStatus.Equals(ContentItemStatus.PendingApprovalModified.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    // delete the item based on the old content type if there has been a change
                    SlamItemContext.TypeName = listItem.ParentList.ContentTypes[new SPContentTypeId(previousContentTypeId)].Parent.Name;

                    // Here only the rows for the old type are removed; TypeName is restored after
                    // the branch.
                    ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete CT");

                    // get publishing status
                    oldPublishingStatus = SPListItemExtender.GetPublishingStatus(listItem);
                }
            }
            else if (contentTypeChanged)
            {
                // if there had been an old content type id, and the new and old content type id are different, and the list is not publishable,
                // delete the item from Content Item Live and Content Item

                SlamItemContext.TypeName = listItem.ParentList.ContentTypes[new SPContentTypeId(previousContentTypeId)].Parent.Name;
                // property is set so that the event handler can check when the item is being moved to other SLAM content type; this is also used in checking the content type id before the change
                Slam.SharePoint.SPListItemExtender.SetSlamProperty(listItem, "PreviousContentTypeId", listItem.ContentTypeId.ToString());
                // The property is saved before the delete, so a later event sees the new content
                // type as the previous one and does not repeat this branch.
                listItem.SystemUpdate(false);

                ContentItemEvents.Delete(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Delete CT");
            }

            // Set type name to the proper one to update the ContentItem and ContentItemLive tables.
            SlamItemContext.TypeName = currentTypeName;

            // update the publishing status
            if (string.IsNullOrEmpty(oldPublishingStatus))
            {
                // An empty status means the item never had one set; it is initialised before the
                // update so the update sees a status.
                SPListItemExtender.SetPublishingStatus(listItem);
            }

            // The final flag passed to Update is true; its effect lies in
            // ContentItemEvents.Update.
            return ContentItemEvents.Update(listItem, _dataServices, _configuration, _logger, _dataService, _dataSchema, "Update CT", true);
        }
    }
}
