namespace SlamCms.SharePoint.FieldTypes {
    
    
    public partial class RelationshipPicker {
        
        protected global::System.Web.UI.WebControls.DropDownList ddlList;
        
        protected global::System.Web.UI.WebControls.DropDownList ddlSortFields;
        
        protected global::System.Web.UI.WebControls.DropDownList ddlSortOrder;
        
        protected global::System.Web.UI.WebControls.TextBox txtMaxItems;
    }
}
