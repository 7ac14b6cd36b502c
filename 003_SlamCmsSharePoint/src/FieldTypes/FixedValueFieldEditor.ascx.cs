/*
 * Edits the FixedValue custom property of a SlamField. InitializeWithField reads the stored value
 * into a field, CreateChildControls copies it into the text box, and OnSaveChange writes the text
 * box back to the field.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    public partial class FixedValueFieldEditor : System.Web.UI.UserControl, IFieldEditor
    {
        string fixedValue;

        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.txtFixedValue.Text = fixedValue;
        }

        public void InitializeWithField(SPField field)
        {
            SlamField fixedValueField = field as SlamField;

            // A field that is not a SlamField leaves fixedValue null, so the text box starts
            // empty.
            if (fixedValueField != null)
            {
                fixedValue = (string)fixedValueField.GetCustomPropertyValue("FixedValue");
            }
        }

        public void OnSaveChange(SPField field, bool isNewField)
        {
            fixedValue = this.txtFixedValue.Text;

            SlamField fixedValueField = field as SlamField;
            // Stored as a string under the same FixedValue key that InitializeWithField reads, so
            // the value round-trips between edits.
            fixedValueField.SetCustomProperty("FixedValue", typeof(string), fixedValue);
        }
    }
}
