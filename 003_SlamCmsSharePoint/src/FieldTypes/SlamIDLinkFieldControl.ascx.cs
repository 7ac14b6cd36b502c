/*
 * Field control that shows a list item's "SLAM ID" and links to that content item's page on the
 * front-end site. CreateChildControls reads the ID from the item and finds the zone whose sites
 * include the current web. It then looks up the content item in that zone and joins the default
 * application's front-end URL with the item's front-end path. For new items, or items with no SLAM
 * ID, it returns early, and OnLoad leaves the grandparent container hidden.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Slam.FieldTypes;
using SlamCms;
using SlamCms.Configuration;
using SlamCms.Data;
using SlamCms.Data.Repositories;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.FieldTypes
{
    public class SlamIDLinkFieldControl : SlamFieldControl
    {
        protected RenderingTemplate SlamCMSFormRedirectFieldControl;
        protected Label lblSlamID;
        protected HyperLink lnkView;
        private string fieldValue;

        public override object Value
        {
            get
            {
                this.EnsureChildControls();
                return FieldValue;
            }
        }

        protected override string DefaultTemplateName
        {
            get { return "SlamCMSSlamIDLinkFieldControl"; }
        }

        public override string DisplayTemplateName
        {
            get { return "SlamCMSSlamIDLinkFieldControl"; }
            set { base.DisplayTemplateName = value; }
        }

        protected override void CreateChildControls()
        {

            if (Field == null)
            {
                return;
            }

            base.CreateChildControls();

            // New items have no SLAM ID yet, so the label and link are left untouched.
            if (this.ControlMode == SPControlMode.New || ListItem["SLAM ID"] == null) { return; }

            if (!IsFieldValueCached)
            {

                String slamID = ListItem["SLAM ID"].ToString();

                lblSlamID = (Label)TemplateContainer.FindControl("lblSlamID");
                // Every "-p" in the ID is removed only for display, so "123-p" shows as "123". The
                // unchanged ID is still used in the query below.
                lblSlamID.Text = slamID.Replace("-p", "");

                // This takes the first zone that has a site whose SiteId equals this web's ID. If
                // none matches, url stays empty and the link gets no target.
                var zone = SlamCmsContext.Data.Zones.Where(z => z.Sites.Any(s => s.SiteId == this.Web.ID)).FirstOrDefault();
                string url = "";
                if (zone != null && !string.IsNullOrEmpty(slamID))
                {
                    // FilterStatus.All lets the item be found whatever its publishing status.
                    var q = SlamCmsContext.Data.CreateQuery().FilterStatus(FilterStatus.All).FilterZone(zone.ZoneId);
                    var contentItem = q.Filter("ContentItem.ContentItemID = '{0}'", slamID).Cache(QueryCacheBehavior.ById).Get().FirstOrDefault();
                    if (contentItem != null)
                    {
                        var frontend = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');
                        url = frontend + "/" + contentItem.FrontEndUrl.TrimStart('/');
                    }
                }

                lnkView = (HyperLink)TemplateContainer.FindControl("lnkView");
                lnkView.NavigateUrl = url;
            }
        }

        public string FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad runs only in this case. The grandparent is made visible for that call
            // and hidden afterwards, so the field's container stays hidden when there is no ID to
            // show.
            if (this.ControlMode == SPControlMode.New || ListItem["SLAM ID"] == null)
            {
                this.Parent.Parent.Visible = true;
                base.OnLoad(e);
                this.Parent.Parent.Visible = false;

            }

        }

    }
}
