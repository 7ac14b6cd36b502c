/*
 * Lets an author replace the file behind a document library item from its edit form. Run acts only
 * in Edit mode. It clears the upload field on first load and registers an ItemUpdated action that
 * copies the uploaded file's bytes and name onto the item's own file. It also emits client script
 * whose Replace and Cancel buttons switch between the Name box and the upload control. The two
 * private helpers build that script from the upload control's client IDs.
 */
using System.Linq;
using System.Text;
using System.Web.UI;
using SlamCms.Configuration;
using Slam.FieldTypes;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System;
using System.Web;
using Slam;
using Slam.SharePoint;
using Slam.Events;
using SlamCms.SharePoint.Core;


namespace SlamCms.SharePoint.FieldTypes
{
    [SlamFieldAction(DisplayName = "RegisterDocumentReplacementUploadField", Synchronous = true, ActionType = SlamFieldActionType.Display)]
    public class RegisterDocumentReplacementUploadFieldAction : ISlamFieldAction
    {
        /// <summary>
        /// Registers event to preform the document replacement
        /// </summary>
        /// <param name="context"></param>
        public void Run(SlamFieldActionContext context)
        {
            if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
            {
                // The field is cleared only on the first GET, so a posted value survives a
                // postback. The in-memory item is changed but not saved here.
                if (context.HttpContext.Handler is Page && !((Page)context.HttpContext.Handler).IsPostBack)
                {
                    context.SPContext.ListItem[context.Field.Title] = "";
                }

                if (context.FieldControl is EnhancedFileUploadFieldControl)
                {
                    // The callback runs after the item is saved and closes over context, so it
                    // reads the field and upload control of the request that registered it.
                    SlamContext.Get(context.SPContext.List).Actions.Register(SlamEvent.ItemUpdated, actionListItem =>
                        {
                            // Only items backed by a file are processed. The field value is later
                            // used as the URL of the uploaded replacement file.
                            if (actionListItem.File != null)
                            {
                                if (actionListItem.Fields.ContainsFieldWithStaticName(context.Field.StaticName))
                                {
                                    string fieldValue = Convert.ToString(actionListItem[context.Field.Title]);

                                    if (!string.IsNullOrEmpty(fieldValue))
                                    {
                                        var control = context.FieldControl as EnhancedFileUploadFieldControl;
                                        if (control.StorageMode == "Document Library")
                                        {

                                            //Need to get the file from the library defined in the Upload control. Chances are the document library might be in a parent or child site. 
                                            byte[] replacementFileBytes = null;
                                            string replacementFileName = string.Empty;
                                            DateTime replacementFileModified = DateTime.MinValue;
                                            // With elevated privileges, every web in the site
                                            // collection is checked. GetList throws when a web
                                            // lacks the configured library, and the empty catch
                                            // turns that into a skip. A later web that has the
                                            // library overwrites the values taken from an earlier
                                            // one.
                                            SlamCmsContext.SharePoint.WithElevatedPrivileges().SiteCollection(actionListItem.Web.Site.ID, (sc) =>
                                            {
                                                foreach (SPWeb web in sc.AllWebs)
                                                {
                                                     SPList saveStorageDocLibrary = null;
                                                     try{
                                                        saveStorageDocLibrary = web.Lists.GetList(new Guid(control.SaveDocumentLibrary),false);
                                                        }catch{}
                                                     if (saveStorageDocLibrary != null)
                                                     {
                                                       var file = web.GetFile(fieldValue);
                                                       if (file != null)
                                                         {
                                                             replacementFileBytes = file.OpenBinary();
                                                             replacementFileName = file.Name;
                                                             replacementFileModified = file.TimeLastModified;
                                                          }
                                                      }
                                                     // Each web from AllWebs is disposed inside the loop,
                                                     // because the collection hands out a new SPWeb for
                                                     // each element.
                                                     web.Dispose();
                                                }                 
                                            });

                                            if (replacementFileBytes != null)
                                            {
                                                // The name comparison is taken before the move,
                                                // since afterwards the item's file name already
                                                // equals the replacement name, and it decides
                                                // whether SlamUpdate runs.
                                                bool replacementNameAndDestination = (!actionListItem.File.Name.Equals(replacementFileName));
                                                EventUtility eventUtility = new EventUtility();
                                                // Event handlers are off while the file is
                                                // overwritten and moved and the item is updated, so
                                                // these changes raise no item events until they are
                                                // enabled again below.
                                                eventUtility.DisableEventHandlers();

                                                // Saving new content can change the approval status,
                                                // so the previous status is kept and written back if
                                                // it differs after the reload.
                                                SPModerationStatusType prevModStatus = actionListItem.ModerationInformation.Status;
                                                actionListItem.File.SaveBinary(replacementFileBytes);
                                                // The file stays in its folder and takes the
                                                // replacement's name, so a replacement named
                                                // report.pdf turns folder/old.docx into
                                                // folder/report.pdf.
                                                actionListItem.File.MoveTo(actionListItem.File.ParentFolder.Url + "/" + replacementFileName);

                                                // The item is fetched again by ID because the object
                                                // in hand still reflects its state before the save
                                                // and the move.
                                                actionListItem = actionListItem.ParentList.GetItemById(actionListItem.ID);

                                                if (actionListItem.ModerationInformation.Status != prevModStatus)
                                                {
                                                    actionListItem.ModerationInformation.Status = prevModStatus;
                                                    actionListItem.Update();
                                                }
                                                if(replacementNameAndDestination){
                                                  actionListItem.SlamUpdate();
                                                }
                                                

                                                eventUtility.EnableEventHandlers();

                                            }
                                        }
                                    }
                                }
                            }
                        });
                    

                    var page = HttpContext.Current.Handler as Page;
                    if (page != null)
                    {
                        page.ClientScript.RegisterClientScriptInclude("jquery", page.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));

                        // Name is the title attribute of the document name input. The show and
                        // hide functions are emitted before the ready callback that adds the
                        // buttons, so the buttons' onClick handlers can call them.
                        string pageEditJavULogic = string.Format(@"<script type=""text/javascript"">{0}$('document').ready(function a(){{{1}}});</script>", DocumentReplacementReadyScript("Name", context.FieldControl), DocumentReplacementButtonsScript("Name", context.FieldControl));
                        page.ClientScript.RegisterClientScriptBlock(GetType(), "DocumentReplacementUpload", pageEditJavULogic);
                    }

                }
            }

        }

        /// <summary>
        /// Gets the display script on page ready 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="enhacedUpload"></param>
        /// <returns></returns>
        private string DocumentReplacementReadyScript(string fieldName, Control enhacedUpload)
        {
            StringBuilder displayScript = new StringBuilder("");
            // Controls[0].Controls[1] is the inner child whose client ID anchors the selectors.
            // Four parent() steps climb from it, and from the Name input, to the enclosing element
            // that is shown or hidden.
            displayScript.Append(String.Format(@"function ShowUploadControl()
											{{
												$('#{0}').parent().parent().parent().parent().show();
												$('input[Title=\'{1}\']').parent().parent().parent().parent().hide();
											}}", enhacedUpload.Controls[0].Controls[1].ClientID, fieldName));

            // Hiding the upload control also clicks any RemoveIcon inside it, which discards a
            // file already queued, and brings the Name input back.
            displayScript.Append(String.Format(@"function HideUploadControl()
														{{
															$('#{0}').parent().parent().parent().parent().hide();
															$('input[Title=\'{1}\']').parent().parent().parent().parent().show();
															if($('#{0} .RemoveIcon').length > 0)
																$('#{0} .RemoveIcon').trigger('click');
														}}", enhacedUpload.Controls[0].Controls[1].ClientID, fieldName));

            return displayScript.ToString();
        }

        /// <summary>
        /// Gets the apply button event 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="enhacedUpload"></param>
        /// <returns></returns>
        private string DocumentReplacementButtonsScript(string fieldName, Control enhacedUpload)
        {
            StringBuilder buttonsScript = new StringBuilder("");

            // Replace is placed next to the Name input and calls ShowUploadControl. Cancel is
            // placed beside the upload control's own cancel button and calls HideUploadControl.
            buttonsScript.Append("var btnReplace = '<input id=\"btnReplaceDocument\" style=\"margin-left:10px\" type=\"button\" value=\"Replace\" onClick=\"ShowUploadControl();\">';");
            buttonsScript.Append("var btnCancel = '<input id=\"btnCancelReplaceDocument\" type=\"button\" value=\"Cancel\" onClick=\"HideUploadControl();\">';");

            buttonsScript.Append(String.Format(@"$('input[Title=""{0}""]').parent().append(btnReplace);", fieldName));
            buttonsScript.Append(String.Format("$('#{0} .btnCancelUpload').parent().append(btnCancel);", enhacedUpload.Controls[0].Controls[1].ClientID));
            // HideUploadControl() is evaluated as this statement runs, so the upload control
            // starts hidden and the Name input visible as soon as the ready callback executes.
            buttonsScript.Append(String.Format("settings_{0}.uploader.bind('PostInit',HideUploadControl());", enhacedUpload.ClientID));

            return buttonsScript.ToString();
        }

    }
}
