/*
 * PowerShell cmdlet New-PublishingSite creates a subsite under the web at ParentSiteUrl from a
 * named web template, unless a web already exists at NewSiteUrl. For a new web it turns on shared
 * navigation and links the site under the parent's "Sites" Quick Launch heading. SetPermissions
 * then gives the web its own permissions and role definitions, makes sure three groups exist,
 * creates a publish role from Contribute plus ApproveItems when it is missing, and binds roles to
 * the groups. Optional group and role names fall back to defaults when they are empty. On failure,
 * messages are written to the pipeline and the exception is rethrown.
 */
using System;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.PowerShell;
using SlamCms.SharePoint.PowerShell;

namespace SlamCms.SharePoint.PowerShell
{
    [Cmdlet(VerbsCommon.New, "PublishingSite")]
    public class SpCmdletNewPublishingSite : SPCmdlet
    {
        [Parameter(Mandatory = true)]
        public string ParentSiteUrl { get; set; }

        [Parameter(Mandatory = true)]
        public string NewSiteName { get; set; }

        [Parameter(Mandatory = true)]
        public string NewSiteUrl { get; set; }

        [Parameter(Mandatory = true)]
        public string GroupOwner { get; set; }

        [Parameter(Mandatory = true)]
        public string WebTemplateName { get; set; }

        /// <summary>
        /// The four optional names below replace their defaults only when they are non-empty.
        /// </summary>
        [Parameter(Mandatory = false)]
        public string PublisherGroupName { get; set; }

        [Parameter(Mandatory = false)]
        public string EditorGroupName { get; set; }

        [Parameter(Mandatory = false)]
        public string EditorRoleName { get; set; }

        [Parameter(Mandatory = false)]
        public string PublisherRoleName { get; set; }

        /// <summary>
        /// The defaults used when the matching optional parameter is null or empty.
        /// </summary>
        private string DefaultEditorGroupName
        {
            get { return "Editors"; }
        }

        private string DefaultPublisherGroupName
        {
            get { return "Publishers"; }
        }

        private string DefaultPublisherRoleName
        {
            get { return "Publish"; }
        }

        private string ContributeRoleName
        {
            get { return "Contribute"; }
        }

        protected override void
        InternalProcessRecord()
        {
            using (SPSite spSite = new SPSite(ParentSiteUrl))
            {
                using (SPWeb spWeb = spSite.OpenWeb())
                {
                    SPWebTemplate template = null;

                    try
                    {
                        // The template is looked up in the parent web's language, which is also
                        // the language passed to Webs.Add. An unknown name makes the lookup throw,
                        // which is reported and rethrown.
                        template = spSite.GetWebTemplates(spWeb.Language)[WebTemplateName];
                    }
                    catch (Exception ex)
                    {
                        WriteObject("Web Template " + this.WebTemplateName + " can not be found.");
                        throw ex;
                    }

                    try
                    {
                        // A web that is found and exists is left untouched: nothing is created and
                        // no permissions change, so running again against the same URL does
                        // nothing.
                        SPWeb publishingSite = spWeb.Webs[NewSiteUrl];

                        if ((publishingSite == null) || (publishingSite.Exists == false))
                        {
                            // Arguments are URL, title, description (both the site name),
                            // language, template, unique permissions = true, and convert-if-there
                            // = false.
                            SPWeb web =
                                spWeb.Webs.Add(
                                    NewSiteUrl,
                                    NewSiteName,
                                    NewSiteName,
                                    spWeb.Language,
                                    template,
                                    true,
                                    false);

                            // The new web uses the parent's top navigation bar instead of one of
                            // its own.
                            web.Navigation.UseShared = true;

                            var SubsiteNode = new SPNavigationNode(NewSiteName, NewSiteUrl);
                            // The link is added only under the first top-level Quick Launch node
                            // titled exactly "Sites". With no such node, no link is created.
                            foreach (SPNavigationNode node in spWeb.Navigation.QuickLaunch)
                            {
                                if (node.Title == "Sites")
                                {
                                    node.Children.AddAsLast(
                                        SubsiteNode);
                                    break;
                                }
                            }

                            spWeb.Update();

                            // Configure the security
                            web.AllowUnsafeUpdates = true;
                            // Unsafe updates are turned on only for SetPermissions, so its writes
                            // are accepted in this non-form context.
                            SetPermissions(web);
                            web.AllowUnsafeUpdates = false;

                            // Only the web returned by Webs.Add is disposed here. The looked-up
                            // web is disposed below only when it existed.
                            web.Dispose();
                        }

                        if ((publishingSite != null) && (publishingSite.Exists))
                        {
                            publishingSite.Dispose();
                        }
                    }
                    catch (Exception exOuter)
                    {
                        // The message and stack trace go to the pipeline before the original
                        // exception is rethrown.
                        WriteObject("There was an error during the process.");
                        WriteObject("Exception: " + exOuter.Message + " Stack: " + exOuter.StackTrace);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the web unique permissions and role definitions, then binds the editor role (Contribute by default) to editors
        /// and the publish role to both publisher groups.
        /// </summary>
        private void SetPermissions(SPWeb web)
        {
            // Break the inheritance
            web.BreakRoleInheritance(true);
            // Role definitions are copied from the parent so that the Contribute definition read
            // later exists in this web.
            web.RoleDefinitions.BreakInheritance(true, false);
            web.Update();

            // The owner is resolved here and used as both owner and default member of every group
            // created below.
            var defaultSiteOwner = web.EnsureUser(GroupOwner);

            // Editor Group
            var defaultEditorsGroupName = DefaultEditorGroupName;
            if (!string.IsNullOrEmpty(EditorGroupName))
            {
                defaultEditorsGroupName = EditorGroupName;
            }
            // For example, NewSiteName "News" with no EditorGroupName gives the group name "News
            // Editors".
            defaultEditorsGroupName = string.Format("{0} {1}", NewSiteName, defaultEditorsGroupName);
            try
            {
                // A missing group makes the name lookup throw SPException. The catch tells that
                // case apart from other errors by message text, creating the group for the first
                // and rethrowing the rest.
                var groupEditors = web.SiteGroups[defaultEditorsGroupName];
            }
            catch (SPException se)
            {
                if (se.Message.Contains("Group cannot be found"))
                {
                    // The new group's description is set to its name.
                    web.SiteGroups.Add(defaultEditorsGroupName, defaultSiteOwner, defaultSiteOwner, defaultEditorsGroupName);
                }
                else
                {
                    throw se;
                }
            }

            // Publisher Group
            var defaultPublisherGroupName = DefaultPublisherGroupName;
            if (!string.IsNullOrEmpty(PublisherGroupName))
            {
                defaultPublisherGroupName = PublisherGroupName;
            }
            // For example, NewSiteName "News" with PublisherGroupName "Approvers" gives "News
            // Approvers".
            defaultPublisherGroupName = string.Format("{0} {1}", NewSiteName, defaultPublisherGroupName);
            try
            {
                var groupPublishers = web.SiteGroups[defaultPublisherGroupName];
            }
            catch (SPException se)
            {
                if (se.Message.Contains("Group cannot be found"))
                {
                    web.SiteGroups.Add(defaultPublisherGroupName, defaultSiteOwner, defaultSiteOwner, defaultPublisherGroupName);
                }
                else
                {
                    throw se;
                }
            }

            // Global Publishers Group
            var defaultGlobalPublisherGroupName = "Global " + DefaultPublisherGroupName;
            try
            {
                var groupPublishers = web.SiteGroups[defaultGlobalPublisherGroupName];
            }
            catch (SPException se)
            {
                if (se.Message.Contains("Group cannot be found"))
                {
                    web.SiteGroups.Add(defaultGlobalPublisherGroupName, defaultSiteOwner, defaultSiteOwner, defaultGlobalPublisherGroupName);
                }
                else
                {
                    throw se;
                }
            }

            var publishRoleName = DefaultPublisherRoleName;
            if (!string.IsNullOrEmpty(PublisherRoleName))
            {
                publishRoleName = PublisherRoleName;
            }

            // This lookup is case-sensitive. If it finds nothing, a new definition is built.
            var publishRoleDefinition = web.RoleDefinitions.Cast<SPRoleDefinition>().Where(rd => rd.Name == publishRoleName).FirstOrDefault();

            // If it does not exist, we will create it
            if (publishRoleDefinition == null)
            {
                // The new role copies Contribute. Replace changes every "Can", so a description of
                // "Can view" becomes "Can approve, view".
                publishRoleDefinition = new SPRoleDefinition(web.RoleDefinitions[ContributeRoleName]);
                publishRoleDefinition.Name = publishRoleName;
                publishRoleDefinition.Description = publishRoleDefinition.Description.Replace("Can", "Can approve,");
                publishRoleDefinition.BasePermissions = publishRoleDefinition.BasePermissions | SPBasePermissions.ApproveItems;
                web.RoleDefinitions.Add(publishRoleDefinition);
                web.Update();
            }

            // The definition is fetched again, case-insensitively, from the web's collection so
            // that the bindings below use the stored definition.
            publishRoleDefinition = web.RoleDefinitions.Cast<SPRoleDefinition>().FirstOrDefault(def => def.Name.Equals(publishRoleName, StringComparison.OrdinalIgnoreCase));

            // The group name indexers below succeed because each group was found or created above.
            SPRoleAssignment publisherRoleAssignment = new SPRoleAssignment(web.SiteGroups[defaultPublisherGroupName]);
            publisherRoleAssignment.RoleDefinitionBindings.Add(publishRoleDefinition);
            web.RoleAssignments.Add(publisherRoleAssignment);

            SPRoleAssignment editorsRoleAssignment = new SPRoleAssignment(web.SiteGroups[defaultEditorsGroupName]);
            var editorRoleName = ContributeRoleName;
            if (!string.IsNullOrEmpty(EditorRoleName))
            {
                editorRoleName = EditorRoleName;
            }
            // Editors get Contribute unless EditorRoleName names another existing role.
            editorsRoleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions[editorRoleName]);
            web.RoleAssignments.Add(editorsRoleAssignment);

            SPRoleAssignment globalPublishersAssignment = new SPRoleAssignment(web.SiteGroups[defaultGlobalPublisherGroupName]);
            // The shared global group receives the same publish role as the site's own publishers.
            globalPublishersAssignment.RoleDefinitionBindings.Add(publishRoleDefinition);
            web.RoleAssignments.Add(globalPublishersAssignment);

            // A final update saves the three role assignments added above.
            web.Update();
        }
    }
}
