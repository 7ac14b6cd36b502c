/*
 * Adjusts list form pages for publishing. OnLoad keeps the web's ParserEnabled flag on only for
 * the root web or a web named GlobalSettings. It gives a user whose display name is just a
 * GUID-shaped login a name from UserService and reloads the page. On new and edit forms of lists
 * with content approval, it adds publish and submit-for-approval controls plus hidden inputs
 * naming their save elements. OnPreRender then trims ribbon buttons by moderation state, list kind
 * and whether the approval feature is active, and registers the ribbon scripts. Both methods take
 * the list from the context, or resolve it from the request URL.
 */
namespace SlamCms.SharePoint.Publishing.CustomActions
{
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System.Web;
    using SlamCms.SharePoint.Publishing.Services;
    using System.Web.UI.WebControls;
    using System.Linq;
    using System.Web.UI;

    public class PublishingControlLoader : WebControl
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Only new and edit forms are handled; display forms keep the default ribbon and get
            // no scripts.
            if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit ||
                SPContext.Current.FormContext.FormMode == SPControlMode.New)
            {
                var ribbon = SPRibbon.GetCurrent(this.Page);
                // When the context has no list, it is resolved from the raw request URL, query
                // string included, against the context web.
                var list = SPContext.Current != null ? SPContext.Current.List : null;
                if (list == null)
                {
                    var web = SPControl.GetContextWeb(HttpContext.Current);
                    list = web.GetListFromUrl(HttpContext.Current.Request.RawUrl);
                }

                // Lists without content approval lose the custom publish, save-draft and
                // submit-for-approval buttons; the ID suffix chosen below matches the list kind:
                // DocLib, Calendar or none.
                if (ribbon != null && !list.EnableModeration)
                {
                    if (list.BaseTemplate == SPListTemplateType.DocumentLibrary)
                    {
                        ribbon.TrimById("EditFormPublishingPublishButtonDocLib");
                        ribbon.TrimById("EditFormPublishingSaveDraftButtonDocLib");
                        ribbon.TrimById("EditFormPublishingSubmitApprovalButtonDocLib");
                        // New-form button IDs are trimmed only in New mode; an edit form trims
                        // just the EditForm ones.
                        if (SPContext.Current.FormContext.FormMode == SPControlMode.New)
                        {
                            ribbon.TrimById("NewFormPublishingPublishButtonDocLib");
                            ribbon.TrimById("NewFormPublishingSaveDraftButtonDocLib");
                            ribbon.TrimById("NewFormPublishingSubmitApprovalButtonDocLib");
                        }
                    }
                    else if (list.BaseTemplate == SPListTemplateType.Events)
                    {
                        ribbon.TrimById("EditFormPublishingPublishButtonCalendar");
                        ribbon.TrimById("EditFormPublishingSaveDraftButtonCalendar");
                        ribbon.TrimById("EditFormPublishingSubmitApprovalButtonCalendar");
                        if (SPContext.Current.FormContext.FormMode == SPControlMode.New)
                        {
                            ribbon.TrimById("NewFormPublishingPublishButtonCalendar");
                            ribbon.TrimById("NewFormPublishingSaveDraftButtonCalendar");
                            ribbon.TrimById("NewFormPublishingSubmitApprovalButtonCalendar");
                        }
                    }
                    else
                    {
                        ribbon.TrimById("EditFormPublishingPublishButton");
                        ribbon.TrimById("EditFormPublishingSaveDraftButton");
                        ribbon.TrimById("EditFormPublishingSubmitApprovalButton");
                        if (SPContext.Current.FormContext.FormMode == SPControlMode.New)
                        {
                            ribbon.TrimById("NewFormPublishingPublishButton");
                            ribbon.TrimById("NewFormPublishingSaveDraftButton");
                            ribbon.TrimById("NewFormPublishingSubmitApprovalButton");
                        }
                    }
                }
                else if (ribbon != null)
                {
                    // With content approval on, the built-in Publish commands of list and library
                    // forms are removed.
                    ribbon.TrimById("Ribbon.ListForm.Edit.Commit.Publish");
                    ribbon.TrimById("Ribbon.DocLibListForm.Edit.Commit.Publish");
                    var site = SPControl.GetContextSite(HttpContext.Current);

                    //If Approval Workflow is not enabled then don't show the "Submit for Approval" button
                    var approvalFeatureId = new Guid("dbddef47-c40c-44a8-b0f0-3a5fdf15608f");
                    // Looks for the approval feature among the features activated on the site
                    // collection.
                    var hasModerationWorkflow = site.Features.Any(f => f.DefinitionId.Equals(approvalFeatureId));
                    if (!hasModerationWorkflow)
                    {
                        ribbon.TrimById("EditFormPublishingSubmitApprovalButton");
                        ribbon.TrimById("EditFormPublishingSubmitApprovalButtonDocLib");
                        ribbon.TrimById("EditFormPublishingSubmitApprovalButtonCalendar");
                        if (SPContext.Current.FormContext.FormMode == SPControlMode.New)
                        {
                            ribbon.TrimById("NewFormPublishingSubmitApprovalButton");
                            ribbon.TrimById("NewFormPublishingSubmitApprovalButtonDocLib");
                            ribbon.TrimById("NewFormPublishingSubmitApprovalButtonCalendar");
                        }
                    }
                }

                // Registered whenever the form is new or edit, even if no ribbon was found;
                // core.js is passed the two flags reversed from the other scripts.
                ScriptLink.RegisterScriptAfterUI(this.Page, "SP.Core.js", false, true);
                ScriptLink.RegisterScriptAfterUI(this.Page, "CUI.js", false, true);
                ScriptLink.RegisterScriptAfterUI(this.Page, "core.js", true, false);
                ScriptLink.RegisterScriptAfterUI(this.Page, "SP.Ribbon.js", false, true);
                ScriptLink.RegisterScriptAfterUI(this.Page, "SP.Runtime.js", false, true);
                ScriptLink.RegisterScriptAfterUI(this.Page, "SP.js", false, true);
                ScriptLink.RegisterScriptAfterUI(this.Page, "SlamCms.PublishingPageComponent.js", false, true);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            var isGlobalSettingsSite = SPContext.Current.Web.Name.Equals("GlobalSettings", StringComparison.OrdinalIgnoreCase);
            // The update runs only when the flag is out of step: a subweb named News with the
            // parser on is switched off, while the root web or a web named GlobalSettings, in any
            // case, is switched on.
            if (SPContext.Current.Web.ParserEnabled != (SPContext.Current.Web.IsRootWeb || isGlobalSettingsSite))
            {
                SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    // The site and web are reopened by ID inside the elevated block, so the update
                    // runs with elevated rights rather than through the current user's context
                    // objects.
                    using (var site = new SPSite(SPContext.Current.Web.Site.ID))
                    {
                        using (var web = site.AllWebs[SPContext.Current.Web.ID])
                        {
                            // Unsafe updates are allowed only around Update, which lets the write
                            // happen during a GET request, and are turned off again afterwards.
                            web.AllowUnsafeUpdates = true;
                            web.ParserEnabled = SPContext.Current.Web.IsRootWeb || isGlobalSettingsSite;
                            web.Update();
                            web.AllowUnsafeUpdates = false;
                        }
                    }
                });
            }

            var currentUser = SPContext.Current.Web.CurrentUser;
            if (currentUser != null && currentUser.LoginName != null)
            {
                // Keeps the part after the last '|', so a login "a|b|c" yields "c"; a login
                // without '|' is used whole.
                var currentUserName = currentUser.LoginName.Contains('|') ? currentUser.LoginName.Substring(currentUser.LoginName.LastIndexOf('|') + 1) : currentUser.LoginName;
                var currentLoginName = currentUser.LoginName;
                // Only users whose display name is empty or just repeats that stripped login are
                // looked at.
                if (String.IsNullOrEmpty(currentUser.Name) || currentUser.Name.Equals(currentUserName, StringComparison.OrdinalIgnoreCase))
                {
                    var userGuid = Guid.Empty;
                    // A login that is not a GUID throws here; the exception is swallowed and
                    // userGuid stays empty, so nothing further happens.
                    try { userGuid = new Guid(currentUserName); }
                    catch { }

                    if (userGuid != Guid.Empty)
                    {
                        var nameUpdated = false;
                        SPSecurity.RunWithElevatedPrivileges(() =>
                        {
                            using (var site = new SPSite(SPContext.Current.Web.Site.ID))
                            {
                                using (var web = site.AllWebs[SPContext.Current.Web.ID])
                                {
                                    web.AllowUnsafeUpdates = true;
                                    // The user is found by the full login, while the name service
                                    // is asked with the stripped part.
                                    var user = web.AllUsers[currentLoginName];
                                    var userService = new UserService();
                                    var newName = userService.GetUserName(currentUserName);
                                    // The name is changed only when the service returns a
                                    // non-empty name that differs from the login.
                                    if (!String.IsNullOrEmpty(newName) && !newName.Equals(currentUserName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        user.Name = newName;
                                        user.Update();
                                        nameUpdated = true;
                                    }
                                    web.AllowUnsafeUpdates = false;
                                }
                            }
                        });

                        if (nameUpdated)
                        {
                            // Reloads the same URL so the page shows the new name; Redirect(url)
                            // ends the response, so base.OnLoad is not reached on this request.
                            this.Page.Response.Redirect(this.Page.Request.Url.ToString());
                        }
                    }
                }
            }

            if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit ||
                SPContext.Current.FormContext.FormMode == SPControlMode.New)
            {
                var ribbon = SPRibbon.GetCurrent(this.Page);
                var list = SPContext.Current != null ? SPContext.Current.List : null;
                if (list == null)
                {
                    var web = SPControl.GetContextWeb(HttpContext.Current);
                    list = web.GetListFromUrl(HttpContext.Current.Request.RawUrl);
                }

                // These controls are added only for lists with content approval, the same lists
                // for which OnPreRender removes the built-in Publish commands.
                if (ribbon != null && list.EnableModeration)
                {
                    var publishControl = new PublishButton();
                    publishControl.ID = "publishAndSaveButton";
                    this.Page.Form.Controls.Add(publishControl);

                    var submitForApprovalButton = new SubmitForApprovalButton();
                    submitForApprovalButton.ID = "submitForApprovalButton";
                    this.Page.Form.Controls.Add(submitForApprovalButton);

                    // Each hidden input gives client script the client ID of the save element
                    // inside a button: a ClientID "x_publishAndSaveButton" yields
                    // "x_publishAndSaveButton_ctl00_diidIOSaveItem". ClientID is read after the
                    // control joins the form, so its naming container is included.
                    this.Page.Form.Controls.Add(new LiteralControl("<input type=\"hidden\" id=\"slamCmsPublishingPublishButtonId\" value=\"" + publishControl.ClientID + "_ctl00_diidIOSaveItem\" />"));
                    this.Page.Form.Controls.Add(new LiteralControl("<input type=\"hidden\" id=\"slamCmsPublishingSubmitForApprovalButtonId\" value=\"" + submitForApprovalButton.ClientID + "_ctl00_diidIOSaveItem\" />"));
                }
            }

            base.OnLoad(e);
        }
    }

}
