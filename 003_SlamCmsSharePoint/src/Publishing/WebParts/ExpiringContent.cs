/*
 * Web part that loads the ExpiringContent user control, passes it a page size and a day window,
 * and adds it to its controls.
 */
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using SlamCms.Configuration;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    [ToolboxItemAttribute(false)]
    public class ExpiringContent : WebPart
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.SharePoint.Publishing.WebParts/ExpiringContent.ascx";        
        private int _pageSize = 10;

        /// <summary>
        /// Shared scope means one page size applies to all users. Editors set it in the tool pane,
        /// and it defaults to 10.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable(true), Category("Content Display Settings"), WebDisplayName("Number of items per page")]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        protected override void CreateChildControls()
        {
            // DaysScope falls back to 30 when the ExpiringDaysScope setting is absent. A present
            // value must parse as an integer, or int.Parse throws.
            var expiringContent = Page.LoadControl(_ascxPath) as ExpiringContentControl;

            /// Setting the PageSize
            expiringContent.PageSize = PageSize;

            /// Loading the DaysScope
            expiringContent.DaysScope =
                ConfigurationManager.Solution.Settings["ExpiringDaysScope"] != null
                    ? int.Parse(ConfigurationManager.Solution.Settings["ExpiringDaysScope"])
                    : 30;

            /// Adding the user control to the web part
            Controls.Add(expiringContent);
        }
    }
}
