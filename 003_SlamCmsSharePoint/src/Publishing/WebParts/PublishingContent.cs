/*
 * A web part with two shared, personalizable settings. When it builds its child controls, it loads
 * a user control from a fixed template path, passes it those settings and a day count read from
 * the solution settings, and adds the control to its children.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using SlamCms.Configuration;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    [ToolboxItemAttribute(false)]
    public class PublishingContent : WebPart
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.SharePoint.Publishing.WebParts/PublishingContent/PublishingContentUserControl.ascx";

        /// <summary>
        /// Ten items per page unless an editor changes it. The status starts at the enum's zero
        /// value.
        /// </summary>
        private int _pageSize = 10;
        private PublishingContentStatus _contentStatus;

        [WebBrowsable(true)]
        [Category("Content Display Settings")]
        [WebDisplayName("Number of items per page")]
        [Personalizable(PersonalizationScope.Shared)]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        [Category("Content Display Settings")]
        [WebDisplayName("Status of elements to show")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public PublishingContentStatus ContentStatus
        {
            get { return _contentStatus; }
            set { _contentStatus = value; }
        }

        protected override void CreateChildControls()
        {
            var ascx = Page.LoadControl(_ascxPath) as PublishingContentUserControl;

            ascx.StatustToShow = ContentStatus;
            ascx.PageSize = PageSize;
            // If the PublishedDaysScope setting is not an integer, int.Parse throws and the part
            // does not render.
            ascx.DaysScope = int.Parse(ConfigurationManager.Solution.Settings["PublishedDaysScope"]);

            Controls.Add(ascx);
        }
    }
}
