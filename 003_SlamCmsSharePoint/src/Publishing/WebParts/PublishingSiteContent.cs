/*
 * Web part that loads the publishing content user control and hands it three values: the status
 * filter and page size from its shared tool-pane settings, and a day range read from the solution
 * settings.
 */
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SlamCms.SharePoint.Core;
using SlamCms.Data;
using SlamCms.Configuration;
using System.ComponentModel;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    [ToolboxItem(false)]
    public class PublishingSiteContent : WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.SharePoint.Publishing.WebParts/PublishingSiteContent/PublishingSiteContentUserControl.ascx";
        /// <summary>
        /// If no status is set, the field holds All (0), which the user control turns into an empty
        /// status string.
        /// </summary>
        private PublishingContentStatus _contentStatus;
        [WebBrowsable(true), WebDisplayName("Number of items per page"), Personalizable(PersonalizationScope.Shared), Category("Content Display Settings")]
        public int PageSize { get { return _pageSize; } set { _pageSize = value; } }
        private int _pageSize = 10;
        [WebDisplayName("Status of elements to show"), Personalizable(PersonalizationScope.Shared), WebBrowsable(true), Category("Content Display Settings")]
        public PublishingContentStatus ContentStatus { get { return _contentStatus; } set { _contentStatus = value; } }

        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            var c = control as PublishingSiteContentUserControl;
            c.StatustToShow = this.ContentStatus;
            c.PageSize = this.PageSize;
            // int.Parse throws when PublishedDaysScope is null or not a whole number, so child
            // controls are not created in that case; for example, "30" gives 30 and "30d" throws.
            c.DaysScope = int.Parse(ConfigurationManager.Solution.Settings["PublishedDaysScope"]);
            // The values are assigned before the control is added, so they are in place when its
            // Page_Load builds the script.
            Controls.Add(control);
        }
    }
}
