/*
 * Edits the settings of a SlamField upload field: where uploaded files go (Amazon S3, a document
 * library, a picture library, or the ifcFileSystem section for any other mode) and rules such as
 * allowed extensions, unique names and a per-item file limit. On the first request
 * InitializeWithField fills two dropdowns with the visible document and picture libraries of every
 * web in the site collection, then copies the field's stored custom properties into the controls.
 * SetSectionVisibility shows only the panels for the chosen mode, both at load and whenever the
 * mode dropdown posts back. OnSaveChange writes each control value back as a typed custom
 * property, under the same names InitializeWithField reads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using RestSharp;
using Slam.FieldTypes;
using SlamCms.Configuration;
using System.Collections.Generic;

namespace SlamCms.SharePoint.FieldTypes
{
    public partial class EnhancedFileUploadFieldEditor : System.Web.UI.UserControl, IFieldEditor
    {
        /// <summary>
        /// Returning true asks the host editor page to show these controls in a section of their
        /// own.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        /// <summary>
        /// AutoPostBack makes a mode change submit the page at once, so the handler below can swap
        /// the visible sections before anything is saved.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            ddlStorageMode.AutoPostBack = true;
            ddlStorageMode.SelectedIndexChanged += new EventHandler(ddlStorageMode_SelectedIndexChanged);
        }

        #region IFieldEditor
        public void InitializeWithField(SPField field)
        {
            SlamField ef = field as SlamField;
            // Lists and stored values are loaded only on the first request; on postbacks the
            // controls keep their view state, so repeating this would add duplicate dropdown items
            // and overwrite what the user typed.
            if (!this.Page.IsPostBack)
            {
                SPSite site = SPControl.GetContextSite(HttpContext.Current);

                // List of BLOB libraries
                foreach (SPWeb subWeb in site.AllWebs)
                {
                    SPWeb web = subWeb;
                    foreach (SPList list in web.Lists)
                    {
                        if (!list.Hidden)
                        {
                            if (list.BaseTemplate == SPListTemplateType.DocumentLibrary || list.BaseTemplate == SPListTemplateType.PictureLibrary)
                            {
                                // The item text is the web name, or [Root] for the unnamed root
                                // web, followed by the list title. The value is the list GUID,
                                // which is what gets stored and matched later. For example, a list
                                // titled Docs in the root web shows as "[Root] - Docs".
                                if (list.BaseTemplate == SPListTemplateType.DocumentLibrary) ddlSaveList.Items.Add(new ListItem((String.IsNullOrEmpty(web.Name) ? "[Root]" : web.Name) + " - " + list.Title, list.ID.ToString()));
                                if (list.BaseTemplate == SPListTemplateType.PictureLibrary) ddSavePictureList.Items.Add(new ListItem((String.IsNullOrEmpty(web.Name) ? "[Root]" : web.Name) + " - " + list.Title, list.ID.ToString()));

                            }
                        }
                    }
                    web.Dispose();
                }

                // If the field is not a SlamField, the controls keep their defaults and only the
                // section visibility is set.
                if (ef != null) 
                {
                    string storageMode = (string)ef.GetCustomPropertyValue("StorageMode");
                    string saveDocumentLibraryId = (string)ef.GetCustomPropertyValue("SaveDocumentLibrary");
                    string savePictureLibraryId = (string)ef.GetCustomPropertyValue("SavePictureLibrary");
                    txtSaveLocation.Text = (string)ef.GetCustomPropertyValue("SaveLocation");
                    txtAllowedFileExtensions.Text = (string)ef.GetCustomPropertyValue("AllowedFileExtensions");
                    txtBucket.Text = (string)ef.GetCustomPropertyValue("S3Bucket");
                    txtAccessKey.Text = (string)ef.GetCustomPropertyValue("S3AccessKey");
                    txtSecretKey.Text = (string)ef.GetCustomPropertyValue("S3SecretKey");

                    // Bool and int properties are read only when present, because unboxing a
                    // missing (null) value into a value type would throw; a missing one leaves the
                    // control's default.
                    if (ef.GetCustomPropertyValue("UniqueFileNames") != null)
                    {
                        chkUniqueFileNames.Checked = (bool)ef.GetCustomPropertyValue("UniqueFileNames");
                    }
                    if (ef.GetCustomPropertyValue("CreateUniqueFolders") != null)
                    {
                        chkCreateFolders.Checked = (bool)ef.GetCustomPropertyValue("CreateUniqueFolders");
                    }
                    if (ef.GetCustomPropertyValue("MaxFilesPerListItem") != null)
                    {
                        txtMaxFilesPerListItem.Text = ((int)ef.GetCustomPropertyValue("MaxFilesPerListItem")).ToString();
                    }

                    // An unknown or missing stored mode falls back to the first dropdown entry, so
                    // one set of sections is always shown.
                    ListItem li = ddlStorageMode.Items.FindByValue(storageMode);
                    if (li != null)
                    { 
                        li.Selected = true; 
                    }
                    else
                    {
                        ddlStorageMode.SelectedIndex = 0;
                    }

                    // A stored library that is now hidden or gone is not found here, so the
                    // dropdown keeps its default selection, and that selection is what the next
                    // save stores.
                    ListItem li2 = ddlSaveList.Items.FindByValue(saveDocumentLibraryId);
                    if (li2 != null) 
                    { 
                        li2.Selected = true; 
                    }

                    ListItem li3 = ddSavePictureList.Items.FindByValue(savePictureLibraryId);
                    if (li3 != null) 
                    { 
                        li3.Selected = true;
                    }
                }

                SetSectionVisibility();
            }
        }

        /// <summary>
        /// Every section is hidden first and then only the ones for the selected mode are shown.
        /// Any value other than the three named modes shows the file-system section.
        /// </summary>
        private void SetSectionVisibility()
        {
            ifcAmazonSignature.Visible = false;
            ifcAmazonBucket.Visible = false;
            ifcAmazonAccessKey.Visible = false;

            ifcDocumentLibrary.Visible = false;
            ifcPictureLibrary.Visible = false;

            ifcFileSystem.Visible = false;

            string mode = ddlStorageMode.SelectedValue;

            switch (mode)
            {
                case "Amazon S3":
                    ifcAmazonSignature.Visible = true;
                    ifcAmazonBucket.Visible = true;
                    ifcAmazonAccessKey.Visible = true;
                    break;
                case "Document Library":
                    ifcDocumentLibrary.Visible = true;
                    break;
                case "Picture Library":
                    ifcPictureLibrary.Visible = true;
                    break;
                default:
                    ifcFileSystem.Visible = true;
                    break;
            }
        }

        protected void ddlStorageMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSectionVisibility();
        }



        /// <summary>
        /// Every setting is written, including those in hidden sections, so switching modes does
        /// not clear the settings of the other modes.
        /// </summary>
        public void OnSaveChange(SPField field, bool isNewField)
        {
            SlamField ef = field as SlamField;
            ef.SetCustomProperty("StorageMode", typeof(string), ddlStorageMode.SelectedValue);
            ef.SetCustomProperty("SaveDocumentLibrary", typeof(string), ddlSaveList.SelectedValue);
            ef.SetCustomProperty("SavePictureLibrary", typeof(string), ddSavePictureList.SelectedValue);
            ef.SetCustomProperty("SaveLocation", typeof(string), txtSaveLocation.Text);
            ef.SetCustomProperty("AllowedFileExtensions", typeof(string), txtAllowedFileExtensions.Text);
            ef.SetCustomProperty("S3Bucket", typeof(string), txtBucket.Text);
            ef.SetCustomProperty("S3AccessKey", typeof(string), txtAccessKey.Text);
            // The secret key box never shows the stored key, so left empty it keeps that key.
            ef.SetCustomProperty("S3SecretKey", typeof(string), txtSecretKey.Text.Length > 0 ? txtSecretKey.Text : (string)ef.GetCustomPropertyValue("S3SecretKey"));
            ef.SetCustomProperty("UniqueFileNames", typeof(bool), this.chkUniqueFileNames.Checked);
            ef.SetCustomProperty("CreateUniqueFolders", typeof(bool), this.chkCreateFolders.Checked);
            // The box must hold a whole number; int.Parse throws a FormatException on empty or
            // non-numeric text.
            ef.SetCustomProperty("MaxFilesPerListItem", typeof(int), int.Parse(txtMaxFilesPerListItem.Text));
            
        }

        #endregion
    }
}
