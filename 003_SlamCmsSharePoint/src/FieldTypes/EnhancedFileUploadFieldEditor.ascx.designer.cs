namespace SlamCms.SharePoint.FieldTypes
{
    public partial class EnhancedFileUploadFieldEditor
    {
        protected global::System.Web.UI.UserControl FileUploadSection;
        protected global::System.Web.UI.WebControls.DropDownList ddlStorageMode;
        protected global::System.Web.UI.UserControl ifcFileSystem;
        protected global::System.Web.UI.WebControls.TextBox txtSaveLocation;
        protected global::System.Web.UI.UserControl ifcDocumentLibrary;
        protected global::System.Web.UI.WebControls.DropDownList ddlSaveList;
        protected global::System.Web.UI.UserControl ifcPictureLibrary;
        protected global::System.Web.UI.WebControls.DropDownList ddSavePictureList;
        protected global::System.Web.UI.UserControl ifcAmazonBucket;
        protected global::System.Web.UI.WebControls.TextBox txtBucket;
        protected global::System.Web.UI.UserControl ifcAmazonAccessKey;
        protected global::System.Web.UI.WebControls.TextBox txtAccessKey;
        protected global::System.Web.UI.UserControl ifcAmazonSignature;
        protected global::System.Web.UI.WebControls.TextBox txtSecretKey;
        protected global::System.Web.UI.WebControls.TextBox txtAllowedFileExtensions;
        protected global::System.Web.UI.WebControls.CheckBox chkUniqueFileNames;
        protected global::System.Web.UI.WebControls.CheckBox chkCreateFolders;
        protected global::System.Web.UI.UserControl InputFormControl1;
        protected global::System.Web.UI.WebControls.TextBox txtMaxFilesPerListItem;
    }
}
