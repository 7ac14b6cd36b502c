using Microsoft.SharePoint.WebControls;

namespace SlamCms.SharePoint.FieldTypes
{
    /// <summary>
    /// UneditableTextField
    /// </summary>
    public class UneditableFieldControl
    {
        /// <summary>
        /// CSUneditableTextFieldControl
        /// </summary>
        protected RenderingTemplate CSUneditableTextFieldControl;
    }
}
