/*
 * A WCF web service lets a tree editor read and change a tag hierarchy held in a SQL database
 * through Entity Framework, and keeps the SharePoint "Tags" and "Tag Categories" lists in step
 * with it. Each operation builds a new Entities context from a connection string and schema that
 * are resolved lazily from the configuration for the current site. Tree nodes travel as
 * DynaTreeNode objects whose key joins IDs with '|'. A category key is "listItemId|categoryId" and
 * a tag key is "listItemId|positionId|tagId|categoryId", and the operations tell them apart by
 * segment count. GetTagTree and MoveTagHierarchyPosition fill instance lists that their recursive
 * helpers read or add to, and every writing operation ends by invalidating the tag cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.Data;
using SlamCms.SharePoint.Tagging.WebParts;
using Slam;
using Slam.Configuration;
using Microsoft.SharePoint.Client.Services;

namespace SlamCms.SharePoint.Tagging
{
    /// <summary>
    /// ASP.NET compatibility is required because every operation reaches SharePoint through
    /// HttpContext.Current, which is only populated in that mode.
    /// </summary>
    [ServiceContract(Namespace = "")]
    [BasicHttpBindingServiceMetadataExchangeEndpoint]
    [ServiceBehavior(IncludeExceptionDetailInFaults = false)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class TagTreeManagerService
    {
        /// <summary>
        /// Used both in the entity metadata resource paths and as the model name passed to
        /// SetStoreSchema.
        /// </summary>
        private const string ModelName = "Data.SlamCms";
        /// <summary>
        /// Starts null and, after LoadConnectionConfiguration, holds a full entity connection
        /// string rather than a plain SQL one.
        /// </summary>
        private string _connectionString = null;
        private string _dataSchema = null;
        /// <summary>
        /// Filled by GetTagTree with every position of one tree so that GetChildren can build all
        /// levels in memory without further queries; GetChildren relies on it being set first.
        /// </summary>
        private List<TagHierarchyPosition> _allTagHierarchyPositions = null;

        /// <summary>
        /// The site mapping is keyed by the site's server-relative URL without its leading slash,
        /// so "/sites/hr" looks up "sites/hr". The root site "/" trims to an empty string and keeps
        /// the default mapping.
        /// </summary>
        private void LoadConnectionConfiguration()
        {
            var configurationManager = ComponentService.GetInstance<IConfigurationManager>();

            DataMapping dataMapping = configurationManager.DataMapping;
            var currentSiteRelativePath = SPContext.GetContext(HttpContext.Current).Site.ServerRelativeUrl.TrimStart('/');
            if (!string.IsNullOrEmpty(currentSiteRelativePath))
            {
                if (configurationManager.DataMappings.ContainsKey(currentSiteRelativePath))
                {
                    dataMapping = configurationManager.DataMappings[currentSiteRelativePath];
                }
            }
            // Only the XML configuration supplies a connection name and schema; otherwise
            // _dataSchema stays null and _connectionString is empty, so the default connection
            // string is used.
            if (configurationManager is XmlConfigurationManager)
            {
                _connectionString = ((XmlSqlDataMapping)dataMapping).GetConnectionString();
                _dataSchema = ((XmlSqlDataMapping)dataMapping).GetDataSchema();
            }

            if (String.IsNullOrEmpty(_connectionString))
            {
                // No name came from the mapping, so the section's default connection string is
                // used as is.
                _connectionString = configurationManager.GetSection<ConnectionStringSection>("ConnectionStrings").Default;
            }
            else
            {
                // Here _connectionString still holds a connection name from the mapping, which is
                // swapped for the real string of that name.
                _connectionString = configurationManager.GetSection<ConnectionStringSection>("ConnectionStrings").GetConnectionString(_connectionString);
            }
            var connBuilder = new EntityConnectionStringBuilder();
            connBuilder.Provider = "System.Data.SqlClient";
            if (!_connectionString.Contains("Persist Security Info"))
            {
                // Trimming trailing semicolons first avoids a doubled separator, so
                // "Server=a;Database=b;" becomes "Server=a;Database=b;Persist Security
                // Info=True;".
                _connectionString = _connectionString.TrimEnd(new[] { ';' }) + ";Persist Security Info=True;";
            }
            connBuilder.ProviderConnectionString = _connectionString;
            connBuilder.Metadata = String.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", ModelName);
            // From here on the field holds the wrapped entity connection string that the Entities
            // constructor expects.
            _connectionString = connBuilder.ToString();
        }

        /// <summary>
        /// Lazy: configuration is loaded only when no connection string is cached yet.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                if (String.IsNullOrEmpty(_connectionString))
                {
                    LoadConnectionConfiguration();
                }
                return _connectionString;
            }
        }

        /// <summary>
        /// An empty schema also triggers a load, which refreshes the connection string as a side
        /// effect.
        /// </summary>
        private string DataSchema
        {
            get
            {
                if (String.IsNullOrEmpty(_dataSchema))
                {
                    LoadConnectionConfiguration();
                }
                return _dataSchema;
            }
        }

        /// <summary>
        /// Removes a tag everywhere: its hierarchy positions with their subtrees, its database row,
        /// and its SharePoint list item. Nothing happens if the user lacks delete rights on the
        /// "Tags" list.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "DeleteTag?key={key}", BodyStyle = WebMessageBodyStyle.Bare)]
        public void DeleteTag(string key)
        {
            var webContext = SPControl.GetContextWeb(HttpContext.Current);
            var tagListWeb = webContext.Lists["Tags"];

            if (tagListWeb.DoesUserHavePermissions(SPBasePermissions.DeleteListItems))
            {
                // A key such as "12|45|abc|cat1" gives list item 12 and tag "abc". Any key without
                // four segments leaves tagId empty and tagListId 0.
                var tagParts = key.Split('|');
                var tagId = "";
                var tagListId = 0;
                if (tagParts.Length == 4)
                {
                    tagId = tagParts[2];
                    tagListId = int.Parse(tagParts[0]);
                }

                var tagContext = new Entities(ConnectionString);
                tagContext.SetStoreSchema(ModelName, DataSchema);

                // Each position using the tag is removed with all its descendants through
                // DeleteTagHierarchyPosition, which works in its own context and saves as it goes.
                IQueryable<TagHierarchyPosition> positions = tagContext.TagHierarchyPositions.Where(p => p.Tag != null && p.Tag.TagID == tagId);
                foreach (var position in positions)
                {
                    DeleteTagHierarchyPosition(position.PositionID);
                }

                try
                {
                    // Failures of the raw delete are swallowed, so the SharePoint item is still
                    // removed and the cache is still cleared.
                    ObjectContextExtension.ExecuteStoreCommand(tagContext, "delete from Tag where TagID = {0}", tagId);
                }
                catch { }
                
                // SharePoint rejects writes made during a GET request unless unsafe updates are
                // allowed on the web.
                webContext.AllowUnsafeUpdates = true;
                tagListWeb.Items.DeleteItemById(tagListId);
                SlamCmsContext.Data.Cache.InvalidateTags();
            }

            return;
        }

        /// <summary>
        /// Depth-first removal with a new context per call. Children are deleted and saved before
        /// their parent, so for a chain 1→2→3 the rows go in the order 3, 2, 1 and no saved row
        /// points at a parent that is already gone.
        /// </summary>
        private void DeleteTagHierarchyPosition(int positionId)
        {
            var positionContext = new Entities(ConnectionString);
            positionContext.SetStoreSchema(ModelName, DataSchema);

            var childPositions = positionContext.TagHierarchyPositions.Where(p => p.ParentPositionID == positionId);
            foreach (var childPosition in childPositions)
            {
                DeleteTagHierarchyPosition(childPosition.PositionID);
            }

            var position = positionContext.TagHierarchyPositions.Where(p => p.PositionID == positionId).FirstOrDefault();
            positionContext.DeleteObject(position);
            positionContext.SaveChanges(true);
        }

        /// <summary>
        /// Removes a category: every hierarchy position in it, across all tag trees, then the
        /// category row, then its SharePoint list item. A key must look like "5|catA"; any other
        /// shape leaves the category id empty and the list item id 0.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "DeleteTagCategory?key={key}", BodyStyle = WebMessageBodyStyle.Bare)]
        public void DeleteTagCategory(string key)
        {
            var webContext = SPControl.GetContextWeb(HttpContext.Current);
            var tagCategoryListWeb = webContext.Lists["Tag Categories"];

            if (tagCategoryListWeb.DoesUserHavePermissions(SPBasePermissions.DeleteListItems))
            {
                var tagCategoryParts = key.Split('|');
                var tagCategoryId = "";
                var tagCategoryListId = 0;
                if (tagCategoryParts.Length == 2)
                {
                    tagCategoryId = tagCategoryParts[1];
                    tagCategoryListId = int.Parse(tagCategoryParts[0]);
                }

                var tagCategoryContext = new Entities(ConnectionString);
                tagCategoryContext.SetStoreSchema(ModelName, DataSchema);

                // Matches by category alone, so positions in every tag tree are affected and no
                // recursion is needed.
                IQueryable<TagHierarchyPosition> positions = tagCategoryContext.TagHierarchyPositions.Where(p => p.TagCategory.TagCategoryID == tagCategoryId);
                foreach (var position in positions)
                {
                    tagCategoryContext.DeleteObject(position);
                }
                // The positions are saved as deleted before the category row is removed, so
                // nothing still references it at that point.
                tagCategoryContext.SaveChanges(true);

                var tagCategory = tagCategoryContext.TagCategories.Where(t => t.TagCategoryID == tagCategoryId).FirstOrDefault();
                tagCategoryContext.DeleteObject(tagCategory);
                tagCategoryContext.SaveChanges(true);

                webContext.AllowUnsafeUpdates = true;
                tagCategoryListWeb.Items.DeleteItemById(tagCategoryListId);
                SlamCmsContext.Data.Cache.InvalidateTags();
            }

            return;
        }

        /// <summary>
        /// Returns every category as a collapsed folder ordered by DisplayOrder, each holding the
        /// tagged positions of the requested tree nested by parent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetTagTree?tagTreeId={tagTreeId}", BodyStyle = WebMessageBodyStyle.Bare)]
        public List<DynaTreeNode> GetTagTree(string tagTreeId)
        {
            var tagContext = new Entities(ConnectionString);
            tagContext.SetStoreSchema(ModelName, DataSchema);


            // All categories are loaded and then sorted and projected in memory; categories are
            // not filtered by tree.
            IEnumerable<DynaTreeNode> categoryNodes = (from cat in tagContext.TagCategories.AsEnumerable() orderby cat.DisplayOrder select new DynaTreeNode { title = cat.Title, key = cat.ListRelativeID.ToString() + "|" + cat.TagCategoryID, isFolder = true, expand = false, hideCheckBox = true });
            var nodes = categoryNodes.ToList();

            // A single query loads the tree's positions together with their Tag and TagCategory,
            // so the recursive build below reads only from memory.
            _allTagHierarchyPositions = tagContext.TagHierarchyPositions.Include("Tag").Include("TagCategory").Where(tag => tag.TagTree.TagTreeID == tagTreeId).ToList();
            foreach (var node in nodes)
            {
                // Segment 1 of a category key is the category id. A null parent selects the
                // top-level positions of that category.
                node.children = GetChildren(null, node.key.Split('|')[1]).ToList();
            }
            return nodes;
        }



        /// <summary>
        /// Picks the positions under parentId in the given category, skipping those without a tag,
        /// and orders them by SortOrder. It then recurses using each node's own key:
        /// "7|45|abc|cat1" recurses with parent 45 and category "cat1". The title falls back to
        /// Identifier when DisplayName is empty.
        /// </summary>
        private List<DynaTreeNode> GetChildren(int? parentId, string categoryId)
        {
            var nodes = _allTagHierarchyPositions.Where(t => (t.Tag != null && t.ParentPositionID == parentId && t.TagCategory.TagCategoryID == categoryId)).OrderBy(t => t.SortOrder).Select(t => new DynaTreeNode { title = string.IsNullOrEmpty(t.Tag.DisplayName) ? t.Tag.Identifier : t.Tag.DisplayName, key = t.Tag.ListRelativeID.ToString() + "|" + t.PositionID.ToString() + "|" + t.Tag.TagID + "|" + t.TagCategory.TagCategoryID, isFolder = false, expand = false, hideCheckBox = true }).ToList();
            foreach (var node in nodes)
            {
                var keys = node.key.Split('|');
                node.children = GetChildren(int.Parse(keys[1]), keys[3]).ToList();
            }
            return nodes;
        }

        /// <summary>
        /// Places an existing tag into the tree under a category root or a tag position and returns
        /// the new node. An empty node is returned if no tag matches.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetNewTreeNodeForExistingTag?parentKey={parentKey}&tagName={tagName}&tagTreeId={tagTreeId}", BodyStyle = WebMessageBodyStyle.Bare)]
        public DynaTreeNode GetNewTreeNodeForExistingTag(string parentKey, string tagName, string tagTreeId)
        {
            var tagIdentifier = tagName;
            // Accepts labels in the "Display (identifier)" form built by GetExistingTagNames: "Red
            // Apple (apple)" yields "apple". A name without ')' is used whole as the identifier.
            if (tagName.LastIndexOf(")") > -1)
            {
                var displayValue = tagName.Substring(0, tagName.LastIndexOf(")"));
                tagIdentifier = displayValue.Substring(displayValue.LastIndexOf("(") + 1, (displayValue.Length) - (displayValue.LastIndexOf("(") + 1));
            }
            var parentKeys = parentKey.Split('|');
            var tagCategoryId = "";
            int? positionParentId = null;
            // A two-segment parent key is a category, so the tag goes in at the top level. A
            // four-segment key is a position, whose id becomes the parent.
            if (parentKeys.Length == 2)
            {
                tagCategoryId = parentKeys[1];
            }
            else if (parentKeys.Length == 4)
            {
                tagCategoryId = parentKeys[3];
                positionParentId = int.Parse(parentKeys[1]);
            }

            var tagContext = new Entities(ConnectionString);
            tagContext.SetStoreSchema(ModelName, DataSchema);

            var node = new DynaTreeNode();
            // All three lookups ignore case.
            var tag = tagContext.Tags.Where(t => t.Identifier.Equals(tagIdentifier, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            var tagCategory = tagContext.TagCategories.Where(tc => tc.TagCategoryID.Equals(tagCategoryId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            var tagTree = tagContext.TagTrees.Where(tt => tt.TagTreeID.Equals(tagTreeId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (tag != null && !string.IsNullOrEmpty(tag.TagID))
            {
                var position = new TagHierarchyPosition();
                position.ParentPositionID = positionParentId;
                position.Tag = tag;
                position.TagCategory = tagCategory;
                // New positions start with SortOrder 0; a later ReorderTagHierarchyPositions call
                // assigns real order values.
                position.SortOrder = 0;
                position.TagTree = tagTree;
                tagContext.AddToTagHierarchyPositions(position);
                tagContext.SaveChanges(true);
                // The saved row is queried back by its PositionID to build a node with the same
                // title rule and key format as GetChildren.
                node = (from tag1 in tagContext.TagHierarchyPositions.Include("Tag").AsEnumerable().Where(p => p.Tag != null && p.PositionID == position.PositionID) select new DynaTreeNode { title = string.IsNullOrEmpty(tag1.Tag.DisplayName) ? tag1.Tag.Identifier : tag1.Tag.DisplayName, key = tag1.Tag.ListRelativeID.ToString() + "|" + tag1.PositionID.ToString() + "|" + tag1.Tag.TagID + "|" + tag1.TagCategory.TagCategoryID, isFolder = false, expand = false, hideCheckBox = true }).FirstOrDefault() ;
                SlamCmsContext.Data.Cache.InvalidateTags();
            }

            return node;
        }

        /// <summary>
        /// Moves a position and its subtree. With mode "over" the target becomes the new parent;
        /// with "before" or any other mode the position becomes a sibling of the target. Dropping
        /// on a category key makes it top-level there. The whole subtree takes the target's
        /// category, and SortOrder is left unchanged.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "MoveTagHierarchyPosition?key={key}&target={targetKey}&mode={mode}&tagTreeId={tagTreeId}", BodyStyle = WebMessageBodyStyle.Bare)]
        public void MoveTagHierarchyPosition(string key, string targetKey, string mode, string tagTreeId)
        {
            // Editing rights on the "Tags" list are required; otherwise the call returns silently.
            if (!SPControl.GetContextWeb(HttpContext.Current).Lists["Tags"].DoesUserHavePermissions(SPBasePermissions.EditListItems))
            {
                return;
            }
            var tagContext = new Entities(ConnectionString);
            tagContext.SetStoreSchema(ModelName, DataSchema);

            var keys = key.Split('|');
            var positionId = 0;
            TagHierarchyPosition position = null;
            if (keys.Length == 4)
            {
                positionId = int.Parse(keys[1]);
                position = tagContext.TagHierarchyPositions.Include("TagCategory").Where(p => p.PositionID == positionId).FirstOrDefault();
            }
            var targetKeys = targetKey.Split('|');
            var targetPositionId = 0;
            TagHierarchyPosition targetPosition = null;
            var tagCategoryId = "";
            if (targetKeys.Length == 4)
            {
                targetPositionId = int.Parse(targetKeys[1]);
                targetPosition = tagContext.TagHierarchyPositions.Include("TagCategory").Where(p => p.PositionID == targetPositionId).FirstOrDefault();
                // When dropped on a tag, the category comes from the target position, not from the
                // key text.
                tagCategoryId = targetPosition.TagCategory.TagCategoryID;
            }
            else if (targetKeys.Length == 2)
            {
                // A category key leaves targetPosition null, so parentPositionId stays null and
                // the position becomes top-level.
                tagCategoryId = targetKeys[1];
            }
            int? parentPositionId = null;
            if (targetPosition != null && mode.Equals("over", StringComparison.OrdinalIgnoreCase))
            {
                parentPositionId = targetPosition.PositionID;
            }
            else if (targetPosition != null && mode.Equals("before", StringComparison.OrdinalIgnoreCase))
            {
                parentPositionId = targetPosition.ParentPositionID;
            }
            else if (targetPosition != null)
            {
                parentPositionId = targetPosition.ParentPositionID;
            }
            // The subtree is collected from the database before the parent changes, so the ids
            // reflect the current structure.
            StorePositionsForTagHierarchyPositionsForMove(position.PositionID);
            position.ParentPositionID = parentPositionId;

            var tagCategory = tagContext.TagCategories.Where(tc => tc.TagCategoryID.Equals(tagCategoryId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            // Only positions of the given tree whose ids were collected for the move have their
            // category reassigned.
            var positions = tagContext.TagHierarchyPositions.Where(hierarchyPosition => hierarchyPosition.TagTree.TagTreeID == tagTreeId);
            foreach (var child in positions)
            {
                if (_movePositions.Contains(child.PositionID))
                {
                    child.TagCategory = tagCategory;
                }
            }

            tagContext.SaveChanges(true);
            SlamCmsContext.Data.Cache.InvalidateTags();
        }

        /// <summary>
        /// Holds the ids of the subtree being moved. StorePositionsForTagHierarchyPositionsForMove
        /// adds to it and MoveTagHierarchyPosition reads it.
        /// </summary>
        private List<int> _movePositions = new List<int>();

        /// <summary>
        /// Records positionId, then recurses into each child. For 10 with children 11 and 12, where
        /// 11 has child 13, it adds 10, 11, 13, 12 when the children come back in that order.
        /// </summary>
        private void StorePositionsForTagHierarchyPositionsForMove(int positionId)
        {
            var positionContext = new Entities(ConnectionString);
            positionContext.SetStoreSchema(ModelName, DataSchema);

            var position = positionContext.TagHierarchyPositions.Where(p => p.PositionID == positionId).FirstOrDefault();
            _movePositions.Add(positionId);

            var childPositions = positionContext.TagHierarchyPositions.Where(p => p.ParentPositionID == positionId);
            foreach (var childPosition in childPositions)
            {
                StorePositionsForTagHierarchyPositionsForMove(childPosition.PositionID);
            }
        }

        /// <summary>
        /// Unlike DeleteTag, this removes only the position and its descendants; the tag row and
        /// its list item stay. Keys without four segments give id 0, and nothing is done.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "RemoveTagHierarchyPosition?key={key}", BodyStyle = WebMessageBodyStyle.Bare)]
        public void RemoveTagHierarchyPosition(string key)
        {
            if (!SPControl.GetContextWeb(HttpContext.Current).Lists["Tags"].DoesUserHavePermissions(SPBasePermissions.EditListItems))
            {
                return;
            }
            var keys = key.Split('|');
            var positionId = 0;
            if (keys.Length == 4)
            {
                positionId = int.Parse(keys[1]);
            }
            if (positionId != 0)
            {
                DeleteTagHierarchyPosition(positionId);
                SlamCmsContext.Data.Cache.InvalidateTags();
            }

            return;
        }

        /// <summary>
        /// The POST body wraps a single JSON member named orderedTagCategoryKeys, holding
        /// comma-separated category keys. Their order sets a 1-based DisplayOrder, so
        /// "3|catA,5|catB" gives catA 1 and catB 2.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "ReorderTagCategories", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        public void ReorderTagCategories(string orderedTagCategoryKeys)
        {
            if (!SPControl.GetContextWeb(HttpContext.Current).Lists["Tag Categories"].DoesUserHavePermissions(SPBasePermissions.EditListItems))
            {
                return;
            }
            var dictionary = new Dictionary<string, int>();
            int i = 1;
            string[] keys = orderedTagCategoryKeys.Split(',');
            foreach (var key in keys)
            {
                // A category id listed twice makes Dictionary.Add throw, before any change is
                // saved.
                dictionary.Add(key.Split('|')[1], i);
                i++;
            }

            var tagContext = new Entities(ConnectionString);
            tagContext.SetStoreSchema(ModelName, DataSchema);

            var tagCategories = tagContext.TagCategories;
            // Categories missing from the list keep their current DisplayOrder.
            foreach (TagCategory tagCategory in tagCategories)
            {
                if (dictionary.ContainsKey(tagCategory.TagCategoryID))
                {
                    tagCategory.DisplayOrder = dictionary[tagCategory.TagCategoryID];
                }
            }
            tagContext.SaveChanges(true);

            var webContext = SPControl.GetContextWeb(HttpContext.Current);
            var list = webContext.Lists["Tag Categories"];
            webContext.AllowUnsafeUpdates = true;
            // Every category is copied back to its SharePoint item by ListRelativeID.
            // SystemUpdate(false) saves without touching the Modified fields or creating a new
            // version.
            foreach (TagCategory tagCategory1 in tagContext.TagCategories)
            {
                var item = list.Items.GetItemById(tagCategory1.ListRelativeID);
                item["Display Order"] = tagCategory1.DisplayOrder;
                item.SystemUpdate(false);
            }

            SlamCmsContext.Data.Cache.InvalidateTags();
        }

        /// <summary>
        /// Takes comma-separated tag keys and the tree id in a wrapped JSON body. Segment 1 of each
        /// key is the position id, and its place in the list becomes a 1-based SortOrder, so
        /// "7|45|abc|cat1,8|46|def|cat1" gives 45 the value 1 and 46 the value 2.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "ReorderTagHierarchyPositions", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        public void ReorderTagHierarchyPositions(string orderedTagKeys, string tagTreeId)
        {
            if (!SPControl.GetContextWeb(HttpContext.Current).Lists["Tags"].DoesUserHavePermissions(SPBasePermissions.EditListItems))
            {
                return;
            }
            var dictionary = new Dictionary<int, int>();
            int i = 1;
            string[] keys = orderedTagKeys.Split(',');
            foreach (var key in keys)
            {
                dictionary.Add(int.Parse(key.Split('|')[1]), i);
                i++;
            }

            var positionContext = new Entities(ConnectionString);
            positionContext.SetStoreSchema(ModelName, DataSchema);
            // Only positions in the given tree are updated; ids not listed keep their SortOrder.
            var positions = positionContext.TagHierarchyPositions.Where(p => p.TagTree.TagTreeID == tagTreeId);
            foreach (TagHierarchyPosition position in positions)
            {
                if (dictionary.ContainsKey(position.PositionID))
                {
                    position.SortOrder = dictionary[position.PositionID];
                }
            }
            positionContext.SaveChanges(true);
            SlamCmsContext.Data.Cache.InvalidateTags();
        }

        /// <summary>
        /// Case-insensitive substring search over Identifier and DisplayName. Each label is the
        /// identifier alone, or "DisplayName (Identifier)" when the two differ, which is the format
        /// that GetNewTreeNodeForExistingTag parses back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetExistingTagNames?searchTerm={searchTerm}", BodyStyle = WebMessageBodyStyle.Bare)]
        public List<AutoCompleteItem> GetExistingTagNames(string searchTerm)
        {
            var tagContext = new Entities(ConnectionString);
            tagContext.SetStoreSchema(ModelName, DataSchema);

            var existintTagNames = tagContext.Tags.Where(t => t.Identifier.ToUpper().Contains(searchTerm.ToUpper()) || t.DisplayName.ToUpper().Contains(searchTerm.ToUpper()));
            return existintTagNames.Select(t => new AutoCompleteItem { id = string.IsNullOrEmpty(t.DisplayName) ? t.Identifier : (t.DisplayName == t.Identifier ? t.DisplayName : t.DisplayName + " (" + t.Identifier + ")"), value = string.IsNullOrEmpty(t.DisplayName) ? t.Identifier : (t.DisplayName == t.Identifier ? t.DisplayName : t.DisplayName + " (" + t.Identifier + ")") }).ToList();
        }
    }
}
