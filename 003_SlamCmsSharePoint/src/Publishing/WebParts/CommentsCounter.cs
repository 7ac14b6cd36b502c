/*
 * A web part that loads a user control from the control templates folder and adds it as its only
 * child, so all of its output comes from that control.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using SlamCms.SharePoint.Core;
using SlamCms.Data.Repositories;
using SlamCms.Configuration;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    [ToolboxItem(false)]
    public class CommentsCounter : WebPart
    {
        /// <summary>
        /// LoadControl resolves the "~" path against the application root.
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.SharePoint.Publishing.WebParts/CommentsCounter.ascx";

        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }
    }
}
