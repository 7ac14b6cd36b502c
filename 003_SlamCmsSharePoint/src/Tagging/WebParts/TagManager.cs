/*
 * A web part that builds its content by loading the TagManager user control from the SharePoint
 * control templates path and adding it to its child controls.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

namespace SlamCms.SharePoint.Tagging.WebParts
{
    [ToolboxItemAttribute(false)]
    public class TagManager : WebPart
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.TagManager.ascx";

        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }
    }
}
