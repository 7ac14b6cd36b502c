namespace SlamCms.SharePoint.UtilityPages
{
    public partial class ClearList
    {
        protected global::System.Web.UI.WebControls.Literal ltMessage;
    }
}
