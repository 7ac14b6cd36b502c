namespace SlamCms.SharePoint.FieldTypes
{
    public partial class FixedValueFieldEditor
    {
        protected global::System.Web.UI.UserControl FixedValueFieldSection;

        protected global::System.Web.UI.WebControls.TextBox txtFixedValue;
    }
}
