namespace SlamCms.SharePoint.Publishing.WebParts
{
    public partial class ExpiringContentControl
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl settingsContainer;
        protected global::System.Web.UI.WebControls.Literal ltPageSize;
        protected global::System.Web.UI.WebControls.Literal ltDaysScope;
        protected global::System.Web.UI.WebControls.Literal ltSetKey;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl controlsContainer;
        protected global::System.Web.UI.WebControls.CheckBox includeExpiredContentCheckBox;
        protected global::System.Web.UI.WebControls.GridView exportContentGrid;
        protected global::System.Web.UI.WebControls.LinkButton generateExcelLink;
        protected global::System.Web.UI.WebControls.Literal ltInitScript;
    }
}
