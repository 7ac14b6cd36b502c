/*
 * Copies a SharePoint site collection's webs, groups, group rights, site administrators and group
 * members into SQL tables through an Entity Framework context. Run takes a lock shared by all
 * instances and does the work with elevated privileges; RunAsync does the same on a new thread.
 * The work resolves the schema and connection string from configuration, makes sure the tables, an
 * IsSynched column and update triggers exist, then walks the administrators and every web, adding
 * missing rows and marking links that already exist. After a run that finished without an
 * exception it runs the clear-non-synched commands for this collection, then drops the column and
 * triggers and invalidates caches.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using SlamCms.SharePoint.Data;
using SlamCms.SharePoint.UserManagement.Data;
using Queries = SlamCms.SharePoint.UserManagement.Data.Queries;
using System.Threading;
using Microsoft.SharePoint.Utilities;
using Slam;
using System.Data.Entity.Core.EntityClient;
using Slam.Configuration;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.UserManagement
{
    /// <summary>
    /// Each instance is bound to one site collection URL; that URL is its only per-instance state,
    /// and all instances share a single lock.
    /// </summary>
    public class UserGroupSynchronizer
    {
        /// <summary>
        /// Not checked here; it is first used when a run opens the SPSite.
        /// </summary>
        private string _siteCollectionUrl;
        /// <summary>
        /// Static, so every instance locks the same object and only one synchronization runs at a
        /// time in the process, whichever site collection it targets. The first constructor call
        /// creates it.
        /// </summary>
        private static object _lock;

        public UserGroupSynchronizer(string siteCollectionUrl)
        {
            _siteCollectionUrl = siteCollectionUrl;
            if (_lock == null)
                _lock = new object();
        }

        /// <summary>
        /// Blocks until any other run in the process has finished, then runs ExecuteCodeSafe
        /// through SharePoint's elevated-privileges call, so the site and web objects opened inside
        /// run under the application pool identity rather than the caller's.
        /// </summary>
        public void Run()
        {
            lock (_lock)
            {
                SPSecurity.CodeToRunElevated internalExecution = new SPSecurity.CodeToRunElevated(ExecuteCodeSafe);
                if (internalExecution != null)
                    SPSecurity.RunWithElevatedPrivileges(internalExecution);
            }
        }

        /// <summary>
        /// Returns at once without waiting for the sync and gives the caller no signal when it
        /// ends; a second call simply waits behind the lock.
        /// </summary>
        public void RunAsync()
        {
            Thread backgroundThread = new Thread(new ThreadStart(Run));
            backgroundThread.Start();
        }

        /// <summary>
        /// Everything runs on one Entities context. The setup steps before the try block are
        /// outside its catch, so an exception there goes straight to Run's caller.
        /// </summary>
        private void ExecuteCodeSafe()
        {
            SPSite siteCollection = new SPSite(_siteCollectionUrl);

            if (siteCollection != null)
            {
                //Get Schema Name
                string schema = "dbo";
                string connectionString = "";
                // The default DataMapping is kept unless a mapping is keyed by this collection's
                // server-relative URL without its leading slash: "/sites/a" looks up "sites/a",
                // while the root collection "/" trims to nothing and keeps the default.
                IConfigurationManager configuration = Slam.ComponentService.GetInstance<IConfigurationManager>();
                var dataMapping = configuration.DataMapping;
                string relativePath = siteCollection.ServerRelativeUrl.TrimStart('/');
                if (!String.IsNullOrEmpty(relativePath) && configuration.DataMappings.ContainsKey(relativePath))
                {
                    dataMapping = configuration.DataMappings[relativePath];
                }

                // Schema and connection name are read from the mapping only with the XML
                // configuration manager; otherwise the schema stays "dbo" and the connection name
                // stays empty.
                if (configuration is XmlConfigurationManager)
                {
                    schema = (dataMapping as XmlSqlDataMapping).GetDataSchema();
                    connectionString = (dataMapping as XmlSqlDataMapping).GetConnectionString();
                }

                // An empty name selects the section's default connection string; any value from
                // the mapping is used as a name and looked up in the ConnectionStrings section.
                if (string.IsNullOrEmpty(connectionString))
                    connectionString = configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default;
                else
                    connectionString = configuration.GetSection<ConnectionStringSection>("ConnectionStrings").GetConnectionString(connectionString);

                string modelName = "Data.SlamCms";

                EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
                builder.Provider = "System.Data.SqlClient";
                // Example: "Server=s;Database=d;" becomes "Server=s;Database=d;Persist Security
                // Info=True;". This is a plain substring test, so a string that already mentions
                // the key is left untouched, whatever its value.
                if (!connectionString.Contains("Persist Security Info"))
                    connectionString = connectionString.TrimEnd(';') + ";Persist Security Info=True;";
                builder.ProviderConnectionString = connectionString;
                builder.Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", modelName);

                Entities dbContext = new Entities(builder.ToString());
                // Runs before any query on the context; the raw commands below receive the same
                // schema through string.Format.
                dbContext.SetStoreSchema(modelName, schema);

                // Each table is created only when its check query yields 0, and FirstOrDefault
                // also yields 0 when the query returns no rows. The order is Group, then
                // GroupSite, then UserGroup.
                if (dbContext.ExecuteStoreQuery<int>(string.Format(Queries.VerifyTableExists, schema, "Group")).FirstOrDefault() == 0)
                {
                    dbContext.ExecuteStoreCommand(string.Format(Queries.CreateGroupTable, schema));
                }
                if (dbContext.ExecuteStoreQuery<int>(string.Format(Queries.VerifyTableExists, schema, "GroupSite")).FirstOrDefault() == 0)
                {
                    dbContext.ExecuteStoreCommand(string.Format(Queries.CreateGroupSiteTable, schema));
                }
                if (dbContext.ExecuteStoreQuery<int>(string.Format(Queries.VerifyTableExists, schema, "UserGroup")).FirstOrDefault() == 0)
                {
                    dbContext.ExecuteStoreCommand(string.Format(Queries.CreateUserGroupTable, schema));
                }

                // The IsSynched column is added on every run with no existence check here, while
                // each table's update trigger is added only when missing. The last two arguments
                // name the table's key columns: GroupID and SiteID here, UserID and GroupID for
                // UserGroup.
                dbContext.ExecuteStoreCommand(string.Format(Queries.AddIsSynchedColumn, schema, "GroupSite"));
                if (dbContext.ExecuteStoreQuery<int>(string.Format(Queries.VerifySynchUpdateTriggerExists, schema, "GroupSite")).FirstOrDefault() == 0)
                {
                    dbContext.ExecuteStoreCommand(string.Format(Queries.AddSynchUpdateTrigger, schema, "GroupSite", "GroupID", "SiteID"));
                }

                dbContext.ExecuteStoreCommand(string.Format(Queries.AddIsSynchedColumn, schema, "UserGroup"));
                if (dbContext.ExecuteStoreQuery<int>(string.Format(Queries.VerifySynchUpdateTriggerExists, schema, "UserGroup")).FirstOrDefault() == 0)
                {
                    dbContext.ExecuteStoreCommand(string.Format(Queries.AddSynchUpdateTrigger, schema, "UserGroup", "UserID", "GroupID"));
                }

                bool synchronised = false;
                try
                {
                    // Finds this collection's row by its SharePoint ID, or inserts one with the
                    // server-relative URL and saves it at once so the Site rows created below can
                    // refer to it.
                    var siteCollectionItem = dbContext.SiteCollections.Where(item => item.SiteCollectionID == siteCollection.ID).FirstOrDefault();
                    if (siteCollectionItem == null)
                    {
                        var siteCollectionEntity = new SiteCollection();
                        siteCollectionEntity.SiteCollectionID = siteCollection.ID;
                        siteCollectionEntity.ServerRelativeUrl = siteCollection.ServerRelativeUrl;

                        dbContext.AddToSiteCollections(siteCollectionEntity);
                        dbContext.SaveChanges(true);

                        siteCollectionItem = siteCollectionEntity;
                    }

                    // Maps a SharePoint group ID to a database GroupID for each group already
                    // linked to a site of this collection. When two rows share a SharePoint ID,
                    // the first one met is kept.
                    Dictionary<int, int> currentGroups = new Dictionary<int, int>();
                    // Gives "9223372036854775807", which becomes the name of a newly created
                    // administrators group.
                    string maxValue = Convert.ToString(long.MaxValue);
                    List<Site> siteItems = dbContext.Sites.Include("Groups").Where(s => s.SiteCollection.SiteCollectionID == siteCollection.ID).ToList();
                    foreach (Site siteItem in siteItems)
                    {
                        foreach (Group group in siteItem.Groups)
                        {
                            if (!currentGroups.ContainsKey(group.SiteCollectionGroupID))
                                currentGroups.Add(group.SiteCollectionGroupID, group.GroupID);
                        }
                    }

                    Group AdministratorsGroup = null;
                    // SharePoint group ID 0 serves as the key of the administrators group. If
                    // there is no map entry, or its row no longer loads, a new group with all five
                    // rights is created.
                    if (currentGroups.ContainsKey(0))
                    {
                        int groupId = currentGroups[0];
                        AdministratorsGroup = dbContext.Groups.Where(g => g.GroupID == groupId).FirstOrDefault();
                    }
                    if (AdministratorsGroup == null)
                    {
                        AdministratorsGroup = new Group();
                        AdministratorsGroup.SiteCollectionGroupID = 0;
                        AdministratorsGroup.Name = maxValue;
                        AdministratorsGroup.Add = true;
                        AdministratorsGroup.Approve = true;
                        AdministratorsGroup.Delete = true;
                        AdministratorsGroup.Edit = true;
                        AdministratorsGroup.View = true;

                        dbContext.AddToGroups(AdministratorsGroup);
                        // Saved here, before its GroupID is copied into the map and formatted into
                        // the raw commands below.
                        dbContext.SaveChanges(true);
                    }
                    if (!currentGroups.ContainsKey(AdministratorsGroup.SiteCollectionGroupID))
                        currentGroups.Add(AdministratorsGroup.SiteCollectionGroupID, AdministratorsGroup.GroupID);

                    // The using block disposes RootWeb once the administrators have been handled.
                    using (SPWeb topWeb = siteCollection.RootWeb)
                    {
                        foreach (SPUser admin in topWeb.SiteAdministrators)
                        {
                            // Keeps only the text after the last "|", so "x|y|name" gives "name";
                            // a name without "|" is used whole. Users are matched on this value,
                            // so two logins that end in the same text map to one User row.
                            string userName = admin.LoginName.Contains("|") ? admin.LoginName.Split('|').Last() : admin.LoginName;

                            var userItem = dbContext.Users.Where(u => u.UserName == userName).FirstOrDefault();
                            if (userItem == null)
                            {
                                userItem = new User();
                                userItem.UserName = userName;
                                userItem.Name = admin.Name;
                                userItem.Groups.Add(AdministratorsGroup);
                                userItem.Email = admin.Email;
                                // Takes the two-letter code of the running thread's culture, so
                                // "en-US" gives "en".
                                userItem.Language = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

                                dbContext.AddToUsers(userItem);
                                dbContext.SaveChanges(true);
                            }
                            else
                            {
                                // Only empty fields are filled, so Name, Email and Language
                                // already in the database are never overwritten. When the user is
                                // already in the group, these changes reach the database only at a
                                // later SaveChanges on this context.
                                if (String.IsNullOrEmpty(userItem.Name))
                                    userItem.Name = admin.Name;
                                if (String.IsNullOrEmpty(userItem.Email))
                                    userItem.Email = admin.Email;
                                if (String.IsNullOrEmpty(userItem.Language))
                                    userItem.Language = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

                                //Check to see if the user is in the administrators group
                                userItem.Groups.Load();
                                // A missing membership is added through the context; an existing
                                // one is marked by the UpdateIsSynched command on its UserGroup
                                // row, keyed by UserID and GroupID.
                                if (userItem.Groups.Where(g => g.GroupID == AdministratorsGroup.GroupID).FirstOrDefault() == null)
                                {
                                    userItem.Groups.Add(AdministratorsGroup);
                                    dbContext.SaveChanges(true);
                                }
                                else
                                {
                                    dbContext.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched, schema, "UserGroup", "UserID", "GroupID", userItem.UserID.ToString(), AdministratorsGroup.GroupID.ToString()));
                                }
                            }
                        }
                    }

                    // Each web gets a Site row keyed by its ID if it has none, and is linked to
                    // the administrators group. Each web is disposed at the end of its own pass.
                    foreach (SPWeb web in siteCollection.AllWebs)
                    {
                        var siteItem = dbContext.Sites.Where(s => s.SiteID == web.ID).FirstOrDefault();
                        if (siteItem == null)
                        {
                            siteItem = new Site();
                            siteItem.SiteID = web.ID;
                            siteItem.Title = web.Title;
                            siteItem.Name = web.Name;
                            // The URL is stored relative to the collection: for collection
                            // "/sites/a", web "/sites/a/news" gives "/news". A web whose own URL
                            // is "/" keeps "/".
                            siteItem.Url = web.ServerRelativeUrl == "/" ? web.ServerRelativeUrl : web.ServerRelativeUrl.Substring(siteCollection.ServerRelativeUrl.Length) ;
                            siteItem.SiteCollection = siteCollectionItem;

                            dbContext.AddToSites(siteItem);
                            dbContext.SaveChanges(true);
                        }

                        // Same pattern as the memberships: a missing GroupSite link is added, an
                        // existing one is marked, and SaveChanges runs in both branches.
                        if (AdministratorsGroup != null)
                        {
                            AdministratorsGroup.Sites.Load();
                            if (AdministratorsGroup.Sites.Where(s=>s.SiteID == web.ID).FirstOrDefault() == null)
                            {
                                AdministratorsGroup.Sites.Add(siteItem);
                            }
                            else
                            {
                                dbContext.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched, schema, "GroupSite", "GroupID", "SiteID", AdministratorsGroup.GroupID.ToString(), siteItem.SiteID.ToString()));
                            }
                            dbContext.SaveChanges(true);
                        }

                        foreach (SPGroup group in web.Groups)
                        {
                            // The web's role assignment for this group; its role definition
                            // bindings decide the group's five rights below.
                            var breakingParentRoleAssignments = web.RoleAssignments.GetAssignmentByPrincipal(group);
                            Group groupItem = null;

                            // A group already in the map is reused by its database ID, so a
                            // SharePoint group seen on several webs keeps a single row. Otherwise
                            // only the groups linked to this Site row are searched by SharePoint
                            // ID.
                            if (currentGroups.ContainsKey(group.ID))
                            {
                                int groupId = currentGroups[group.ID];
                                groupItem = dbContext.Groups.Where(g => g.GroupID == groupId).FirstOrDefault();
                            }
                            else
                            {
                                siteItem.Groups.Load();
                                groupItem = siteItem.Groups.Where(g => g.SiteCollectionGroupID == group.ID).FirstOrDefault();
                            }

                            if (groupItem == null)
                            {
                                groupItem = new Group();
                                groupItem.SiteCollectionGroupID = group.ID;
                                groupItem.Name = group.Name;

                                // Each binding adds its rights to the five flags, so with several
                                // bindings the group holds every right granted by any of them. With
                                // no bindings, a new group keeps the flags it was created with.
                                foreach (SPRoleDefinition role in breakingParentRoleAssignments.RoleDefinitionBindings.Cast<SPRoleDefinition>())
                                {
                                    // BasePermissions.ToString() lists the flag names separated by
                                    // commas, and a right is granted when that text contains the
                                    // named flag. A mask equal to long.MaxValue grants all five
                                    // without the name test.
                                    groupItem.Add = groupItem.Add || role.BasePermissions.ToString().Contains(SPBasePermissions.AddListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.Approve = groupItem.Approve || role.BasePermissions.ToString().Contains(SPBasePermissions.ApproveItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.Delete = groupItem.Delete || role.BasePermissions.ToString().Contains(SPBasePermissions.DeleteListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.Edit = groupItem.Edit || role.BasePermissions.ToString().Contains(SPBasePermissions.EditListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.View = groupItem.View || role.BasePermissions.ToString().Contains(SPBasePermissions.ViewListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                }

                                // The new group is linked to this site and saved at once, before
                                // its GroupID is entered in the map and used for its members'
                                // links.
                                groupItem.Sites.Add(siteItem);

                                dbContext.AddToGroups(groupItem);
                                dbContext.SaveChanges(true);
                            }
                            else
                            {
                                groupItem.Name = group.Name;

                                // Rights on an existing group are taken again from this web, so a
                                // group shared by several webs ends with the rights of the last
                                // web processed; its bindings on this web add up.
                                groupItem.Add = groupItem.Approve = groupItem.Delete = groupItem.Edit = groupItem.View = false;
                                foreach (SPRoleDefinition role in breakingParentRoleAssignments.RoleDefinitionBindings.Cast<SPRoleDefinition>())
                                {
                                    groupItem.Add = groupItem.Add || role.BasePermissions.ToString().Contains(SPBasePermissions.AddListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.Approve = groupItem.Approve || role.BasePermissions.ToString().Contains(SPBasePermissions.ApproveItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.Delete = groupItem.Delete || role.BasePermissions.ToString().Contains(SPBasePermissions.DeleteListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.Edit = groupItem.Edit || role.BasePermissions.ToString().Contains(SPBasePermissions.EditListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                    groupItem.View = groupItem.View || role.BasePermissions.ToString().Contains(SPBasePermissions.ViewListItems.ToString()) || (long)role.BasePermissions == long.MaxValue;
                                }

                                // Same linking as for the administrators group: a missing link to
                                // this site is added, an existing one is marked through
                                // UpdateIsSynched.
                                groupItem.Sites.Load();
                                if (groupItem.Sites.Where(s => s.SiteID == web.ID).FirstOrDefault() == null)
                                {
                                    groupItem.Sites.Add(siteItem);
                                }
                                else
                                {
                                    dbContext.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched, schema, "GroupSite", "GroupID", "SiteID", groupItem.GroupID.ToString(), siteItem.SiteID.ToString()));
                                }
                                dbContext.SaveChanges(true);
                            }

                            // New groups go into the map so that later webs find them by
                            // SharePoint ID instead of creating another row.
                            if (!currentGroups.ContainsKey(groupItem.SiteCollectionGroupID))
                                currentGroups.Add(groupItem.SiteCollectionGroupID, groupItem.GroupID);

                            // Members are handled like site administrators but joined to this
                            // group: new users are created already in it, and existing ones either
                            // gain the membership or have their UserGroup row marked.
                            foreach (SPUser members in group.Users)
                            {
                                string userName = members.LoginName.Contains("|") ? members.LoginName.Split('|').Last() : members.LoginName;

                                var userItem = dbContext.Users.Where(u => u.UserName == userName).FirstOrDefault();
                                if (userItem == null)
                                {
                                    userItem = new User();
                                    userItem.UserName = userName;
                                    userItem.Name = members.Name;
                                    userItem.Groups.Add(groupItem);
                                    userItem.Email = members.Email;
                                    userItem.Language = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

                                    dbContext.AddToUsers(userItem);
                                    dbContext.SaveChanges(true);
                                }
                                else
                                {
                                    //Check to see if the user is in this list
                                    userItem.Groups.Load();
                                    if (userItem.Groups.Where(g => g.GroupID == groupItem.GroupID).FirstOrDefault() == null)
                                    {
                                        userItem.Groups.Add(groupItem);
                                        dbContext.SaveChanges(true);
                                    }
                                    else
                                    {
                                        dbContext.ExecuteStoreCommand(string.Format(Queries.UpdateIsSynched, schema, "UserGroup", "UserID", "GroupID", userItem.UserID.ToString(), groupItem.GroupID.ToString()));
                                    }
                                }
                            }

                        }

                        web.Dispose();
                    }
                    // Set only when every web and group has been processed without an exception.
                    synchronised = true;
                }
                catch (Exception ex)
                {
                    // Any exception during the sync is logged with its full text and not rethrown,
                    // so the cleanup below still runs, with synchronised left false.
                    var Logger = Slam.ComponentService.GetInstance<Slam.Logging.ILogger>();
                    Logger.LogMessage("Exception", "User Group Synchronizer Exception: " + ex.ToString());
                }

                siteCollection.Dispose();
                // After a complete run, stale links are cleared while the IsSynched column still
                // exists. The column and triggers are dropped only after this.
                if (synchronised)
                {
                    // Both commands take this collection's ID as text and are skipped after a
                    // failed run, so a partial pass removes no links.
                    dbContext.ExecuteStoreCommand(string.Format(Queries.ClearNonSynchedSiteCollectionUserGroupData, schema, "UserGroup", siteCollection.ID.ToString()));
                    dbContext.ExecuteStoreCommand(string.Format(Queries.ClearNonSynchedSiteCollectionGroupSiteData, schema, "GroupSite", siteCollection.ID.ToString()));
                }
                // These run whether or not the sync completed; the next run adds the column and
                // triggers again at its start.
                dbContext.ExecuteStoreCommand(string.Format(Queries.RemoveSynchUpdateTrigger, schema, "GroupSite"));
                dbContext.ExecuteStoreCommand(string.Format(Queries.RemoveSynchUpdateTrigger, schema, "UserGroup"));
                dbContext.ExecuteStoreCommand(string.Format(Queries.RemoveIsSynchedColumn, schema, "GroupSite"));
                dbContext.ExecuteStoreCommand(string.Format(Queries.RemoveIsSynchedColumn, schema, "UserGroup"));

                // Cached core, tag and user data are invalidated after every run that reaches this
                // point, so the next read loads the updated rows.
                Core.SlamCmsContext.Data.Cache.InvalidateCore();
                Core.SlamCmsContext.Data.Cache.InvalidateTags();
                Core.SlamCmsContext.Data.Cache.InvalidateUsers();
            }
        }    
    
    }
}
