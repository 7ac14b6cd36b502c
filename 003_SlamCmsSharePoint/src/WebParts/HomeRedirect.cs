/*
 * Redirects every request without a PageView query-string value to the default application's
 * front-end URL from configuration, so the page with this web part can only be viewed by adding
 * PageView.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Xml.Serialization;
using SlamCms.Configuration;

namespace SlamCms.SharePoint.WebParts
{
    [ToolboxItem(false)]
    public class HomeRedirect : WebPart
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.Page.Request.QueryString["PageView"] == null)
            {
                this.Page.Response.Redirect(ConfigurationManager.Environment.DefaultApplication.FrontEndUrl);
            }
        }
    }
}
