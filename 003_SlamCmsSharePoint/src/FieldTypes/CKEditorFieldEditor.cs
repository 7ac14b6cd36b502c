/*
 * Builds the settings panel shown for a custom rich-text field on SharePoint's field-editing page.
 * On the first request, InitializeWithField walks every web in the current site collection, fills
 * one drop-down with visible document libraries and another with visible picture libraries, then
 * preselects the values already stored on the field. OnSaveChange writes the chosen upload
 * folders, the config file name and the rich-text setting back onto the field as custom
 * properties. The folder values saved here are the same server-relative paths that
 * InitializeWithField later matches with FindByValue, so both methods depend on the paths being
 * built the same way.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    public class CKEditorFieldEditor : UserControl, IFieldEditor
    {
        /// <summary>
        /// ASP.NET fills these protected fields from the controls with matching IDs in the user
        /// control's markup.
        /// </summary>
        protected UserControl CKEditorSection;
        protected CheckBox saveAsRichTextCheck;
        protected UserControl ifcConfigFile;
        protected TextBox txtConfigFile;
        protected UserControl ifcDocumnetUploadPath;
        protected UserControl ifcImageUploadPath;
        protected DropDownList ddlDocumentLibraryList;
        protected DropDownList ddlImageLibraryList;

        #region IFieldEditor Members
        /// <summary>
        /// Returning true puts these settings in a section of their own on the field page.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }
        #endregion

        #region IFieldEditor Members

        public void InitializeWithField(SPField field)
        {
            SlamField slamField = field as SlamField;

            // On postbacks, view state already holds the items and the user's selection. Adding
            // the items again would append duplicates and reset what the user picked.
            if (!Page.IsPostBack)
            {
                SPSite site = SPControl.GetContextSite(HttpContext.Current);

                // The loop reads the lists of each web in the collection, and each SPWeb is
                // released at the end of its own pass.
                foreach (SPWeb web in site.AllWebs)
                {
                    foreach (SPList list in web.Lists)
                    {
                        if (!list.Hidden)
                        {
                            if (list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.DocumentLibrary || list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.PictureLibrary)
                            {
                                // The value is a server-relative folder path ending in a slash.
                                // For a web at "/news" with root folder "Documents", it is
                                // "/news/Documents/". For the root web, "/" trims to "", so the
                                // value is "/Documents/" and the text reads "[Root] - Documents".
                                if (list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.DocumentLibrary)
                                    ddlDocumentLibraryList.Items.Add(new ListItem((string.IsNullOrEmpty(web.Name) ? "[Root]" : web.Name) + " - " + list.Title, ("/" + web.ServerRelativeUrl.TrimStart('/')).TrimEnd('/') + ("/" + list.RootFolder.Url).TrimEnd('/') + "/"));
                                if (list.BaseTemplate == Microsoft.SharePoint.SPListTemplateType.PictureLibrary)
                                    ddlImageLibraryList.Items.Add(new ListItem((string.IsNullOrEmpty(web.Name) ? "[Root]" : web.Name) + " - " + list.Title, ("/" + web.ServerRelativeUrl.TrimStart('/')).TrimEnd('/') + ("/" + list.RootFolder.Url).TrimEnd('/') + "/"));
                            }
                        }
                    }
                    web.Dispose();
                }

                // The placeholder is inserted at index 0 after the loop, with an empty value.
                // OnSaveChange treats index 0 as "no choice".
                ddlDocumentLibraryList.Items.Insert(0, new ListItem("--Select--", ""));
                ddlImageLibraryList.Items.Insert(0, new ListItem("--Select--", ""));

                if (slamField != null)
                {
                    string configFileName = (string)slamField.GetCustomPropertyValue("ConfigFileName");
                    string imageFolderPath = (string)slamField.GetCustomPropertyValue("ImageUploadPath");
                    string documentFolderPath = (string)slamField.GetCustomPropertyValue("DocumentUploadPath");

                    txtConfigFile.Text = configFileName;

                    // FindByValue returns null when the stored path matches no listed library or
                    // was never set, and the placeholder then stays selected.
                    var imageFolderItem = ddlImageLibraryList.Items.FindByValue(imageFolderPath);
                    if (imageFolderItem != null)
                        imageFolderItem.Selected = true;

                    var documentFolderItem = ddlDocumentLibraryList.Items.FindByValue(documentFolderPath);
                    if (documentFolderItem != null)
                        documentFolderItem.Selected = true;
                }
            }
        }

        public void OnSaveChange(SPField field, bool isNewField)
        {
            var slamField = field as SlamField;

            // Picking "--Select--" skips the write, so a path saved earlier is kept rather than
            // cleared.
            if (ddlDocumentLibraryList.SelectedIndex > 0)
                slamField.SetCustomProperty("DocumentUploadPath", typeof(string), ddlDocumentLibraryList.SelectedValue);
            if (ddlImageLibraryList.SelectedIndex > 0)
                slamField.SetCustomProperty("ImageUploadPath", typeof(string), ddlImageLibraryList.SelectedValue);

            // Unlike the folders, the config file name is always written, even when the box is
            // empty.
            slamField.SetCustomProperty("ConfigFileName", typeof(string), txtConfigFile.Text);
            slamField.SetRichTextMode(saveAsRichTextCheck.Checked, SPRichTextMode.FullHtml);
        }

        #endregion
    }
}
