using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using siesta = Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    /// <summary>
    /// An editable/uneditable text field. Editable by users with web management permissions,
    /// uneditable to the rest of the users.
    /// </summary>
    public class UneditableTextFieldControl : siesta.SlamFieldControl
    {
        protected TextBox txtField;
        protected Label lblText;

        #region Properties
        protected override string DefaultTemplateName
        {
            get
            {
                return "SlamCMSUneditableTextFieldControl";
            }
        }

        public override object Value
        {
            get 
            {
                EnsureChildControls();
                // An empty text box falls back to the label, so users who only see the label still
                // post back the stored value.
                return Convert.ToString(!string.IsNullOrEmpty(txtField.Text) ? txtField.Text : lblText.Text);
            }
            set
            {
                EnsureChildControls();
                // Both controls hold the same value because either one may be the visible one; a
                // null value throws here.
                txtField.Text = value.ToString();
                lblText.Text = value.ToString();
            }
        }
        #endregion
        #region Events
        [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
        protected override void OnInit(EventArgs e)
        {
             // Disable caching of control state.
            this.CanCacheRenderedFieldValue = false;
            base.OnInit(e);
        }
        #endregion
        #region Methods
        protected override void CreateChildControls()
        {
            // Without a field there is no template to search, so child controls stay unset.
            if (this.Field == null)
            return;
            base.CreateChildControls();

            // In display mode the edit controls are never looked up, so txtField and lblText may
            // stay null.
            if (this.ControlMode == SPControlMode.Display) {
                return; // Don't change behavior while the field is on display mode.
            }

            // Find the controls for displaying/editing the field
            this.txtField = (TextBox)TemplateContainer.FindControl("txtField");
            this.lblText = (Label)TemplateContainer.FindControl("lblText");

            // If the field does not need value caching, render the field value (if any) onto
            // the controls.
            if (!IsFieldValueCached) {
                // A null item value leaves both controls with their template text.
                if (ItemFieldValue != null) {
                    this.txtField.Text = ItemFieldValue.ToString();
                    this.lblText.Text = ItemFieldValue.ToString();
                }

                // Check the user's web management permissions on the current list to
                // decide if the markup for the display mode should be visible or the
                // markup for the edit mode.
                // Since in this case there is no difference on the rendered markup of 
                // this field when other control modes (different to Edit) are used,
                // we are finding here only the field controls needed for edit mode.
                bool userCanManageWeb = this.List.DoesUserHavePermissions(Microsoft.SharePoint.SPBasePermissions.ManageWeb);
                // An empty field stays editable for everyone, so a first value can always be
                // entered.
                this.txtField.Visible = this.ItemFieldValue == null || userCanManageWeb;
                // The label shows only when a value exists and the user lacks ManageWeb; exactly
                // one control is visible.
                this.lblText.Visible = this.ItemFieldValue != null && !userCanManageWeb;
            }
        }
        #endregion
    }
}
