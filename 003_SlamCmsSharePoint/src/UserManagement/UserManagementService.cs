/*
 * Serves a WCF endpoint that runs in ASP.NET compatibility mode and has three operations for the
 * users of a SharePoint site collection. GetPublishers returns a paged, filtered DataTables grid
 * of users who either own tags or belong to groups whose names match the keywords. GetUsers
 * returns autocomplete matches by display name or login. Synchronize copies the site collection
 * admins, webs, groups, permissions and memberships into SQL tables through an Entity Framework
 * context it builds for each call. It then invalidates the SlamCmsContext.Data caches that the two
 * read operations query, so their next results reflect the copy. The private helpers format a
 * user's groups and tags into semicolon-separated cell text for GetPublishers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.ServiceModel;
using Microsoft.SharePoint.Client.Services;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.Data;
using SlamCms.Data;
using SlamCms.SharePoint.Tagging;
using SlamCms.SharePoint.UserManagement.Data;
using Queries = SlamCms.SharePoint.UserManagement.Data.Queries;
using AutoCompleteItem = SlamCms.SharePoint.Tagging.AutoCompleteItem;
using SlamCms.Common;
using System.Data.Entity.Core.EntityClient;
using Slam;
using Slam.Configuration;

namespace SlamCms.SharePoint.UserManagement
{
    /// <summary>
    /// Compatibility mode is required because every operation reads HttpContext.Current, which is
    /// only populated when WCF runs inside the ASP.NET pipeline. IncludeExceptionDetailInFaults
    /// returns exception details to the caller in fault messages.
    /// </summary>
    [ServiceContract(Namespace = "")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class UserManagementService
    {
        /// <summary>
        /// Static, so one lock object is shared by every service instance in the AppDomain.
        /// Synchronize holds it for the whole run, which keeps two runs in the same process from
        /// adding and dropping the sync columns and triggers under each other. It has no effect
        /// across separate processes or servers.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Server-side data source for a jQuery DataTables grid. The keywords come from the URI,
        /// while the paging and per-column filters are read from the request, where DataTables
        /// posts them as form fields.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetPublishers?keywords={keywords}", BodyStyle = WebMessageBodyStyle.Bare)]
        public DataTablesServiceResponse GetPublishers(string keywords)
        {
            // sEcho is returned unchanged so the grid can match this response to its request.
            // int.Parse throws if any of the three paging values is missing or not numeric, so a
            // request without them fails before any query runs.
            int sEcho = int.Parse(HttpContext.Current.Request["sEcho"]);
            // iDisplayStart is a zero-based row offset and iDisplayLength is the page size. For
            // example, start 20 and length 10 return the 21st to 30th users after filtering.
            int startIndex = int.Parse(HttpContext.Current.Request["iDisplayStart"]);
            int displayLength = int.Parse(HttpContext.Current.Request["iDisplayLength"]);
            //filters that the user fillout
            string filterUser = HttpContext.Current.Request["sSearch_0"];
            // Column 1 filters on the names of all the user's groups, and column 2 filters on the
            // display names of the tags the user owns.
            string filterPermission = HttpContext.Current.Request["sSearch_1"];
            string filterTopic = HttpContext.Current.Request["sSearch_2"];

            // Global search
            string[] keys = keywords.Split(';');
            
            // keywords is split on ';', so "News;Sport" gives the keys "News" and "Sport". An
            // empty part, such as the one produced by a trailing ';', matches every group name,
            // because string.Contains returns true for an empty string. Groups with
            // SiteCollectionGroupId 0 are excluded, which is the ID Synchronize gives its site
            // collection admin group. The matching groups' members are then merged with all tag
            // owners by Union, duplicates are removed using the type's default equality, and the
            // result is sorted by Name descending.
            int totalRecords = 0;

            //Ger all the groups that has something to do with the given keywords
            var groups = SlamCmsContext.Data.Groups.Where(g => keys.Any(k => g.Name.Contains(k)) && g.SiteCollectionGroupId != 0).Select(g => g).ToList();            

            //get a list of users that own tags
            var parseUsers1 = SlamCmsContext.Data.Users.Where(u => u.OwnedTags.Count >0).ToList();

            //get a list of users that are in SharePoint Site Management
            var parseUsers2 = SlamCmsContext.Data.Users.Where(u => groups.Any(g => u.Groups.Contains(g))).Select(u => u).ToList();
            
            //merge all the users from the list above and the appropiate site collection admin user lists (select all distinct members)
            var users = parseUsers2.Union(parseUsers1).OrderByDescending(u => u.Name).Select(u => u);


            //AppliFilter
            if (!string.IsNullOrEmpty(filterUser))
            {
                // Each filter adds another deferred Where over the in-memory sequence and
                // upper-cases both sides, so matching ignores case. For example, the filter "ann"
                // keeps a user named "Joanna".
                users = users.Where(u => u.Name.ToUpper().Contains(filterUser.ToUpper()));
            }

            // Only applied when the grid sends a non-empty value. A user passes if any of their
            // groups matches, not only the keyword groups selected above.
            if (!string.IsNullOrEmpty(filterPermission))
            {
                users = users.Where(u => u.Groups.Any(g => g.Name.ToUpper().Contains(filterPermission.ToUpper())));
            }
            // A user passes if any owned tag's DisplayName contains the text, so users who own no
            // tags are dropped once this filter is set.
            if (!string.IsNullOrEmpty(filterTopic))
            {
                users = users.Where(u => u.OwnedTags.Any(t => t.DisplayName.ToUpper().Contains(filterTopic.ToUpper())));
            }


            //Get total Records after fiilter (without sKip and Take)
            totalRecords = users.Count();

            // Apply IDisplayStart paraemter, displays according iDisplayLength
            var userDisplay = users.Skip(startIndex).Take(displayLength).Select(u => new string[] { keywords, u.UserId.ToString(), (u.Name + string.Format(" ({0})", u.UserName)), ConvertGroupsToString(u.Groups, keys), ConvertTagsToString(u.OwnedTags) });

            // Create response
            DataTablesServiceResponse dataTablesResponse = new DataTablesServiceResponse()
            {
                sEcho = sEcho,
                iTotalRecords = totalRecords,
                iTotalDisplayRecords = totalRecords,
                aaData = userDisplay != null ? userDisplay : new List<string[]>()
            };
            // Both totals are the filtered count, because no separate unfiltered count is
            // computed. The whole filtered sequence is enumerated once by Count, and the Skip/Take
            // projection is enumerated again when the response is serialized. Each row has five
            // cells: the raw keywords, the UserId, "Name (UserName)" (for example "Ann Lee
            // (dom\alee)"), the matching groups from ConvertGroupsToString, and the tags from
            // ConvertTagsToString.
            return dataTablesResponse;
        }

        /// <summary>
        /// Autocomplete lookup that matches the term anywhere in the display name or the login,
        /// ignoring case. All matches are returned with no limit, so an empty term returns every
        /// user, and a null term throws when ToUpper is called on it.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUsers?searchTerm={searchTerm}", BodyStyle = WebMessageBodyStyle.Bare)]
        [OperationContract]
        public List<AutoCompleteItem> GetUsers(string searchTerm)
        {
            var users = SlamCmsContext.Data.Users.Where(u => u.Name.ToUpper().Contains(searchTerm.ToUpper()) || u.UserName.ToUpper().Contains(searchTerm.ToUpper()));

            // The id is the UserId as a string and the value is the display name, which is the
            // label the autocomplete widget shows.
            return users.Select(u => new AutoCompleteItem() { id = u.UserId.ToString(), value = u.Name }).ToList();
        }

        /// <summary>
        /// Copies the current site collection's security structure into the database and returns
        /// nothing. Errors raised during the copy itself are logged and not rethrown. Errors during
        /// configuration, connection setup or the schema preparation and teardown commands do reach
        /// the caller.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Synchronize", BodyStyle = WebMessageBodyStyle.Bare)]
        [OperationContract]
        public void Synchronize()
        {
            // Everything runs under the lock, including the elevated block, so a second request in
            // this process waits until the first has removed its triggers and columns.
            lock (_lock)
            {
                // The site is taken from the request before elevation and then reopened by ID
                // inside RunWithElevatedPrivileges. A new SPSite created inside the delegate runs
                // under the application pool identity, while objects opened before elevation keep
                // the caller's rights.
                SPSite currentSiteCollection = SPControl.GetContextSite(HttpContext.Current);
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    //select appropiate connection string here
                    using (SPSite siteCollection = new SPSite(currentSiteCollection.ID))
                    {
                        if (siteCollection != null)
                        {
                            // Default schema used when the configuration manager is not the XML
                            // one, or when no mapping supplies a schema.
                            string schema = "dbo";

                            // Retrieve the connection string name and data schema based on the setup
                            string cn = "";
                            // The connection string name and schema come from the data mapping
                            // that applies to this site collection.
                            var config = ComponentService.GetInstance<IConfigurationManager>();
                            
                            var dm = config.DataMapping;
                            // The mapping key is the site collection URL without its leading
                            // slash, so "/sites/hr" looks up "sites/hr". The root collection "/"
                            // gives an empty key and keeps the default mapping.
                            var targetKey = siteCollection.ServerRelativeUrl.TrimStart('/');
                            if (!string.IsNullOrEmpty(targetKey) && config.DataMappings.ContainsKey(targetKey))
                                dm = config.DataMappings[targetKey];

                            // Only the XML configuration manager yields a schema and connection
                            // string name. With any other manager, schema stays "dbo" and cn stays
                            // empty.
                            if (config is XmlConfigurationManager)
                            {
                                schema = (dm as XmlSqlDataMapping).GetDataSchema();
                                cn = (dm as XmlSqlDataMapping).GetConnectionString();
                            }

                            // An empty cn means the section's Default connection string is used.
                            // Otherwise cn holds a name, and it is replaced by the connection
                            // string registered under that name.
                            if (string.IsNullOrEmpty(cn))
                                cn = config.GetSection<ConnectionStringSection>("ConnectionStrings").Default;
                            else
                                cn = config.GetSection<ConnectionStringSection>("ConnectionStrings").GetConnectionString(cn);

                            // Get entities
                            var assemblyName = "Data.SlamCms";
                            // Builds an Entity Framework connection string around the SQL
                            // connection string, so the model can be opened against whichever
                            // database the mapping selected.
                            var eb = new EntityConnectionStringBuilder();
                            eb.Provider = "System.Data.SqlClient";
                            
                            // Adds the setting only when the text does not already contain it. For
                            // example, "Server=s;Database=d;" becomes "Server=s;Database=d;Persist
                            // Security Info=True;". Trimming first avoids a doubled ';'.
                            if (!cn.Contains("Persist Security Info")) cn = cn.TrimEnd(';') + ";Persist Security Info=True;";
                            
                            eb.ProviderConnectionString = cn;
                            eb.Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", assemblyName);

                            // This context is separate from the cached SlamCmsContext.Data. Writes
                            // made here only become visible to the read operations after the cache
                            // invalidation at the end.
                            var data = new SlamCms.SharePoint.Data.Entities(eb.ToString());
                            {
                                // Every raw query and command below formats the same schema into
                                // its SQL, and this call passes that schema to the context before
                                // the first entity query runs.
                                data.SetStoreSchema(assemblyName, schema);

                                // Create user group table if it does not exist
                                if (data.ExecuteStoreQuery<int>(string.Format(Queries.VerifyTableExists, schema, "Group")).FirstOrDefault() == 0)
                                {
                                    // VerifyTableExists yields a count. A result of 0, or no row
                                    // at all because FirstOrDefault then returns 0, creates the
                                    // table. Each of the three tables is checked separately, so a
                                    // database that has only some of them gets the rest.
                                    data.ExecuteStoreCommand(string.Format(Queries.CreateGroupTable, schema));
                                }

                                // Create user site table if it does not exist
                                if (data.ExecuteStoreQuery<int>(string.Format(Queries.VerifyTableExists, schema, "GroupSite")).FirstOrDefault() == 0)
                                {
                                    // GroupSite links groups to sites. It is needed before any
                                    // group can be attached to a web below.
                                    data.ExecuteStoreCommand(string.Format(Queries.CreateGroupSiteTable, schema));
                                }

                                // Create user group table if it does not exist
                                if (data.ExecuteStoreQuery<int>(string.Format(Queries.VerifyTableExists, schema, "UserGroup")).FirstOrDefault() == 0)
                                {
                                    // UserGroup links users to groups. It receives the memberships
                                    // of the admins and of every web group below.
                                    data.ExecuteStoreCommand(string.Format(Queries.CreateUserGroupTable, schema));
                                }

                                // Add sync properties to tables
                                // Group Site
                                data.ExecuteStoreCommand(string.Format(Queries.AddIsSynchedColumn, schema, "GroupSite"));
                                // The sync column is added on every run, because the end of the
                                // run drops it again. The trigger is only added when the check
                                // finds none. The two extra arguments name the table's key
                                // columns, which identify a link row.
                                if (data.ExecuteStoreQuery<int>(string.Format(Queries.VerifySynchUpdateTriggerExists, schema, "GroupSite")).FirstOrDefault() == 0)
                                {
                                    data.ExecuteStoreCommand(string.Format(Queries.AddSynchUpdateTrigger, schema, "GroupSite", "GroupID", "SiteID"));
                                }
                                // User Group
                                data.ExecuteStoreCommand(string.Format(Queries.AddIsSynchedColumn, schema, "UserGroup"));
                                // Same preparation for UserGroup, keyed by UserID and GroupID, so
                                // membership rows can be marked and cleaned up like the GroupSite
                                // rows.
                                if (data.ExecuteStoreQuery<int>(string.Format(Queries.VerifySynchUpdateTriggerExists, schema, "UserGroup")).FirstOrDefault() == 0)
                                {
                                    data.ExecuteStoreCommand(string.Format(Queries.AddSynchUpdateTrigger, schema, "UserGroup", "UserID", "GroupID"));
                                }

                                // The admin group is named with long.MaxValue as text,
                                // "9223372036854775807".
                                string adminGroupName = Convert.ToString(long.MaxValue);
                                // Set only after the whole copy finishes without an exception. It
                                // gates the deletion of unmarked rows, so a run that fails partway
                                // deletes nothing.
                                bool synchronized = false;

                                try
                                {
                                    // The site collection row is found or inserted and saved
                                    // immediately, so the sites created later can reference a
                                    // persisted row.
                                    var siteCollectionItem = data.SiteCollections.FirstOrDefault(item => item.SiteCollectionID == siteCollection.ID);
                                    if (siteCollectionItem == null)
                                    {
                                        siteCollectionItem = new SlamCms.SharePoint.Data.SiteCollection()
                                        {
                                            SiteCollectionID = siteCollection.ID,
                                            ServerRelativeUrl = siteCollection.ServerRelativeUrl
                                        };
                                        data.AddToSiteCollections(siteCollectionItem);
                                        data.SaveChanges();
                                    }

                                    // Maps SharePoint group IDs (SiteCollectionGroupID) to
                                    // database GroupIDs. It is seeded from the groups already
                                    // linked to this site collection's sites, and the first entry
                                    // wins when a SharePoint ID repeats. Key 0 stands for the
                                    // admin group.
                                    Dictionary<int, int> groupMapping = new Dictionary<int, int>();

                                    // Create groups
                                    var existingGroups = data.Sites.Include("Groups").Where(s => s.SiteCollection.SiteCollectionID == siteCollection.ID).ToList();
                                    foreach (var eGroup in existingGroups)
                                    {
                                        foreach (var group in eGroup.Groups)
                                        {
                                            if (!groupMapping.ContainsKey(group.SiteCollectionGroupID))
                                            {
                                                groupMapping.Add(group.SiteCollectionGroupID, group.GroupID);
                                            }
                                        }
                                    }

                                    SlamCms.SharePoint.Data.Group adminGroup = null;
                                    // An existing admin group is reused only if it is linked to a
                                    // site of this collection. Otherwise a new one is created.
                                    if (groupMapping.ContainsKey(0))
                                    {
                                        int groupId = groupMapping[0];
                                        adminGroup = data.Groups.FirstOrDefault(g => g.GroupID == groupId);
                                    }

                                    // A new admin group gets all five permission flags and is
                                    // saved at once, so its GroupID is known before any user or
                                    // site is linked to it.
                                    if (adminGroup == null)
                                    {
                                        adminGroup = new SlamCms.SharePoint.Data.Group()
                                        {
                                            SiteCollectionGroupID = 0,
                                            Name = adminGroupName,
                                            Add = true,
                                            Approve = true,
                                            Delete = true,
                                            Edit = true,
                                            View = true
                                        };
                                        data.AddToGroups(adminGroup);
                                        data.SaveChanges();
                                    }

                                    // Ensures key 0 maps to the admin group for the rest of the
                                    // run, including when the group was just created.
                                    if (!groupMapping.ContainsKey(adminGroup.SiteCollectionGroupID))
                                    {
                                        groupMapping.Add(adminGroup.SiteCollectionGroupID, adminGroup.GroupID);
                                    }

                                    // Create users for site admins
                                    using (SPWeb rootWeb = siteCollection.RootWeb)
                                    {
                                        // Every site collection administrator of the root web
                                        // becomes, or stays, a member of the admin group.
                                        foreach (SPUser siteCollectionAdmin in rootWeb.SiteAdministrators)
                                        {
                                            string userName = (siteCollectionAdmin.LoginName.Contains("|")) ? siteCollectionAdmin.LoginName.Split('|').Last() : siteCollectionAdmin.LoginName;

                                            // Users are matched by UserName alone across the whole
                                            // table, so one user row is shared between site
                                            // collections.
                                            var user = data.Users.FirstOrDefault(u => u.UserName == userName);
                                            if (user == null)
                                            {
                                                user = new SlamCms.SharePoint.Data.User()
                                                {
                                                    UserName = userName,
                                                    Name = siteCollectionAdmin.Name,
                                                    Groups = { adminGroup },
                                                    Email = siteCollectionAdmin.Email,
                                                    Language = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName
                                                };
                                                data.AddToUsers(user);
                                                data.SaveChanges();
                                            }
                                            else
                                            {
                                                // For an existing user, only blank Name, Email and
                                                // Language values are filled in. Values that are
                                                // already set are never overwritten.
                                                if (string.IsNullOrEmpty(user.Name))
                                                {
                                                    user.Name = siteCollectionAdmin.Name;
                                                }

                                                if (string.IsNullOrEmpty(user.Email))
                                                {
                                                    user.Email = siteCollectionAdmin.Email;
                                                }

                                                if (string.IsNullOrEmpty(user.Language))
                                                {
                                                    user.Language = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                                                }

                                                // The membership collection is loaded so the check
                                                // sees the links stored in the database. A missing
                                                // link is added and saved. An existing link is
                                                // marked through UpdateIsSynched so that the cleanup
                                                // after a successful run keeps it.
                                                user.Groups.Load();
                                                if (user.Groups.Where(g => g.GroupID == adminGroup.GroupID).FirstOrDefault() == null)
                                                {
                                                    user.Groups.Add(adminGroup);
                                                    data.SaveChanges();
                                                }
                                                else
                                                {
                                                    data.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched,
                                                        schema,
                                                        "UserGroup",
                                                        "UserID",
                                                        "GroupID",
                                                        user.UserID.ToString(),
                                                        adminGroup.GroupID.ToString()));
                                                }
                                            }
                                        }
                                    }

                                    // Create groups
                                    foreach (SPWeb web in siteCollection.AllWebs)
                                    {
                                        // Each web maps to one Site row keyed by the web's ID, and
                                        // the row is created on first sight.
                                        var site = data.Sites.FirstOrDefault(s => s.SiteID == web.ID);
                                        if (site == null)
                                        {
                                            // The Url is relative to the site collection. The root
                                            // "/" is kept as is, and otherwise the collection's
                                            // prefix is cut off: "/sites/hr/team" under
                                            // "/sites/hr" becomes "/team", while "/team" under the
                                            // root collection "/" becomes "team".
                                            site = new SlamCms.SharePoint.Data.Site()
                                            {
                                                SiteID = web.ID,
                                                Title = web.Title,
                                                Name = web.Name,
                                                Url = web.ServerRelativeUrl == "/" ? web.ServerRelativeUrl : web.ServerRelativeUrl.Substring(siteCollection.ServerRelativeUrl.Length),
                                                SiteCollection = siteCollectionItem
                                            };
                                            data.AddToSites(site);
                                            data.SaveChanges();
                                        }

                                        // Links the admin group to every web of the collection, or
                                        // marks the existing link as synchronized, and then saves.
                                        if (adminGroup != null)
                                        {
                                            adminGroup.Sites.Load();
                                            if (adminGroup.Sites.Where(s => s.SiteID == web.ID).FirstOrDefault() == null)
                                            {
                                                adminGroup.Sites.Add(site);
                                            }
                                            else
                                            {
                                                data.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched,
                                                    schema,
                                                    "GroupSite",
                                                    "GroupID",
                                                    "SiteID",
                                                    adminGroup.GroupID.ToString(),
                                                    site.SiteID.ToString()));
                                            }
                                            data.SaveChanges();
                                        }

                                        // The role assignment is read once per group and gives the
                                        // role definitions from which the permission flags are
                                        // derived.
                                        foreach (SPGroup group in web.Groups)
                                        {
                                            SlamCms.SharePoint.Data.Group groupItem = null;
                                            var groupRole = web.RoleAssignments.GetAssignmentByPrincipal(group);

                                            // Lookup order: first the mapping, which holds the
                                            // groups seen earlier in this run or already linked to
                                            // this collection, and then this site's own groups
                                            // with the same SharePoint ID.
                                            if (groupMapping.ContainsKey(group.ID))
                                            {
                                                int groupId = groupMapping[group.ID];
                                                groupItem = data.Groups.Where(g => g.GroupID == groupId).FirstOrDefault();
                                            }
                                            else
                                            {
                                                site.Groups.Load();
                                                groupItem = site.Groups.Where(g => g.SiteCollectionGroupID == group.ID).FirstOrDefault();
                                            }

                                            // No row exists yet, so a group is created and its
                                            // flags are built by OR-ing over all the roles bound
                                            // to it on this web.
                                            if (groupItem == null)
                                            {
                                                groupItem = new SlamCms.SharePoint.Data.Group()
                                                {
                                                    SiteCollectionGroupID = group.ID,
                                                    Name = group.Name
                                                };

                                                foreach (SPRoleDefinition role in groupRole.RoleDefinitionBindings.Cast<SPRoleDefinition>())
                                                {
                                                    // A flag is set when the role's BasePermissions,
                                                    // rendered as comma-separated flag names, contains
                                                    // the permission's name, or when the role is
                                                    // FullMask. For example, "ViewListItems,
                                                    // AddListItems, OpenItems" sets Add and View and
                                                    // leaves Approve, Delete and Edit false.
                                                    groupItem.Add = groupItem.Add || role.BasePermissions.ToString().Contains(SPBasePermissions.AddListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.Approve = groupItem.Approve || role.BasePermissions.ToString().Contains(SPBasePermissions.ApproveItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.Delete = groupItem.Delete || role.BasePermissions.ToString().Contains(SPBasePermissions.DeleteListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.Edit = groupItem.Edit || role.BasePermissions.ToString().Contains(SPBasePermissions.EditListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.View = groupItem.View || role.BasePermissions.ToString().Contains(SPBasePermissions.ViewListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                }

                                                // The new group is linked to this web's site and
                                                // saved together with it, which also assigns its
                                                // GroupID.
                                                groupItem.Sites.Add(site);
                                                data.AddToGroups(groupItem);
                                                data.SaveChanges();
                                            }
                                            else
                                            {
                                                groupItem.Name = group.Name;
                                                // All flags are cleared before they are recomputed,
                                                // so a permission removed in SharePoint is removed
                                                // here too. Because each web recomputes the flags
                                                // from its own role assignment, a group bound to
                                                // several webs ends up with the flags of the last
                                                // web processed.
                                                groupItem.Add = groupItem.Approve = groupItem.Delete = groupItem.Edit = groupItem.View = false;

                                                foreach (SPRoleDefinition role in groupRole.RoleDefinitionBindings.Cast<SPRoleDefinition>())
                                                {
                                                    groupItem.Add = groupItem.Add || role.BasePermissions.ToString().Contains(SPBasePermissions.AddListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.Approve = groupItem.Approve || role.BasePermissions.ToString().Contains(SPBasePermissions.ApproveItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.Delete = groupItem.Delete || role.BasePermissions.ToString().Contains(SPBasePermissions.DeleteListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.Edit = groupItem.Edit || role.BasePermissions.ToString().Contains(SPBasePermissions.EditListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                    groupItem.View = groupItem.View || role.BasePermissions.ToString().Contains(SPBasePermissions.ViewListItems.ToString()) ||
                                                        role.BasePermissions == SPBasePermissions.FullMask;
                                                }

                                                // The site link is added if missing, or marked as
                                                // synchronized if present, and then saved in one
                                                // call.
                                                groupItem.Sites.Load();
                                                if (groupItem.Sites.Where(s => s.SiteID == web.ID).FirstOrDefault() == null)
                                                {
                                                    groupItem.Sites.Add(site);
                                                }
                                                else
                                                {
                                                    data.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched,
                                                        schema,
                                                        "GroupSite",
                                                        "GroupID",
                                                        "SiteID",
                                                        groupItem.GroupID.ToString(),
                                                        site.SiteID.ToString()));
                                                }
                                                data.SaveChanges();
                                            }

                                            // Records the group so that later webs reach the same
                                            // row for this SharePoint group through the mapping.
                                            if (!groupMapping.ContainsKey(groupItem.SiteCollectionGroupID))
                                            {
                                                groupMapping.Add(groupItem.SiteCollectionGroupID, groupItem.GroupID);
                                            }

                                            // Group members follow the same pattern as the admins:
                                            // create the user with just this group, or add the
                                            // missing link, or mark an existing link. Unlike the
                                            // admin loop, the Name, Email and Language of an
                                            // existing user are not touched here.
                                            foreach (SPUser siteCollectionGroupUser in group.Users)
                                            {
                                                string userName = (siteCollectionGroupUser.LoginName.Contains("|")) ? siteCollectionGroupUser.LoginName.Split('|').Last() : siteCollectionGroupUser.LoginName;

                                                var user = data.Users.FirstOrDefault(u => u.UserName == userName);
                                                if (user == null)
                                                {
                                                    user = new SlamCms.SharePoint.Data.User()
                                                    {
                                                        UserName = userName,
                                                        Name = siteCollectionGroupUser.Name,
                                                        Groups = { groupItem },
                                                        Email = siteCollectionGroupUser.Email,
                                                        Language = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName
                                                    };
                                                    data.AddToUsers(user);
                                                    data.SaveChanges();
                                                }
                                                else
                                                {
                                                    user.Groups.Load();
                                                    if (user.Groups.Where(g => g.GroupID == groupItem.GroupID).FirstOrDefault() == null)
                                                    {
                                                        user.Groups.Add(groupItem);
                                                        data.SaveChanges();
                                                    }
                                                    else
                                                    {
                                                        data.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched,
                                                            schema,
                                                            "UserGroup",
                                                            "UserID",
                                                            "GroupID",
                                                            user.UserID.ToString(),
                                                            groupItem.GroupID.ToString()));
                                                    }
                                                }
                                            }
                                        }

                                        // Each web from AllWebs is disposed after its groups and
                                        // members are processed.
                                        web.Dispose();
                                    }
                                    synchronized = true;
                                }
                                catch (Exception e)
                                {
                                    // The full exception text, including the stack trace, is
                                    // logged. Execution then continues with synchronized still
                                    // false, so teardown runs but the cleanup is skipped.
                                    var logger = ComponentService.GetInstance<Slam.Logging.ILogger>();
                                    logger.LogMessage("Exception", String.Format("User Group Synchronizer Exception: {0}", e));
                                }

                                siteCollection.Dispose();

                                // Delete user group data that is from a different site collection and not synchronized
                                if (synchronized)
                                {
                                    // Deletes the link rows that the clear queries treat as
                                    // unsynchronized, scoped to this site collection's ID. It runs
                                    // only when the whole pass succeeded.
                                    data.ExecuteStoreCommand(string.Format(Queries.ClearNonSynchedSiteCollectionUserGroupData, schema, "UserGroup", siteCollection.ID.ToString()));
                                    data.ExecuteStoreCommand(string.Format(Queries.ClearNonSynchedSiteCollectionGroupSiteData, schema, "GroupSite", siteCollection.ID.ToString()));
                                }

                                // Remove the synch triggers
                                data.ExecuteStoreCommand(string.Format(Queries.RemoveSynchUpdateTrigger, schema, "GroupSite"));
                                // The triggers and sync columns are removed whether or not the run
                                // succeeded, which returns the link tables to their usual shape
                                // before the next run adds them again.
                                data.ExecuteStoreCommand(string.Format(Queries.RemoveSynchUpdateTrigger, schema, "UserGroup"));

                                // Drop the synch column
                                data.ExecuteStoreCommand(string.Format(Queries.RemoveIsSynchedColumn, schema, "GroupSite"));
                                data.ExecuteStoreCommand(string.Format(Queries.RemoveIsSynchedColumn, schema, "UserGroup"));
                            }

                            // Invalidate the processors
                            SlamCmsContext.Data.Cache.InvalidateCore();
                            // The cached core, tag and user data is invalidated, so GetPublishers
                            // and GetUsers reload from the database on their next call.
                            SlamCmsContext.Data.Cache.InvalidateTags();
                            SlamCmsContext.Data.Cache.InvalidateUsers();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Keeps only the groups that pass the same test as the query in GetPublishers: the name
        /// contains a key and SiteCollectionGroupId is not 0. Each group becomes a label, duplicate
        /// labels are dropped, and the rest are joined with ';' in sorted order. The StringBuilder
        /// output is not what gets returned.
        /// </summary>
        private string ConvertGroupsToString(ICollection<SlamCms.Data.Group> groups, string[] keywords)
        {
            List<string> managedGroup = new List<string>();
            StringBuilder sb = new StringBuilder("");
            foreach (var group in groups)
            {
                if (keywords.Any(k => group.Name.Contains(k)) && group.SiteCollectionGroupId != 0)
                {
                    // With a non-null Sites collection, the label is "ZoneTitle:GroupName", using
                    // the first zone of the first site, or just the group name when that site has
                    // no zone. A group whose Sites collection is empty adds nothing.
                    if (group.Sites != null)
                    {
                        var site = group.Sites.FirstOrDefault();
                        if (site != null)
                        {
                            //Get first zone of site if exists
                            var zone = site.Zones.FirstOrDefault();
                            var divUrl = (zone != null ? zone.Title + ":" : string.Empty) + group.Name;
                            if (!managedGroup.Contains(divUrl))
                            {
                                sb.Append(divUrl + ";");
                                managedGroup.Add(divUrl);
                            }
                        }
                    }
                    else if (!managedGroup.Contains(group.Name))
                    {
                        // A group with a null Sites collection is listed by its name alone.
                        sb.Append(group.Name + ";");
                        managedGroup.Add(group.Name);
                    }
                }
            }

            // No matching group gives an empty cell. Otherwise, for example, "News:Editors" and
            // "Approvers" return "Approvers;News:Editors".
            if (managedGroup.Count() <= 0)
                return string.Empty;

            // order response
            return string.Join(";",managedGroup.OrderBy(o => o).ToArray());
        }

        /// <summary>
        /// Joins the tag display names with ';' in the collection's order, and yields an empty
        /// string when there are no tags.
        /// </summary>
        private string ConvertTagsToString(ICollection<SlamCms.Data.Tag> tags)
        {
            StringBuilder sb = new StringBuilder("");
            foreach (var tag in tags)
            {
                sb.Append(tag.DisplayName + ";");
            }
            if (sb.Length <= 0)
                return sb.ToString();

            // Removes the trailing separator, so the tags "A" and "B" give "A;B;" and then "A;B".
            return sb.Remove(sb.Length - 1, 1).ToString();
        }
    }
}
