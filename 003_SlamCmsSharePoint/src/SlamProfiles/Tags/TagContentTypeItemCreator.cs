/*
 * Creates a tag list item through the base creator. When that succeeds inside an HTTP request, it
 * reads the `parent`, `category` and `tree` query-string values and records the tag's position in
 * a tag hierarchy. It does this through an Entity Framework context built from the current site's
 * data mapping and connection string. With a matched parent, it opens a slot by shifting later
 * sort orders in the tree. Otherwise it renumbers the whole tree. After writing a position it
 * invalidates the tag cache.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using Slam.Data;
using Slam.Events;
using Slam.Logging;
using Slam.SharePoint;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.Data;

namespace SlamCms.SharePoint.SlamProfiles.Tags
{
    public class TagContentTypeItemCreator : ContentTypeItemCreator
    {
        /// <summary>
        /// Used both to build the metadata resource paths and as the model whose store schema is
        /// set on the context.
        /// </summary>
        private const string ModelName = "Data.SlamCms";
        private IConfigurationManager _configuration;
        /// <summary>
        /// Starts from the default mapping's schema. It is replaced per request when the
        /// configuration is an `XmlConfigurationManager`.
        /// </summary>
        private string _dataSchema;
        private ILogger _logger;

        public TagContentTypeItemCreator(
            IDataServices dataServices, IConfigurationManager configuration, ILogger logger)
            : base(dataServices, configuration, logger)
        {
            this._configuration = configuration;
            // The cast requires the default mapping to be an `XmlSqlDataMapping`. Any other type
            // throws here, at construction.
            this._dataSchema = ((XmlSqlDataMapping)configuration.DataMapping).GetDataSchema();
            this._logger = logger;
        }

        /// <summary>
        /// If `base.Create` throws, the result is false. An exception after the base succeeds is
        /// logged and swallowed, and true is still returned.
        /// </summary>
        public override bool Create(SPListItem listItem)
        {
            bool success = false;

            try
            {
                success = base.Create(listItem);

                // Without an HTTP context, for example outside a web request, only the base create
                // runs.
                if (success && HttpContext.Current != null)
                { //Check hierarchy details and add as necessary
                    int parentPositionId = 0;
                    string tagCategoryId = "";
                    string tagTreeId = "";

                    if (HttpContext.Current.Request.QueryString["parent"] != null)
                    {
                        // A missing or non-numeric `parent` leaves 0, which the code treats as a
                        // root position.
                        int.TryParse(HttpContext.Current.Request.QueryString["parent"], out parentPositionId);
                    }

                    if (HttpContext.Current.Request.QueryString["category"] != null)
                    {
                        tagCategoryId = HttpContext.Current.Request.QueryString["category"];
                    }

                    if (HttpContext.Current.Request.QueryString["tree"] != null)
                    {
                        tagTreeId = HttpContext.Current.Request.QueryString["tree"];
                    }

                    // Without a category value, no hierarchy work is done.
                    if (!string.IsNullOrEmpty(tagCategoryId))
                    {
                        string connectionString = "";
                        DataMapping dataMapping = _configuration.DataMapping;

                        string site = SPContext.GetContext(HttpContext.Current).Site.ServerRelativeUrl.TrimStart('/');
                        // The key is the site's server-relative URL without its leading slash. The
                        // root site gives an empty key and keeps the default mapping.
                        if (!string.IsNullOrEmpty(site) && _configuration.DataMappings.ContainsKey(site))
                        {
                            dataMapping = _configuration.DataMappings[site];
                        }

                        if (_configuration is XmlConfigurationManager)
                        {
                            this._dataSchema = ((XmlSqlDataMapping)dataMapping).GetDataSchema();
                            connectionString = ((XmlSqlDataMapping)dataMapping).GetConnectionString();
                        }

                        // An empty value means the default connection. Otherwise the mapping's
                        // value is a name resolved through the ConnectionStrings section.
                        if (string.IsNullOrEmpty(connectionString))
                        {
                            connectionString = _configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default;
                        }
                        else
                        {
                            connectionString = _configuration.GetSection<ConnectionStringSection>("ConnectionStrings").GetConnectionString(connectionString);
                        }

                        EntityConnectionStringBuilder sb = new EntityConnectionStringBuilder();
                        sb.Provider = "System.Data.SqlClient";
                        // Ensures `Persist Security Info=True`, so ADO.NET keeps the password in
                        // the connection string after the connection opens.
                        if (!connectionString.Contains("Persist Security Info"))
                        {
                            connectionString = connectionString.TrimEnd(';') + ";Persist Security Info=True;";
                        }
                        sb.ProviderConnectionString = connectionString;
                        sb.Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", ModelName);

                        connectionString = sb.ToString();

                        Entities entities = new Entities(connectionString);
                        entities.SetStoreSchema(ModelName, this._dataSchema);

                        // Tag rows are matched to the list item by its unique id as a string.
                        string tagId = Convert.ToString(listItem.GetUniqueId());

                        Tag tag = entities.Tags.Where(t => t.TagID.Equals(tagId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        TagCategory tagCategory = entities.TagCategories.Where(tc => tc.TagCategoryID.Equals(tagCategoryId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        TagTree tagTree = entities.TagTrees.Where(tt => tt.TagTreeID.Equals(tagTreeId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        // A missing category does not stop the insert; the position is saved with
                        // a null category. A missing tag or tree does.
                        if (tag != null && !string.IsNullOrEmpty(tag.TagID) && tagTree != null)
                        {
                            //Execute actual updates
                            bool newKeyFound = false;

                            TagHierarchyPosition position = new TagHierarchyPosition();
                            position.ParentPositionID = parentPositionId > 0 ? (int?)parentPositionId : null;
                            position.Tag = tag;
                            position.TagCategory = tagCategory;
                            position.TagTree = tagTree;

                            if (parentPositionId > 0)
                            {
                                var matchedParentPosition = entities.TagHierarchyPositions.Where(p => p.PositionID == parentPositionId).FirstOrDefault();
                                if (matchedParentPosition != null && matchedParentPosition.PositionID > 0)
                                {
                                    // This puts the new position directly after its parent. For
                                    // example, with the parent at 5, the new position gets 6, and
                                    // existing tree positions at 6 and 7 move to 7 and 8. The new
                                    // position is not yet added, so it is not shifted.
                                    position.SortOrder = matchedParentPosition.SortOrder + 1;

                                    var ahead = entities.TagHierarchyPositions.Where(hierarchyPosition => hierarchyPosition.TagTree.TagTreeID == tagTreeId && hierarchyPosition.SortOrder > matchedParentPosition.SortOrder);

                                    foreach (var item in ahead.OrderBy(hierarchyPosition => hierarchyPosition.SortOrder))
                                    {
                                        item.SortOrder += 1;
                                    }

                                    // Only this path skips the full renumbering below. An
                                    // unmatched parent id falls through to renumbering.
                                    newKeyFound = true;
                                }
                            }
                            else
                            {
                                position.SortOrder = 0;
                            }

                            entities.AddToTagHierarchyPositions(position);
                            // Persists the new position together with any shifted sort orders.
                            entities.SaveChanges(true);

                            if (!newKeyFound)
                            {
                                //Reset SortOrder for the tree where needed
                                var items = entities.TagHierarchyPositions.Include("TagCategory").OrderBy(hierarchyPosition => hierarchyPosition.TagCategory.DisplayOrder).ThenBy(hierarchyPosition => hierarchyPosition.SortOrder).Where(hierarchyPosition => hierarchyPosition.TagTree.TagTreeID == tagTreeId);

                                int count = 1;

                                // Assigns 1..n in that order. For example, sort orders 0, 2, 2, 7
                                // in one category become 1, 2, 3, 4.
                                foreach (var item in items)
                                {
                                    item.SortOrder = count;
                                    count++;
                                }

                                // A second save is needed because the renumbering happens after
                                // the insert was committed.
                                entities.SaveChanges(true);
                            }

                            /*after passing content creation logic, invalidate cache keys*/
                            SlamCmsContext.Data.Cache.InvalidateTags();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so a failed hierarchy update leaves the tag
                // item created.
                _logger.LogMessage("Exception", ex.ToString());
            }

            return success;
        }
    }
}
