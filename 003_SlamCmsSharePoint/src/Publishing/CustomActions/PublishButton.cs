/*
 * Save button for list forms that saves the item and then approves it, so a moderated list can be
 * published in one click. SaveItem turns event handlers off and then follows one of two paths. For
 * moderated lists that are not document libraries, it sets Approved before the base save and skips
 * the later approval. Otherwise it saves first, re-reads the item, checks in a checked-out file,
 * and approves the item with a second Update after handlers are back on. Publish handles postbacks
 * from publishAndSaveButton, and Visible shows the button only on moderated lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using SlamCms.Configuration;
using Slam.Configuration;
using Slam.SharePoint;
using Slam.Events;

namespace SlamCms.SharePoint.Publishing.CustomActions
{
    [ToolboxData("<{0}:PublishButton runat=\"server\" />")]
    public class PublishButton : SaveButton
    {

        public PublishButton()
        {
            // Edit mode, because the button acts on an item that already exists.
            base.ControlMode = SPControlMode.Edit;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

        }


        protected override bool SaveItem()
        {
            EventUtility eventUtility = new EventUtility();
            string previousTitle = "";
            // Handlers are turned back on in one of three places: before the save on the
            // approve-in-place path, after a failed save, or just before the approval Update.
            eventUtility.DisableEventHandlers();

            bool publish = true;
            // Approving the in-memory item before base.SaveItem lets one save store both the edits
            // and the approval. Setting publish to false skips the second update, and handlers are
            // re-enabled so this save raises events.
            if (base.List.EnableModeration && base.List.BaseType != SPBaseType.DocumentLibrary)
            {
                ListItem.ModerationInformation.Status = SPModerationStatusType.Approved;
                publish = false;
                eventUtility.EnableEventHandlers();
            }
            else if (base.List.EnableModeration && base.List.BaseType == SPBaseType.DocumentLibrary)
            {
                try
                {
                    // The folder name is captured before saving so it can be compared afterwards.
                    // Any error reading Folder is swallowed, which leaves previousTitle empty and
                    // skips the rename check.
                    if(ListItem.Folder != null)
                    {
                        previousTitle = ListItem.Folder.Name;
                    }
                   
                }catch{}
            }



            bool saveSuccessfull = false;
            try
            {
                saveSuccessfull = base.SaveItem();
            }
            finally
            {
                // Handlers stay off after a successful save until the publish branch below, and
                // are restored here when the save fails or throws.
                if (!saveSuccessfull)
                {
                    eventUtility.EnableEventHandlers();
                }
            }
            if (saveSuccessfull)
            {
                if (publish)
                {
                    eventUtility.EnableEventHandlers();
                    // The item is fetched again by ID so the approval is applied to the stored
                    // item after the save.
                    SPListItem item = SPContext.Current.List.GetItemById(SPContext.Current.ListItem.ID);

                    if (base.List.BaseType == SPBaseType.DocumentLibrary && item.File != null)
                    {
                        // A checked-out file is checked in first. After a 500 ms pause the item is
                        // read again, so the approval applies to the checked-in version.
                        if (item.File.CheckOutType != SPFile.SPCheckOutType.None)
                        {
                            item.File.CheckIn("SlamCMS - Publish Item");
                            System.Threading.Thread.Sleep(500);
                            item = SPContext.Current.List.GetItemById(SPContext.Current.ListItem.ID);
                        }
                    }


                    item.ModerationInformation.Status = SPModerationStatusType.Approved;

                    bool handleFileRename = false;
                    // This applies only to moderated libraries whose folder name was read before
                    // the save. FolderNameChanged records whether the form item's folder name now
                    // differs, so "Old" against "New" gives true, and a 500 ms pause follows the
                    // update.
                    if (base.List.EnableModeration && base.List.BaseType == SPBaseType.DocumentLibrary && !String.IsNullOrEmpty(previousTitle))
                    {
                        SlamItemContext.FolderNameChanged = !previousTitle.Equals(this.ListItem.Folder.Name);
                        handleFileRename = true;

                    }

                    item.Update();

                    if (handleFileRename)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                }
            }

            return saveSuccessfull;
        }

        protected void Publish()
        {
            // Runs only for postbacks whose event target contains "publishAndSaveButton", and only
            // on moderated lists.
            if (Page.Request.Params["__EVENTTARGET"].Contains("publishAndSaveButton"))
            {
                if (base.List.EnableModeration)
                {
                    SPListItem item = SPContext.Current.List.GetItemById(SPContext.Current.ListItem.ID);

                    // The SynchronousUpdate flag is saved with SystemUpdate(false) while handlers
                    // are off, which stores it without a new version or events. The approval
                    // Update also runs with handlers off. SlamUpdate is then called with the
                    // current user's login name.
                    item.SetSlamProperty("SynchronousUpdate", true);
                    EventUtility eventUtility = new EventUtility();
                    eventUtility.DisableEventHandlers();
                    item.SystemUpdate(false);
                    item.ModerationInformation.Status = SPModerationStatusType.Approved;
                    item.Update();
                    eventUtility.EnableEventHandlers();
                    if (base.List.BaseType == SPBaseType.DocumentLibrary)
                    {
                        // For document libraries there is a 500 ms pause, then a fresh read of the
                        // item before SlamUpdate.
                        System.Threading.Thread.Sleep(500);
                        item = SPContext.Current.List.GetItemById(SPContext.Current.ListItem.ID);
                    }

                    item.SlamUpdate(true, false, false, SPContext.Current.Web.CurrentUser.LoginName, false);


                }
            }
        }
        protected override string DefaultTemplateName
        {
            get { return "SlamCMSPublishButton"; }
        }

        public override bool Visible
        {
            [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
            get
            {
                bool visible = false;
                // The button is hidden unless the list exists and uses moderation. Users without
                // ApproveItems still see it, but disabled, and the Button is looked for as the
                // first or second child of the first child control.
                if (base.List != null && base.List.EnableModeration)
                {
                    visible = base.Visible;
                    if (!base.List.DoesUserHavePermissions(SPBasePermissions.ApproveItems))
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
