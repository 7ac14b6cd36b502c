/*
 * Shows a SharePoint field as a read-only label whose text comes from the FixedValue property, not
 * from the list item, and returns that same string as the control's value. CreateChildControls
 * copies FixedValue into the label only once, so it has to be set before the child controls are
 * built.
 */
namespace SlamCms.SharePoint.FieldTypes
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Slam.FieldTypes;

    public class FixedValueFieldControl : SlamFieldControl
    {
        protected Label lblFieldValue;
        private string fixedValue;

        protected RenderingTemplate CSFixedValueFieldControl;
        protected override string DefaultTemplateName
        {
            get { return "SlamCMSFixedValueFieldControl"; }

        }
        public override object Value
        {
            get
            {
                this.EnsureChildControls();
                return this.FixedValue;
            }
        }
        protected override void CreateChildControls()
        {
            if (this.Field == null)
                return;

            base.CreateChildControls();

            // In Display mode only the base rendering runs, and the template label is never looked
            // up or filled.
            if (this.ControlMode == SPControlMode.Display)
                return;

            if (!this.IsFieldValueCached)
            {

                this.lblFieldValue = (Label)this.TemplateContainer.FindControl("lblFieldValue");
                this.lblFieldValue.Text = FixedValue;
            }
        }
        public string FixedValue
        {
            get { return fixedValue; }
            set { fixedValue = value; }
        }
    }
}
