/*
 * Edits the enhanced upload field's settings on SharePoint's field-settings page and saves them as
 * custom properties of the field. On first load, InitializeWithField fills two drop-downs with the
 * non-hidden document and picture libraries of every web in the site collection, then restores
 * previously saved values into the inputs. The storage-mode drop-down posts back when changed, and
 * SetSectionVisibility then shows only the inputs for the chosen mode. OnSaveChange writes every
 * input back, whatever mode is selected.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    public class EnhancedFileUploadFieldEditor : UserControl, IFieldEditor
    {
        protected UserControl FileUploadSection;
        protected DropDownList ddlStorageMode;
        protected UserControl ifcFileSystem;
        protected TextBox txtSaveLocation;
        protected UserControl ifcDocumentLibrary;
        protected DropDownList ddlSaveList;
        protected UserControl ifcPictureLibrary;
        protected DropDownList ddSavePictureList;
        protected UserControl ifcAmazonBucket;
        protected TextBox txtBucket;
        protected UserControl ifcAmazonAccessKey;
        protected TextBox txtAccessKey;
        protected UserControl ifcAmazonSignature;
        protected TextBox txtSecretKey;
        protected TextBox txtAllowedFileExtensions;
        protected CheckBox chkUniqueFileNames;
        protected CheckBox chkCreateFolders;
        protected UserControl InputFormControl1;
        protected TextBox txtMaxFilesPerListItem;

        /// <summary>
        /// Returning true asks SharePoint to show this editor as its own section on the
        /// field-settings page.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get
            {
                return true;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Changing the mode posts back immediately, and the handler then re-runs
            // SetSectionVisibility.
            ddlStorageMode.AutoPostBack = true;
            ddlStorageMode.SelectedIndexChanged += new EventHandler(ddlStorageMode_SelectedIndexChanged);
        }

        public void InitializeWithField(SPField field)
        {
            SlamField f = field as SlamField;

            // Runs only on the first request; on postbacks the drop-downs and inputs keep their
            // state from view state and posted values.
            if (!Page.IsPostBack)
            {
                SPSite site = SPControl.GetContextSite(HttpContext.Current);
                // Each web from AllWebs is disposed by the using block after its lists are read.
                foreach (SPWeb web in site.AllWebs)
                using (web)
                {
                    foreach (SPList list in web.Lists)
                    {
                        if (!list.Hidden)
                        {
                            if(list.BaseTemplate == SPListTemplateType.DocumentLibrary || list.BaseTemplate == SPListTemplateType.PictureLibrary)
                            {
                                if( list.BaseTemplate == SPListTemplateType.DocumentLibrary )
                                {
                                    // Shows "[Root] - Title" for the root web, whose Name is
                                    // empty, and "Name - Title" otherwise; the value is the list
                                    // GUID that the field control later parses.
                                    ddlSaveList.Items.Add(new ListItem((string.IsNullOrEmpty(web.Name) ? "[Root]" : web.Name) + " - " + list.Title, list.ID.ToString()));
                                }
                                if( list.BaseTemplate == SPListTemplateType.PictureLibrary)
                                {
                                    ddSavePictureList.Items.Add(new ListItem((string.IsNullOrEmpty(web.Name) ? "[Root]" : web.Name) + " - " + list.Title, list.ID.ToString()));
                                }
                            }
                        }
                    }
                }

                if (f != null)
                {
                    var storageModeSets = (string)f.GetCustomPropertyValue("StorageMode");
                    var docLibrarySet = (string)f.GetCustomPropertyValue("SaveDocumentLibrary");
                    var picLibrarySet = (string)f.GetCustomPropertyValue("SavePictureLibrary");
                                        
                    txtSaveLocation.Text = (string)f.GetCustomPropertyValue("SaveLocation");
                    txtAllowedFileExtensions.Text = (string)f.GetCustomPropertyValue("AllowedFileExtensions");
                    txtBucket.Text = (string)f.GetCustomPropertyValue("S3Bucket");
                    txtAccessKey.Text = (string)f.GetCustomPropertyValue("S3AccessKey");
                    txtSecretKey.Text = (string)f.GetCustomPropertyValue("S3SecretKey");
                    // The bool and int properties are cast only when present, so fields saved
                    // before those properties existed keep the input defaults.
                    if( f.GetCustomPropertyValue("UniqueFileNames") != null) { 
                        chkUniqueFileNames.Checked = (bool)f.GetCustomPropertyValue("UniqueFileNames");
                    }
                    if (f.GetCustomPropertyValue("CreateUniqueFolders") != null)
                    {
                        chkCreateFolders.Checked = (bool)f.GetCustomPropertyValue("CreateUniqueFolders");
                    }
                    if( f.GetCustomPropertyValue("MaxFilesPerListItem") != null)
                    {
                        txtMaxFilesPerListItem.Text = ((int)f.GetCustomPropertyValue("MaxFilesPerListItem")).ToString();
                    }


                    ListItem storageMode = ddlStorageMode.Items.FindByValue(storageModeSets);
                    if (storageMode != null)
                    {
                        storageMode.Selected = true;
                    }
                    else
                    {
                        // A saved mode that matches no drop-down value, or no saved mode, falls
                        // back to the first item.
                        ddlStorageMode.SelectedIndex = 0;
                    }

                    ListItem docLibrarySelect = ddlSaveList.Items.FindByValue(docLibrarySet);
                    if (docLibrarySelect != null)
                    {
                        docLibrarySelect.Selected = true;
                    }

                    // Saved libraries that no longer appear (deleted or hidden) leave the
                    // drop-down's default selection.
                    ListItem picLibrarySelect = ddSavePictureList.Items.FindByValue(picLibrarySet );
                    if( picLibrarySelect != null)
                    {
                        picLibrarySelect.Selected = true;
                    }
                }

                SetSectionVisibility();
            }
        }

        private void SetSectionVisibility()
        {
            ifcAmazonSignature.Visible = false;
            ifcAmazonBucket.Visible = false;
            ifcAmazonAccessKey.Visible = false;
            ifcDocumentLibrary.Visible = false;
            ifcPictureLibrary.Visible = false;
            ifcFileSystem.Visible = false;

            var enabledSection = ddlStorageMode.SelectedValue;

            switch(enabledSection)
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
                // Any value other than the three named modes shows the file-system location input.
                default:
                    ifcFileSystem.Visible = true;
                    break;
            }
        }
        
        protected void ddlStorageMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSectionVisibility();
        }

        public void OnSaveChange(SPField field, bool isNewField)
        {
            SlamField f = field as SlamField;
            // All settings are saved regardless of mode, so the values for unselected modes are
            // kept as well.
            f.SetCustomProperty("StorageMode", typeof(string), ddlStorageMode.SelectedValue);
            f.SetCustomProperty("SaveDocumentLibrary", typeof(string), ddlSaveList.SelectedValue);
            f.SetCustomProperty("SavePictureLibrary", typeof(string), ddSavePictureList.SelectedValue);
            f.SetCustomProperty("SaveLocation", typeof(string), txtSaveLocation.Text);
            f.SetCustomProperty("AllowedFileExtensions", typeof(string), txtAllowedFileExtensions.Text);
            f.SetCustomProperty("S3Bucket", typeof(string), txtBucket.Text);
            f.SetCustomProperty("S3AccessKey", typeof(string), txtAccessKey.Text);
            f.SetCustomProperty("S3SecretKey", typeof(string), txtSecretKey.Text);
            f.SetCustomProperty("UniqueFileNames", typeof(bool), chkUniqueFileNames.Checked);
            f.SetCustomProperty("CreateUniqueFolders", typeof(bool), chkCreateFolders.Checked);

            // The text must be an integer; int.Parse throws on empty or non-numeric input.
            f.SetCustomProperty("MaxFilesPerListItem", typeof(int), int.Parse(txtMaxFilesPerListItem.Text));


        }
    }
}
