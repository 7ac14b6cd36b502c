namespace SlamCms.SharePoint.Publishing.WebParts {
    /// <summary>
    /// PublishingContent class.
    /// </summary>
    /// <remarks>
    /// Auto-generated class.
    /// </remarks>
    public partial class PublishingContentUserControl
    {
        
        /// <summary>
        /// ContentTableContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ContentTableContainer;
        
        /// <summary>
        /// ltInitScript control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Literal ltInitScript;
    }
}
