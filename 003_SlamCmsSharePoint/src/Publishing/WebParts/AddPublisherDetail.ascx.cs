/*
 * Lets an administrator give one user membership in role groups and ownership of topic tags, then
 * mirrors the group changes into SharePoint site groups. In New mode it lists every user; in Edit
 * mode it loads one user by UserID and preselects that user's current groups and tags. Each button
 * handler reads the user ID from hdnSelectedUser, reloads the user with groups, sites and tags,
 * and applies the choices. Those choices come from hidden fields as semicolon-separated IDs.
 * Changes are saved to the entity store before the SharePoint groups are updated, cached data is
 * invalidated, and the response is replaced by a script that closes the hosting modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Entity.Core.Objects;
using System.Web.Hosting;
using SlamCms.Data;
using SlamCms.Web;
using SlamCms.SharePoint;
using SlamCms.SharePoint.Core;
using SlamCmsContext = SlamCms.SharePoint.Core.SlamCmsContext;
using DataModel = SlamCms.SharePoint.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    public class AddPublisherDetail : UserControl
    {
        protected HtmlSelect selectUsers;
        protected HtmlInputText txtUser;
        protected HtmlSelect selectRoles;
        protected HtmlSelect selectTopics;
        protected Button btnAddUser;
        protected Button btnSaveUser;
        protected Button btnCancel;
        protected Button btnDelete;
        protected TextBox txtDisplay;
        protected HiddenField hdnSelectedRoles;
        protected HiddenField hdnSelectedTopics;
        protected HiddenField hdnSelectedUser;
        protected Literal ltError;

        /// <summary>
        /// Decides which controls are shown and whether an existing user is loaded on first
        /// display. Only New and Edit show anything.
        /// </summary>
        public ControlMode Mode { get; set; }
        /// <summary>
        /// Read only in Edit mode, to find the user whose name, groups and tags are shown.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Semicolon-separated keywords. A group counts as a role when its name contains any
        /// non-empty keyword, so "Zone Editors" matches "Editors". Empty entries, such as the one
        /// left by a trailing semicolon, never match.
        /// </summary>
        private string _roleKeywords = "Publishers;Editors";

        public string RoleKeywords 
        { 
            get
            {
                return _roleKeywords;
            }
            set
            {
                _roleKeywords = value;
            }
        }

        /// <summary>
        /// Scripts and styles are registered on every request. The lists are filled only on the
        /// first load, so on a postback they keep their view state and the handlers read the
        /// selection from the hidden fields.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.ClientScript.RegisterClientScriptInclude("jquery", ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js")); 
            Page.ClientScript.RegisterClientScriptInclude("jquery.ui.core", ResolveUrl("~/_layouts/inc/jquery.ui.core.js")); 
            Page.ClientScript.RegisterClientScriptInclude("jquery.ui.widget", ResolveUrl("~/_layouts/inc/jquery.ui.widget.js")); 
            Page.ClientScript.RegisterClientScriptInclude("jquery.ui.position", ResolveUrl("~/_layouts/inc/jquery.ui.position.js")); 
            Page.ClientScript.RegisterClientScriptInclude("jquery.ui.mouse", ResolveUrl("~/_layouts/inc/jquery.ui.mouse.js")); 
            Page.ClientScript.RegisterClientScriptInclude("jquery.ui.autocomplete", ResolveUrl("~/_layouts/inc/jquery.ui.autocomplete.js"));
            Page.ClientScript.RegisterClientScriptInclude("jquery.cookie", ResolveUrl("~/_layouts/inc/jquery.cookie.js")); 
            
            Page.ClientScript.RegisterClientScriptInclude("chosen", ResolveUrl("~/_layouts/inc/chosen.jquery.js"));

            AddCssInclude("~/_layouts/1033/STYLES/SlamCms.Tagging.TagManager.css");
            AddCssInclude("~/_layouts/1033/STYLES/chosen.css");

            // Empty arrays mean nothing is preselected in New mode, or when the Edit user is not
            // found.
            int[] roleIds = new int[0];
            string[] topicIds = new string[0];

            if (!Page.IsPostBack)
            {
                if (Mode == ControlMode.Edit)
                {
                    SlamCms.Data.User user = SlamCmsContext.Data.Users.Where(u => u.UserId.Equals(UserID)).FirstOrDefault();
                    if (user != null)
                    {
                        txtUser.Value = user.Name;
                        hdnSelectedUser.Value = UserID.ToString();
                        roleIds = GetUserRoles(user);
                        topicIds = GetUserTopics(user);
                    }
                }

                if(Mode == ControlMode.New)
                {
                    LoadSelectUsers();
                }

                // Roles and topics are offered in both modes; only the preselection differs.
                LoadSelectRoles(roleIds);
                LoadSelectTopics(topicIds);
                ControlsDisplay();
            }
        }

        private void ControlsDisplay()
        {
            // Resets visibility first, so a control shown for one mode never stays visible in the
            // other.
            HideAll();

            switch(Mode){
                case ControlMode.New:
                    selectUsers.Visible = true;
                    btnAddUser.Visible = true;
                    btnCancel.Visible = true;
                    break;
                case ControlMode.Edit:
                    txtUser.Visible = true;
                    // The user is fixed in Edit mode because the handlers act on the ID in
                    // hdnSelectedUser, not on this text.
                    txtUser.Disabled = true;
                    btnSaveUser.Visible = true;
                    btnDelete.Visible = true;
                    btnCancel.Visible = true;
                    break;
            }
        }

        private void HideAll()
        {
            selectUsers.Visible = false;
            txtUser.Visible = false;
            btnAddUser.Visible = false;
            btnCancel.Visible = false;
            btnDelete.Visible = false;
            btnSaveUser.Visible = false;
        }

        private int[] GetUserRoles(SlamCms.Data.User user)
        {
            // Uses the same keyword and Sites filter as LoadSelectRoles, so the returned IDs match
            // option values in selectRoles.
            var keys = RoleKeywords.Split(';');

            return user.Groups.Where(g => keys.Any(k => !string.IsNullOrEmpty(k) && g.Name.Contains(k)) && g.Sites != null).Select(i => i.GroupId).ToArray();
        }

        private string[] GetUserTopics(SlamCms.Data.User user)
        {
            return user.OwnedTags.Select(i => i.TagId).ToArray();
        }

        private void LoadSelectUsers()
        {
            // Option text is "Name(UserName)" and the value is the user ID. ToDictionary throws if
            // two users share an ID.
            var users = SlamCmsContext.Data.Users.ToDictionary(u => u.UserId, u => u.Name + "(" + u.UserName + ")");
            
            foreach (var i in users)
            {
                selectUsers.Items.Add(new ListItem(i.Value, i.Key.ToString()));
            }
        }

        private void LoadSelectRoles(int[] selectedRolesID)
        {
            var keys = RoleKeywords.Split(';');

            List<ListItem> items = new List<ListItem>();
            // Candidate role groups must match a keyword, have a Sites collection and have a
            // non-zero SiteCollectionGroupId.
            List<SlamCms.Data.Group> groups = SlamCmsContext.Data.Groups.Where(g => keys.Any(k => !string.IsNullOrEmpty(k) && g.Name.Contains(k)) && g.Sites != null && g.SiteCollectionGroupId != 0).Select(g => g).ToList();
            if (groups != null)
            {

                foreach (SlamCms.Data.Group group in groups)
                {
                    ListItem i = null;

                    var IsSelectedGroup = selectedRolesID.Contains(group.GroupId);

                    // Groups with sites are labelled with the first zone title of their first
                    // site. For example, zone "News" and group "News Editors" give "News:News
                    // Editors". With no zone there is no prefix.
                    if (group.Sites.Count > 0)
                    {
                        var zone = group.Sites.FirstOrDefault().Zones.FirstOrDefault();
                        var name = (zone != null ? (zone.Title + ":") : string.Empty) + group.Name;
                        var value = group.GroupId.ToString();

                        // Skips a group ID that is already listed. This check runs only for groups
                        // that have sites.
                        if (items.Where(o => o.Value.Equals(value)).FirstOrDefault() == null)
                        {
                            i = new ListItem(name, value);
                            i.Selected = IsSelectedGroup;

                            items.Add(i);
                        }
                    }
                    else
                    {
                        i = new ListItem(group.Name, group.GroupId.ToString());
                        i.Selected = IsSelectedGroup;
                        items.Add(i);
                    }

                }

                // Options are added once, sorted by their visible text.
                selectRoles.Items.AddRange(items.OrderBy(o=>o.Text).ToArray());

            }
        }

        private void LoadSelectTopics(string[] selectedTopicsID)
        {
            // Only tags with an Identifier are offered.
            List<SlamCms.Data.Tag> tags = SlamCmsContext.Data.Tags.Where(n => !string.IsNullOrEmpty(n.Identifier)).ToList();
            Dictionary<string, string> uniqueList = new Dictionary<string, string>();

            foreach (SlamCms.Data.Tag t in tags)
            {
                // The first tag seen for a TagId wins. Its text is "DisplayName (Identifier)", or
                // just the Identifier when there is no display name, e.g. "Sports (sports)" or
                // "sports".
                if (!uniqueList.ContainsKey(t.TagId))
                {
                    uniqueList.Add(t.TagId, !string.IsNullOrEmpty(t.DisplayName) ? t.DisplayName + " (" + t.Identifier + ")" : t.Identifier);
                }
            }

            foreach (KeyValuePair<string, string> i in uniqueList)
            {
                ListItem item = new ListItem(i.Value, i.Key);
                item.Selected = selectedTopicsID.Contains(i.Key);
                selectTopics.Items.Add(item);
            }
        }

        private void AddCssInclude(string url)
        {
            // Builds the exact link markup so that an identical tag already in the header can be
            // detected.
            string include = string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" media=\"all\" />", ResolveUrl(url));

            // Skips the insert when the same literal is already present. This keeps the header
            // free of duplicates when the control appears more than once.
            bool exists = Page.Header.Controls.Cast<Control>().OfType<LiteralControl>().Any(c => c.Text == include);

            if (!exists)
            {
                Page.Header.Controls.Add(new LiteralControl(include));

            }
        }

        protected void AddUser_OnClick(object sender, EventArgs e)
        {
            // Loads every user with the included groups, sites, site collections and tags into
            // memory, then picks the one whose ID is in hdnSelectedUser.
            DataModel.User user = SlamCmsContext.Entities.Users.Include("Groups").Include("Groups.Sites").Include("Groups.Sites.SiteCollection").Include("Tags").ToList().Where(u => u.UserID.Equals(int.Parse(hdnSelectedUser.Value))).FirstOrDefault();
            try
            {
                AddUserAssociations(user);

                // Reached only if no exception was thrown. Otherwise the message is shown in
                // ltError and the dialog stays open.
                CloseModalWindow("1");
            }
            catch (Exception ex)
            {
                ltError.Text = ex.Message;
            }
        }

        protected void btnSaveUser_Click(object sender, EventArgs e)
        {
            // Unlike AddUser_OnClick, there is no try/catch here, so an exception during the
            // update propagates.
            DataModel.User user = SlamCmsContext.Entities.Users.Include("Groups").Include("Groups.Sites").Include("Groups.Sites.SiteCollection").Include("Tags").ToList().Where(u => u.UserID.Equals(int.Parse(hdnSelectedUser.Value))).FirstOrDefault();

            UpdateUser(user);

            CloseModalWindow("1");
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            DataModel.User user = SlamCmsContext.Entities.Users.Include("Groups").Include("Groups.Sites").Include("Groups.Sites.SiteCollection").Include("Tags").ToList().Where(u => u.UserID.Equals(int.Parse(hdnSelectedUser.Value))).FirstOrDefault();

            // Removes only the role-keyword groups and all tags; the user record itself stays.
            CleanUserAssociations(user);

            CloseModalWindow("1");
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes the dialog with result 0; the save, add and delete paths pass 1.
            CloseModalWindow("0");
        }

        private void CloseModalWindow(string result)
        {
            // Clearing the buffer and ending the response means the page markup is never rendered.
            // The browser receives only the script that calls commonModalDialogClose on the
            // hosting frame element.
            Page.Response.Clear();
            Page.Response.Write(string.Format("<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, 1);</script>", result));
            Page.Response.End();
        }

        private void AddUserAssociations(DataModel.User user)
        {
            if (user != null)
            {
                var keys = RoleKeywords.Split(';');

                var usergroups = user.Groups.ToList().Where(g => keys.Any(k => !string.IsNullOrEmpty(k) && g.Name.Contains(k)) && g.Sites != null);
                // Refuses to add a user who already holds any role-keyword group. This check and
                // the tag check below both throw before SaveChanges, so nothing is written.
                if (usergroups.Count() > 0)
                {
                    throw new Exception("This user already exists and has roles assigned. Please update the existing user.");
                }

                var groupsToAdd = GetGroups();
                foreach (var group in groupsToAdd)
                {
                    user.Groups.Add(group);
                }

                if (user.Tags.Count > 0)
                {
                    throw new Exception("This user already exists and has topics assigned. Please update the existing user.");
                }

                var topicsToAdd = GetTopics();
                foreach (var topic in topicsToAdd)
                {
                    user.Tags.Add(topic);
                }
                // Groups and tags are saved in one call before SharePoint is touched. A SharePoint
                // failure after this point leaves the stored changes in place.
                SlamCmsContext.Entities.SaveChanges();

                //Update SharePoint Groups
                UpdateSharePointGroups(user, groupsToAdd, true);

                // Invalidates the cached users, core data and tags so that SlamCmsContext.Data,
                // which Page_Load reads, reflects the change.
                SlamCmsContext.Data.Cache.InvalidateUsers();
                SlamCmsContext.Data.Cache.InvalidateCore();
                SlamCmsContext.Data.Cache.InvalidateTags();
            }
        }

        private void UpdateUser(DataModel.User user)
        {
            if (user != null)
            {
                // Groups and topics are each diffed and saved in a separate SaveChanges call.
                UpdateUserGroups(user);

                UpdateUserTopics(user);

                SlamCmsContext.Data.Cache.InvalidateUsers();
                SlamCmsContext.Data.Cache.InvalidateCore();
                SlamCmsContext.Data.Cache.InvalidateTags();
            }
        }

        private void UpdateUserGroups(DataModel.User user)
        {
            var keys = RoleKeywords.Split(';');

            //Determine whick groups are to be removed
            var userGroups = user.Groups.ToList().Where(g => keys.Any(k => !string.IsNullOrEmpty(k) && g.Name.Contains(k)) && g.Sites != null);
            // If no roles are selected this list is empty, and every current role group is treated
            // as removed.
            var selectedGroups = GetGroups();

            var removedGroups = new List<DataModel.Group>();
            foreach (var ug in userGroups)
            {
                if (!selectedGroups.Any(sg => sg.GroupID.Equals(ug.GroupID)))
                {
                    removedGroups.Add(ug);
                }
            }

            //Determine which groups are to be added
            var addedGroups = new List<DataModel.Group>();
            foreach (var sg in selectedGroups)
            {
                if (!userGroups.Any(ug => ug.GroupID.Equals(sg.GroupID)))
                {
                    addedGroups.Add(sg);
                }
            }

            foreach (var group in removedGroups)
            {
                user.Groups.Remove(group);
            }

            foreach (var group in addedGroups)
            {
                user.Groups.Add(group);
            }


            // The database is saved first, then SharePoint removals run before additions.
            SlamCmsContext.Entities.SaveChanges();

            //Update SharePoint Groups
            UpdateSharePointGroups(user, removedGroups, false);
            UpdateSharePointGroups(user, addedGroups, true);

        }

        private void UpdateUserTopics(DataModel.User user)
        {
            //Determine which topics are to be removed
            var userTopics = user.Tags.ToList();
            var selectedTopics = GetTopics();

            var removedTopics = new List<DataModel.Tag>();
            foreach (var ut in userTopics)
            {
                if (!selectedTopics.Any(st => st.TagID.Equals(ut.TagID)))
                {
                    removedTopics.Add(ut);
                }
            }

            //Determine which topcis are to be added
            var addedTopics = new List<DataModel.Tag>();
            foreach (var st in selectedTopics)
            {
                if (!userTopics.Any(ut => ut.TagID.Equals(st.TagID)))
                {
                    addedTopics.Add(st);
                }
            }

            foreach (var topic in removedTopics)
            {
                user.Tags.Remove(topic);
            }

            foreach (var topic in addedTopics)
            {
                user.Tags.Add(topic);
            }


            SlamCmsContext.Entities.SaveChanges();
        }

        /// <summary>
        /// For each group and each of its sites, this opens the site collection and web by stored
        /// ID and adds or removes the user in the SharePoint group with the same name as the stored
        /// group. Webs not found in AllWebs are skipped.
        /// </summary>
        private void UpdateSharePointGroups(DataModel.User user, List<DataModel.Group> groups, bool IsAdd)
        {
            foreach (var group in groups)
            {
                foreach (var site in group.Sites)
                {
                    using (SPSite spSite = new SPSite(site.SiteCollection.SiteCollectionID))
                    {
                        if (spSite.AllWebs[site.SiteID] != null)
                        {
                            using (SPWeb spWeb = spSite.OpenWeb(site.SiteID))
                            {
                                // Lets this request write to the web.
                                spWeb.AllowUnsafeUpdates = true;

                                // Resolves the user in the web from a claims-encoded Windows login
                                // built from UserName. This call is outside the try, so its errors
                                // are not wrapped with group and site details.
                                var spuser = spWeb.EnsureUser(string.Format("i:0#.w|{0}", user.UserName));

                                try
                                {
                                    SPGroup spGroup = spWeb.Groups[group.Name];
                                    if (spGroup != null && spuser != null)
                                    {
                                        if (IsAdd)
                                        {
                                            spGroup.AddUser(spuser);
                                        }
                                        else
                                        {
                                            spGroup.RemoveUser(spuser);
                                        }
                                    }

                                    spWeb.Update();

                                }
                                catch(Exception spEx){
                                    // Wraps any failure with the group name and web URL and keeps
                                    // the original exception as the inner exception. This stops
                                    // the loop over the remaining groups and sites.
                                    throw new Exception("Group: " + group.Name + " Site: " + spWeb.Url + " Message: " + spEx.Message, spEx);
                                }
                            }
                        }
                    }
                }
            }
        }


        private void CleanUserAssociations(DataModel.User user)
        {
            if (user != null)
            {
                var keys = RoleKeywords.Split(';');

                if (user.Groups != null)
                {
                    List<DataModel.Group> removedGroups = new List<DataModel.Group>();
                    // Candidates are collected into a separate list first, so the user's
                    // collection is not changed while it is being enumerated.
                    foreach (var g in user.Groups.ToList())
                    {
                        if (keys.Any(k => !string.IsNullOrEmpty(k) && g.Name.Contains(k)) && g.Sites != null)
                        {
                            removedGroups.Add(g);
                        }
                    }

                    foreach (var group in removedGroups)
                    {
                        user.Groups.Remove(group);
                    }
                    // Here SharePoint is updated before SaveChanges, the reverse of the add and
                    // update paths. A SharePoint failure therefore leaves the stored groups
                    // unsaved.
                    UpdateSharePointGroups(user, removedGroups, false);

                    SlamCmsContext.Entities.SaveChanges();
                }

                if (user.Tags != null)
                {
                    // Removes every owned tag, not only those shown in the topic list.
                    user.Tags.Clear();
                    SlamCmsContext.Entities.SaveChanges();
                }

                SlamCmsContext.Data.Cache.InvalidateUsers();
                SlamCmsContext.Data.Cache.InvalidateCore();
                SlamCmsContext.Data.Cache.InvalidateTags();
            }
        }

        private List<DataModel.Group> GetGroups()
        {
            var groups = new List<DataModel.Group>();
            if (!string.IsNullOrEmpty(hdnSelectedRoles.Value))
            {
                // Parses values such as "3;7" into [3, 7]. int.Parse throws on an empty or
                // non-numeric entry, such as one left by a trailing semicolon.
                string[] ids = hdnSelectedRoles.Value.Split(';');
                var selectedId = ids.Select(i => int.Parse(i)).ToArray();
                var keys = RoleKeywords.Split(';');

                // Re-applies the keyword and Sites filter. Selected IDs that are not role groups
                // are ignored, and unknown IDs match nothing.
                groups = SlamCmsContext.Entities.Groups.ToList().Where(g => selectedId.Contains(g.GroupID) && keys.Any(k => !string.IsNullOrEmpty(k) && g.Name.Contains(k)) && g.Sites != null).ToList();
            }

            return groups;
        }

        private List<DataModel.Tag> GetTopics()
        {
            var topics = new List<DataModel.Tag>();
            if (!string.IsNullOrEmpty(hdnSelectedTopics.Value))
            {
                // Tag IDs are strings and are matched exactly; IDs with no matching tag are
                // dropped.
                string[] ids = hdnSelectedTopics.Value.Split(';');

                topics = SlamCmsContext.Entities.Tags.ToList().Where(t => ids.Contains(t.TagID)).ToList();
            }

            return topics;
        }
    }
}
