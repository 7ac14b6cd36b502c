/*
 * Web part hidden from the toolbox that renders by loading a user control from a fixed
 * control-templates path and adding it as its only child control.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    [ToolboxItemAttribute(false)]
    public class PublishingSitesLinks : WebPart
    {

        const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.SharePoint.Publishing.WebParts/PublishingSitesLinks/PublishingSitesLinks.ascx";

        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }
    }

}
