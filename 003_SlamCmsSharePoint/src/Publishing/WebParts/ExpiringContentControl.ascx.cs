/*
 * Shows content items whose expiration date falls before today plus DaysScope, limited to sites
 * reachable through the current user's Edit-enabled groups. Page_Load registers the jQuery and
 * DataTables scripts and a stylesheet, writes a ticks-based key and the PageSize and DaysScope
 * settings into literals, and then runs the query. If any item matches, it emits a script that
 * builds the client-side object; if none does, it emits a script that hides the surrounding web
 * part. The export button reruns the same query, fills a DataTable and sends the grid's rendered
 * HTML as an .xls attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.SharePoint.Core;
using System.Text;
using System.Data;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using SlamCms.Configuration;
using System.Globalization;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    public partial class ExpiringContentControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Both values are written into literals for the client script, and DaysScope also sets the
        /// width of the query's date window.
        /// </summary>
        public int PageSize { get; set; }
        public int DaysScope { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.ClientScript.RegisterClientScriptInclude("jquery", ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));
            Page.ClientScript.RegisterClientScriptInclude("datatables", ResolveUrl("~/_layouts/inc/jquery.dataTables.js"));
            Page.ClientScript.RegisterClientScriptInclude("datatablesplugins", ResolveUrl("~/_layouts/inc/dataTables.plugins.js"));
            AddCssInclude("/Style Library/SlamCMS/css/SlamCMS_table.css");
            
            // Only the first request sets the key; postbacks leave the literal untouched here.
            if (!IsPostBack)
                this.ltSetKey.Text = DateTime.Now.Ticks.ToString();
                
            this.ltDaysScope.Text = this.DaysScope.ToString();
            this.ltPageSize.Text = this.PageSize.ToString();

            if (ContentExists())
                ltInitScript.Text = GetInitScript();
            else
                ltInitScript.Text = GetHideWebPartScript();
        }

        /// <summary>
        /// Runs the full filtered query just to count it. For a user without qualifying groups the
        /// query carries "1 = 0", so the count is 0 and the web part is hidden.
        /// </summary>
        private bool ContentExists()
        {
            var query = GetContentQuery();

            return query.Count() > 0;
        }

        /// <summary>
        /// The status filter is All, so items in any status can appear. Site ids are gathered from
        /// every Edit group and may repeat when groups share a site.
        /// </summary>
        private QueryBuilder GetContentQuery()
        {
            var query = SlamCmsContext.Data.CreateQuery()
                .FilterStatus(FilterStatus.All);
     
            if (SlamCmsContext.User != null && SlamCmsContext.User.Groups != null && SlamCmsContext.User.Groups.Count > 0)
            {
                var groups = SlamCmsContext.User.Groups.Where(g => g.Edit).ToList();
                if (groups != null && groups.Count > 0)
                {
                    var siteIds = new List<Guid>();
                    foreach (var group in groups)
                    {
                        if (group.Sites != null)
                            siteIds.AddRange(group.Sites.Select(id => id.SiteId));
                    }

                    // Both bounds are midnight dates. With DaysScope 30 and the box unchecked, an
                    // item that expired 10 days ago is dropped, one expiring in 29 days is kept,
                    // and one expiring on day 30 is dropped by the strict "<".
                    var today = DateTime.Today;
                    var futureDate = today.AddDays(DaysScope);
                    // The upper bound is always present. The lower bound of today is spliced in
                    // only when the include-expired box is unchecked. Dates use the invariant
                    // culture as MM/dd/yyyy, so the SQL text does not vary with the server
                    // culture.
                    return query.FilterSite(siteIds)
                        .Filter("ContentItem.ExpirationDate IS NOT NULL {1}and ContentItem.ExpirationDate < '{0}'".F(futureDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), !includeExpiredContentCheckBox.Checked ? "and ContentItem.ExpirationDate >= '" + today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "' " : ""))
                        .Cache(QueryCacheBehavior.UseCache);
                }
            }

            // Returns a query that matches nothing instead of null, so callers can always count or
            // order it.
            return query.Filter("1 = 0");
        }
        
        /// <summary>
        /// A name containing '|' is cut to its last segment; for example "a|b|user" becomes "user".
        /// The name is then JavaScript-encoded before going inside quotes.
        /// </summary>
        private string GetInitScript()
        {
            string currentUserName = HttpContext.Current.User.Identity.Name.Contains("|") ? HttpContext.Current.User.Identity.Name.Split('|').Last() : HttpContext.Current.User.Identity.Name;

            StringBuilder sb = new StringBuilder("");
            sb.Append("<script type=\"text/javascript\">");
            string scriptObjectName = "expiringContent_" + this.ClientID;
            sb.AppendLine("var {0} = new Control('{1}','{2}','{3}')".F(scriptObjectName, settingsContainer.ClientID, controlsContainer.ClientID, HttpUtility.JavaScriptStringEncode(currentUserName)));
            sb.AppendLine("$(document).ready(" + scriptObjectName + ".documentReady());");
            sb.Append("</script>");

            return sb.ToString();
        }

        /// <summary>
        /// Climbs seven parent levels from the controls container, so the hide depends on how
        /// deeply the web part's markup nests this control.
        /// </summary>
        private string GetHideWebPartScript()
        {
            StringBuilder sb = new StringBuilder("");
            sb.Append("<script type=\"text/javascript\">");
            string hideWebpartScript = "$('#{0}').parent().parent().parent().parent().parent().parent().parent().hide();".F(controlsContainer.ClientID);
            sb.AppendLine("$(document).ready(function(){" + hideWebpartScript + "});");
            sb.Append("</script>");

            return sb.ToString();
        }

        /// <summary>
        /// Adds the link only if an identical literal is not already in the header, so several
        /// copies of the control on one page load the stylesheet once.
        /// </summary>
        private void AddCssInclude(string url)
        {
            string include = string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" media=\"all\" />", this.ResolveUrl(url));
            if (!this.Page.Header.Controls.Cast<Control>().OfType<LiteralControl>().Any(c => c.Text == include))
                this.Page.Header.Controls.Add(new LiteralControl(include));
        }

        /// <summary>
        /// The export rebuilds its rows from the same server-side query, ordered by ascending
        /// expiration date, rather than from the client-side table.
        /// </summary>
        protected void generateExcelLink_Click(object sender, EventArgs e)
        {
            exportContentGrid.Visible = true;

            string currentUserName = HttpContext.Current.User.Identity.Name.Contains("|") ? HttpContext.Current.User.Identity.Name.Split('|').Last() : HttpContext.Current.User.Identity.Name;
            var query = GetContentQuery().OrderBy("ExpirationDate asc");

            var contentItems = query.Get();

            var dt = new DataTable();
            dt.Columns.Add(new DataColumn("ID", typeof(string)));
            dt.Columns.Add(new DataColumn("Expires", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("Title", typeof(string)));
            dt.Columns.Add(new DataColumn("Site", typeof(string)));
            dt.Columns.Add(new DataColumn("Type", typeof(string)));
            dt.Columns.Add(new DataColumn("Created By", typeof(string)));
            dt.Columns.Add(new DataColumn("Created", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("Link", typeof(string)));

            string hostname = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');

            foreach (var item in contentItems)
            {
                string siteTitle = "";
                if (item.List != null && item.List.Site != null)
                {
                    if (item.List.Site.Zones != null && item.List.Site.Zones.Count() > 0)
                    {
                        string zoneTitle = item.List.Site.Zones.FirstOrDefault().Title;
                    }
                    siteTitle = item.List.Site.Title;
                }

                var dr = dt.NewRow();
                dr["ID"] = item.ContentItemId;
                // .Value cannot fail here because the query requires ExpirationDate IS NOT NULL.
                dr["Expires"] = item.ExpirationDate.Value;
                dr["Title"] = item.ReferenceTitle;

                // Every "-p" in the id is removed. For example, id "abc-p" becomes hostname +
                // "/link/abc".
                dr["Link"] = hostname + "/link/" + item.ContentItemId.Replace("-p", string.Empty);

                dr["Site"] = siteTitle;
                dr["Type"] = item.ContentType.Title;
                dr["Created By"] = item.CreatedByUser.Name;
                dr["Created"] = item.CreatedDate;
                dt.Rows.Add(dr);
            }

            exportContentGrid.DataSource = dt;
            exportContentGrid.DataBind();

            Response.Clear();
            // The body is HTML, labelled with an Excel content type and an .xls file name.
            Response.AddHeader("content-disposition", string.Format("attachment; filename=ExpiringContent.xls"));
            Response.ContentType = "application/ms-excel";

            using (var sw = new StringWriter())
            {
                using (var htw = new HtmlTextWriter(sw))
                {
                    //Add this to stop "control of type Grid...." error.
                    var parent = exportContentGrid.Parent;
                    var controlIndex = 0;
                    if (parent != null)
                    {
                        // The index is kept so the grid goes back into the same position in the
                        // tree after rendering.
                        controlIndex = parent.Controls.IndexOf(exportContentGrid);
                        parent.Controls.Remove(exportContentGrid);
                    }

                    exportContentGrid.RenderControl(htw);

                    //Add Control back to the Control tree
                    if (parent != null)
                        parent.Controls.AddAt(controlIndex, exportContentGrid);

                    // Response.End ends the response, so only the grid's HTML reaches the client
                    // and not the rest of the page.
                    Response.Write(sw.ToString());
                    Response.End();
                }
            }
            
            exportContentGrid.Visible = false;
        }
    }
}
