using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    /// <summary>
    /// Field control that sends new-item forms to the edit form of an already created item, so
    /// items are not left orphaned.
    /// </summary>
    public class FormRedirectFieldControl : SlamFieldControl
    {
        protected RenderingTemplate SlamCMSFormRedirectFieldControl;
        protected Label lblFieldValue;

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return FieldValue;
            }
        }

        private string fieldValue;

        protected override string DefaultTemplateName
        {
            get { return "SlamCMSFormRedirectFieldControl"; }
        }

        protected override void CreateChildControls()
        {
            if (Field == null) return;
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display) return;
            // The label is filled only when the field value is not cached.
            if (!IsFieldValueCached
)
            {
                lblFieldValue = (Label)TemplateContainer.FindControl("lblFieldValue");
                lblFieldValue.Text = FieldValue;
            }
        }

        public string FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // set visibility so that it will not take extra white space at form load
            this.Parent.Parent.Visible = true;
            base.OnLoad(e);
            this.Parent.Parent.Visible = false;
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

            // if this is new form (Add Item) redirect the request to the Edit Item form to avoid orphaned items from being created. This will automatically create the new item and
            // update it with the values entered by the user
            if (SPContext.Current.FormContext.FormMode == SPControlMode.New)
            {
                // In New mode the context item is assumed to exist already with an ID, since the
                // edit form URL is built from that ID.
                SPListItem item = SPContext.Current.Item as SPListItem;

                // check for optional Content type ID and IsDlg values passed from the request
                string strCTHeader = HttpContext.Current.Request.QueryString["ContentTypeId"];
                string strIsDlg = HttpContext.Current.Request.QueryString["IsDlg"];
                // Content type, IsDlg and Source are carried across so the edit form keeps the
                // dialog mode and return page; only Source is URL-encoded.
                string strSource = HttpContext.Current.Request.QueryString["Source"];

                // build the edit form URL
                string strURL = item.Web.Url
                                    + "/" + item.ParentList.Forms[PAGETYPE.PAGE_EDITFORM].Url
                                    + "?id=" + item.ID.ToString()
                                    + (!string.IsNullOrEmpty(strCTHeader) ? "&ContentTypeId=" + strCTHeader : string.Empty)
                                    + (!string.IsNullOrEmpty(strIsDlg) ? "&IsDlg=" + strIsDlg : string.Empty)
                                    + (!string.IsNullOrEmpty(strSource) ? "&Source=" + SPHttpUtility.UrlKeyValueEncode(strSource) : string.Empty);

                // redirect to Edit Item form
                HttpContext.Current.Response.Redirect(strURL);
            }
        }
    }
}
