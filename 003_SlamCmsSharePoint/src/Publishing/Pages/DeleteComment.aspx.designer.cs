namespace SlamCms.SharePoint.Publishing.Pages
{
    public partial class DeleteComment
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Button btnAccept;

        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
