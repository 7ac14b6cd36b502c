/*
 * Builds one jQuery snippet for a list item edit form and registers it to run in jQuery's ready
 * callback. The snippet hides the information bar and relabels Save buttons as Save Draft. When a
 * list item is in context, it also adapts the ribbon Delete button to the item's publishing
 * status.
 */
using System.Linq;
using System.Text;
using System.Web.UI;
using SlamCms.Configuration;
using Slam.FieldTypes;
using Microsoft.SharePoint.WebControls;
using SlamCms.SharePoint.SlamProfiles.ContentItem;
using Microsoft.SharePoint;

namespace SlamCms.SharePoint.FieldTypes
{
    [SlamFieldAction(DisplayName = "HideEditFormInformationBar", Synchronous = true, ActionType = SlamFieldActionType.Display)]
    public class HideEditFormInformationBarAction : ISlamFieldAction
    {
        /// <summary>
        /// Runs the Action which at run time will hide the Information bar located at the item level of edit forms 
        /// </summary>
        /// <param name="context"></param>
        public void Run(SlamFieldActionContext context)
        {
            var page = context.HttpContext.Handler as Page;
            if (page != null)
            {
                // The include is keyed jquery, so other actions that register the same key on this
                // page share a single script reference.
                page.ClientScript.RegisterClientScriptInclude("jquery", page.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));
                StringBuilder hideInformationBarScript = new StringBuilder("");
                hideInformationBarScript.Append("$('.ms-informationbar').hide();");

                hideInformationBarScript.Append("var saveButtons = $('input[type=button][value=\"Save\"]');");
                // Every button whose value is exactly Save is renamed, so a form with two Save
                // buttons ends up with two Save Draft labels.
                hideInformationBarScript.Append("for(i=0;i<saveButtons.length;i++){saveButtons[i].value = 'Save Draft';}");
                
                  if (SPContext.Current != null && SPContext.Current.ListItem != null)
                    {

                        string deleteText = "Delete<br>Item";
                        string deleteConfirm = "Are you sure you want to send the item(s) to the site Recycle Bin?";
                        // Status to label mapping: Live gives Retire Item, and Modified or
                        // PendingApprovalModified gives Delete Draft. Retired hides the button,
                        // and any other status keeps the default Delete Item label and prompt.
                        string contentStatus = SPListItemExtender.GetPublishingStatus(SPContext.Current.ListItem);
                        //Update the text of the Delete Button for the content Item
                        if (contentStatus == ContentItemStatus.Live.Name)
                        {
                            deleteText = "Retire<br>Item";
                            deleteConfirm = "Are you sure you would like to retire this item?";
                        }
                        else if (contentStatus == ContentItemStatus.Modified.Name || contentStatus == ContentItemStatus.PendingApprovalModified.Name)
                        {
                            deleteText = "Delete<br>Draft";
                            deleteConfirm = "Are you sure you would like to delete the current draft of this item?";
                        }
                        else if (contentStatus == ContentItemStatus.Retired.Name)
                        {
                            //Hide the Delete Button for retired items.
                          hideInformationBarScript.Append(" $('a[id=\"Ribbon.ListForm.Edit.Actions.DeleteItem-Large\"]').attr('style', 'display:none;'); ");
                        }

                        // Only a changed label adds the relabel script, so a Retired item, which
                        // keeps the default text, is only hidden. The relabel script also replaces
                        // the global L_STSRecycleConfirm_Text with the matching confirmation
                        // prompt.
                        if (deleteText != "Delete<br>Item")
                        {
                            hideInformationBarScript.Append(" $('a[id=\"Ribbon.ListForm.Edit.Actions.DeleteItem-Large\"]').find('.ms-cui-ctl-largelabel').html('" + deleteText + "'); L_STSRecycleConfirm_Text = '" + deleteConfirm + "'; ");

                        }

                    }


                string addJavaAction = string.Format(@"<script type=""text/javascript"">$('document').ready(function a(){{{0}}});</script>", hideInformationBarScript.ToString());
                // The tripled braces in the format wrap the script in a literal function body.
                // Registering under the HideInformationBar key for this type emits the block once
                // per page.
                page.ClientScript.RegisterClientScriptBlock(GetType(), "HideInformationBar", addJavaAction);

            }
        }

    }
}
