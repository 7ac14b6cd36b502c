/*
 * Renders a table container and, on each load, adds the jQuery and DataTables scripts and a
 * stylesheet link to the page. It then writes a startup script into ltInitScript. That script
 * calls initializeTable with the container's client ID, PageSize, the current user's name, the
 * status text and DaysScope.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
namespace SlamCms.SharePoint.Publishing.WebParts {


    public partial class PublishingContentUserControl : System.Web.UI.UserControl {
        
        public int PageSize { get; set; }

        public int DaysScope { get; set; }

        public PublishingContentStatus StatustToShow { get; set; }

        protected void Page_Load(object sender, EventArgs e) {
            // Includes are keyed by name ("jquery", "datatables"), so several controls on one page
            // register each script only once.
            this.Page.ClientScript.RegisterClientScriptInclude("jquery", this.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("datatables", this.ResolveUrl("~/_layouts/inc/jquery.dataTables.js"));
            AddCssInclude("/Style Library/SlamCMS/css/SlamCMS_table.css");
            ltInitScript.Text = String.Format("<script type=\"text/javascript\">{0}</script>", this.GetScript());
        }

        private void AddCssInclude(string url)
        {
            var include = String.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" media=\"all\" />", this.ResolveUrl(url));
            
            // The link is skipped if an identical LiteralControl is already in the header, so
            // repeated loads or instances add only one link.
            if (!this.Page.Header.Controls.Cast<Control>().OfType<LiteralControl>().Any(c => c.Text == include))
            {
                this.Page.Header.Controls.Add(new LiteralControl(include));
            }
        }

        /// <summary>
        /// Maps Draft to "Draft" and Published to "Published"; any other value gives an empty
        /// string.
        /// </summary>
        private String GetStatus()
        {
            var status = "";
            switch (this.StatustToShow)
            {
                case PublishingContentStatus.Draft:
                    status = "Draft";
                    break;
                case PublishingContentStatus.Published:
                    status = "Published";
                    break;
                default:
                    status = "";
                    break;
            }
            return status;
        }

        private String GetUsername()
        {
            // Claims-style names keep only the part after the last pipe, e.g. "a|b|c" gives "c";
            // names without a pipe are used as they are.
            String username = HttpContext.Current.User.Identity.Name.Contains("|") ? HttpContext.Current.User.Identity.Name.Split('|').Last() : HttpContext.Current.User.Identity.Name;
            return username;
        }

        private String GetScript()
        {
            var status = GetStatus();
            var username = GetUsername();

            // Backslashes are doubled before quotes are escaped so the added escape characters are
            // not doubled again. For example, O'Neil becomes O\'Neil inside the single-quoted
            // JavaScript string.
            Object[] arguments = { this.ContentTableContainer.ClientID, this.PageSize, username.Replace(@"\", @"\\").Replace("'", @"\'"), status, this.DaysScope };

            // Gives text like initializeTable('ctl00_x',10,'user','Draft',30). Status appears as
            // '' when empty.
            var startUpScript = String.Format(@"$(document).ready(initializeTable('{0}',{1},'{2}','{3}',{4}));", arguments);

            return startUpScript;
        }
    }
}
