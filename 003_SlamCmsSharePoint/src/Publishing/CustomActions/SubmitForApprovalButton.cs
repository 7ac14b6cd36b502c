/*
 * Save button that marks items on moderated lists as submitted for approval by setting the
 * SubmitItemForApproval property. SaveItem sets the flag on the form's item so the base save
 * stores it together with the edits. SetSubmitForApproval sets the same flag, but only for
 * postbacks from submitForApprovalButton. ResetSubmitForApproval clears it afterwards on a fresh
 * copy of the item. Visible shows the button only on moderated lists.
 */
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam.Configuration;
using Slam.Data;
using Slam.Events;
using Slam.SharePoint;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;

namespace SlamCms.SharePoint.Publishing.CustomActions
{
    [ToolboxData("<{0}:SubmitForApprovalButton runat=\"server\" />")]
    public class SubmitForApprovalButton : SaveButton
    {

        public SubmitForApprovalButton()
        {
            base.ControlMode = SPControlMode.Edit;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

        }

        protected override bool SaveItem()
        {
            if (base.List.EnableModeration)
            {
                // The flag is set on the in-memory item so base.SaveItem writes it along with the
                // user's edits. On lists without moderation nothing is added.
                base.ListItem.SetSlamProperty("SubmitItemForApproval", true);
            }

            bool returnValue = base.SaveItem();
            return returnValue;
        }

        protected void SetSubmitForApproval()
        {
            // Acts only when the postback's event target contains "submitForApprovalButton" and
            // the list uses moderation.
            if (Page.Request.Params["__EVENTTARGET"].Contains("submitForApprovalButton"))
            {
                if (base.List.EnableModeration)
                {
                    base.ListItem.SetSlamProperty("SubmitItemForApproval", true);
                }
            }
        }


        protected void ResetSubmitForApproval()
        {
            if (Page.Request.Params["__EVENTTARGET"].Contains("submitForApprovalButton"))
            {
                if (base.List.EnableModeration)
                {
                    // The item is read again by ID so the flag is cleared on the stored item.
                    // SystemUpdate(false) with handlers off writes the change without a new
                    // version and without firing events.
                    SPListItem item = SPContext.Current.List.GetItemById(SPContext.Current.ListItem.ID);

                    item.SetSlamProperty("SubmitItemForApproval", false);
                    EventUtility eventUtility = new EventUtility();
                    eventUtility.DisableEventHandlers();
                    item.SystemUpdate(false);
                    eventUtility.EnableEventHandlers();
                }
            }
        }

        protected override string DefaultTemplateName
        {
            get { return "SlamCMSSubmitForApprovalButton"; }
        }

        public override bool Visible
        {
            [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
            get
            {
                bool visible = false;
                // Hidden on lists without moderation. Users lacking EditListItems see the button
                // but disabled, found as the first or second child of the first child control.
                if (base.List != null && base.List.EnableModeration)
                {
                    visible = base.Visible;
                    if (!base.List.DoesUserHavePermissions(SPBasePermissions.EditListItems))
                    {
                        if (this.Controls[0].Controls[0] is System.Web.UI.WebControls.Button)
                        {
                            (this.Controls[0].Controls[0] as System.Web.UI.WebControls.Button).Enabled = false;
                        }
                        else if (this.Controls[0].Controls[1] is System.Web.UI.WebControls.Button)
                        {
                            (this.Controls[0].Controls[1] as System.Web.UI.WebControls.Button).Enabled = false;
                        }
                    }
                }
                return visible;
            }

            [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
            set
            {
                base.Visible = value; ;
            }
        }




    }
}
