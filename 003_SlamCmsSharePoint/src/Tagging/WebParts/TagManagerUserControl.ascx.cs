/*
 * Code-behind for a tag management page. On the first request it registers jQuery, jQuery UI,
 * dynatree and the tag manager script plus a stylesheet. It points the client variable
 * tagManagerServiceUrl at the current web's TagTreeManagerService.svc and binds the tag tree
 * dropdown. The chosen tree travels in the "tree" query string; a missing value or a changed
 * selection causes a redirect. Four form URL properties fill lazily from the "Tag Categories" and
 * "Tags" lists of the GlobalSettings web, each holding either a plain form URL or an
 * openFormDialog script call.
 */
namespace SlamCms.SharePoint.Tagging.WebParts
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;

    public class TagManagerUserControl : UserControl
    {
        /// <summary>
        /// Bound on the first request to the tag trees, with Title as text and TagTreeId as value.
        /// </summary>
        protected DropDownList tagTreeList;
        /// <summary>
        /// Shows the HTML-encoded tree ID taken from the "tree" query string.
        /// </summary>
        protected Literal tagTreeListValue;

        /// <summary>
        /// Set, together with the other three form URL fields, only by LoadFormUrls.
        /// </summary>
        private string _tagCategoryNewFormUrl;

        public string TagCategoryNewFormUrl
        {
            get
            {
                // An empty field triggers LoadFormUrls, which fills all four URLs at once; if no
                // GlobalSettings web is found they stay null and every read searches again.
                if (string.IsNullOrEmpty(this._tagCategoryNewFormUrl))
                {
                    this.LoadFormUrls();
                }
                return this._tagCategoryNewFormUrl;
            }
        }

        private string _tagCategoryEditFormUrl;

        public string TagCategoryEditFormUrl
        {
            get
            {
                if (string.IsNullOrEmpty(this._tagCategoryEditFormUrl))
                {
                    this.LoadFormUrls();
                }
                return this._tagCategoryEditFormUrl;
            }
        }

        private string _tagNewFormUrl;

        public string TagNewFormUrl
        {
            get
            {
                if (string.IsNullOrEmpty(this._tagNewFormUrl))
                {
                    this.LoadFormUrls();
                }
                return this._tagNewFormUrl;
            }
        }

        private string _tagEditFormUrl;

        public string TagEditFormUrl
        {
            get
            {
                if (string.IsNullOrEmpty(this._tagEditFormUrl))
                {
                    this.LoadFormUrls();
                }
                return this._tagEditFormUrl;
            }
        }

        private void LoadFormUrls()
        {
            var site = SPControl.GetContextSite(HttpContext.Current);
            // Runs elevated and reopens the site collection by ID, so the list lookups do not go
            // through the current user's context objects.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var siteCollection = new SPSite(site.ID))
                {
                    // The match on the web name is exact and case-sensitive. Every web that does
                    // not match is disposed as soon as it has been checked.
                    SPWeb globalSettings = null;
                    foreach (SPWeb w in siteCollection.AllWebs)
                    {
                        // Only the first match is kept; a later web with the same name is disposed
                        // like the rest.
                        if (globalSettings == null && w.Name.Equals("GlobalSettings"))
                        {
                            globalSettings = w;
                        }
                        else
                        {
                            w.Dispose();
                        }
                    }
                    if (globalSettings != null)
                    {
                        var tagCategoriesList = globalSettings.Lists["Tag Categories"];
                        // With NavigateForFormsPages set, the raw form URL is stored; otherwise a
                        // dialog script built by GetDialogScript is stored instead.
                        this._tagCategoryNewFormUrl = tagCategoriesList.NavigateForFormsPages ? tagCategoriesList.Forms[PAGETYPE.PAGE_NEWFORM].Url : this.GetDialogScript(globalSettings.ServerRelativeUrl, tagCategoriesList.Forms[PAGETYPE.PAGE_NEWFORM].Url);
                        this._tagCategoryEditFormUrl = tagCategoriesList.NavigateForFormsPages ? tagCategoriesList.Forms[PAGETYPE.PAGE_EDITFORM].Url : this.GetDialogScript(globalSettings.ServerRelativeUrl, tagCategoriesList.Forms[PAGETYPE.PAGE_EDITFORM].Url);
                        var tagsList = globalSettings.Lists["Tags"];
                        this._tagNewFormUrl = tagsList.NavigateForFormsPages ? tagsList.Forms[PAGETYPE.PAGE_NEWFORM].Url : this.GetDialogScript(globalSettings.ServerRelativeUrl, tagsList.Forms[PAGETYPE.PAGE_NEWFORM].Url);
                        this._tagEditFormUrl = tagsList.NavigateForFormsPages ? tagsList.Forms[PAGETYPE.PAGE_EDITFORM].Url : this.GetDialogScript(globalSettings.ServerRelativeUrl, tagsList.Forms[PAGETYPE.PAGE_EDITFORM].Url);
                        // Disposed here because the loop left it open.
                        globalSettings.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// Joins site and form URL with exactly one slash: ("/GlobalSettings/",
        /// "/Lists/Tags/NewForm.aspx") gives
        /// "openFormDialog('/GlobalSettings/Lists/Tags/NewForm.aspx');".
        /// </summary>
        private string GetDialogScript(string siteUrl, string formUrl)
        {
            var scriptTemplate = "openFormDialog('{0}/{1}');";
            var cleanSiteUrl = siteUrl.TrimEnd('/');
            return string.Format(scriptTemplate, cleanSiteUrl, formUrl.TrimStart('/'));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // All setup runs only on the first request; postbacks skip it.
            if (!IsPostBack)
            {
                var web = SPControl.GetContextWeb(System.Web.HttpContext.Current);

                // Scripts are included in this order, each under its own key, so registering a key
                // twice adds it once.
                this.Page.ClientScript.RegisterClientScriptInclude("jquery", this.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.core", this.ResolveUrl("~/_layouts/inc/jquery.ui.core.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.widget", this.ResolveUrl("~/_layouts/inc/jquery.ui.widget.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.position", this.ResolveUrl("~/_layouts/inc/jquery.ui.position.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.mouse", this.ResolveUrl("~/_layouts/inc/jquery.ui.mouse.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.autocomplete", this.ResolveUrl("~/_layouts/inc/jquery.ui.autocomplete.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.draggable", this.ResolveUrl("~/_layouts/inc/jquery.ui.draggable.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.droppable", this.ResolveUrl("~/_layouts/inc/jquery.ui.droppable.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.resizable", this.ResolveUrl("~/_layouts/inc/jquery.ui.resizable.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.selectable", this.ResolveUrl("~/_layouts/inc/jquery.ui.selectable.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.ui.sortable", this.ResolveUrl("~/_layouts/inc/jquery.ui.sortable.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.cookie", this.ResolveUrl("~/_layouts/inc/jquery.cookie.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.dynatree", this.ResolveUrl("~/_layouts/inc/jquery.dynatree.min.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.contextMenu", this.ResolveUrl("~/_layouts/inc/jquery.contextMenu-custom.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("jquery.blockUI", this.ResolveUrl("~/_layouts/inc/jquery.blockUI.js"));
                this.Page.ClientScript.RegisterClientScriptInclude("tagmanager", this.ResolveUrl("~/_layouts/inc/slamcms.tagging.tagmanager.js"));

                this.AddCssInclude("~/_layouts/1033/STYLES/SlamCms.Tagging.TagManager.css");

                // Points the client at the service under the current web: "/sites/x/" gives
                // "/sites/x/_vti_bin/TagTreeManagerService.svc", and the root web "/" gives
                // "/_vti_bin/TagTreeManagerService.svc".
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "SetTagManagerServiceLocation", string.Format("tagManagerServiceUrl = '{0}/_vti_bin/TagTreeManagerService.svc';", web.ServerRelativeUrl.TrimEnd('/')), true);

                // Trees are listed in ascending SortOrder.
                this.tagTreeList.DataSource = Core.SlamCmsContext.Data.TagTrees.OrderBy(t => t.SortOrder);
                this.tagTreeList.DataTextField = "Title";
                this.tagTreeList.DataValueField = "TagTreeId";
                this.tagTreeList.DataBind();

                if (this.Request.QueryString["tree"] != null)
                {
                    this.tagTreeListValue.Text = HttpUtility.HtmlEncode(this.Request.QueryString["tree"]);
                    // The raw query value is matched against the dropdown values; an unknown ID
                    // selects nothing, though the literal still shows it.
                    var selectedTag = this.tagTreeList.Items.FindByValue(this.Request.QueryString["tree"]);
                    if (selectedTag != null)
                    {
                        selectedTag.Selected = true;
                    }
                }
                else
                {
                    // Without a "tree" parameter the first tree is chosen and the page reloads
                    // with it, so later renders take the branch above.
                    this.tagTreeList.SelectedIndex = 0;
                    this.Response.Redirect(Request.Url.AbsolutePath + "?tree=" + this.tagTreeList.SelectedValue);
                }
            }
        }

        protected void tagTreeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the selection reloads the page with the new tree ID in the query string
            // instead of handling it within the postback.
            this.Response.Redirect(Request.Url.AbsolutePath + "?tree=" + this.tagTreeList.SelectedValue);
        }

        private void AddCssInclude(string url)
        {
            string include = string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" media=\"all\" />", this.ResolveUrl(url));

            // The link is added only if no LiteralControl in the header has exactly the same text,
            // so repeated calls add a single tag.
            if (!this.Page.Header.Controls.Cast<Control>().OfType<LiteralControl>().Any(c => c.Text == include))
            {
                this.Page.Header.Controls.Add(new LiteralControl(include));
            }
        }

        private void AddJavascriptInclude(string url)
        {
            string include = string.Format("<script type=\"text/javascript\" language=\"javascript\" src=\"{0}\"></script>", this.ResolveUrl(url));

            // Same duplicate check as AddCssInclude, applied to a script tag.
            if (!this.Page.Header.Controls.Cast<Control>().OfType<LiteralControl>().Any(c => c.Text == include))
            {
                this.Page.Header.Controls.Add(new LiteralControl(include));
            }
        }
    }
}
