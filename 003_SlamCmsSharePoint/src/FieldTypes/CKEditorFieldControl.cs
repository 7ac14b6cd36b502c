/*
 * Hosts a CKEditor rich-text editor as a SharePoint field control. CreateChildControls loads the
 * rendering template and finds the editor in it. When no cached field value exists, it points the
 * file browser, custom config and base path at resources under a path built from the executing
 * assembly's identity, then fills the editor with the item's stored value. Value reads and writes
 * the editor text, calling EnsureChildControls first.
 */
namespace SlamCms.SharePoint.FieldTypes
{
    using CKEditor.NET;
    using Slam.FieldTypes;
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint.WebControls;
    using System.Reflection;

    [SlamFieldAction]
    public class CKEditorFieldControl : SlamFieldControl
    {
        /// <summary>
        /// Found by the ID "ckEditor" in the rendering template; stays unassigned when Field is
        /// null or the control is in display mode.
        /// </summary>
        protected CKEditorControl ckEditor;
        protected RenderingTemplate SlamCMSCKEditorFieldControl;

        public string ConfigFileName { get; set; }
        public string DocumentUploadPath { get; set; }
        public string ImageUploadPath { get; set; }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return this.ckEditor.Text;
            }

            set
            {
                EnsureChildControls();
                // Convert.ToString turns a null value into an empty string, so the editor never
                // receives null text.
                this.ckEditor.Text = Convert.ToString(value);
            }
        }

        protected override string DefaultTemplateName
        {
            get { return "SlamCMSCKEditorFieldControl"; }
        }

        protected override void CreateChildControls()
        {
            // Without a field there is nothing to bind, so even the base template is not created.
            if (this.Field == null)
            {
                return;
            }
            
            base.CreateChildControls();

            if (this.ControlMode == SPControlMode.Display)
            {
                return;
            }

            ckEditor = (CKEditorControl)this.TemplateContainer.FindControl("ckEditor");

            // When the field value is already cached, none of the settings below are applied and
            // the stored item value is not loaded into the editor.
            if (!this.IsFieldValueCached)
            {
                if (!String.IsNullOrEmpty(DocumentUploadPath))
                {
                    // UrlEncode writes spaces as '+', which are rewritten to %20, so a path
                    // "Shared Documents" reaches the file manager as "Shared%20Documents".
                    this.ckEditor.FilebrowserBrowseUrl = GetEditorBasePath() + "/filemanager/index.html?path=" + HttpUtility.UrlEncode(DocumentUploadPath).Replace("+", "%20");
                }

                if (!string.IsNullOrEmpty(ImageUploadPath))
                {
                    this.ckEditor.FilebrowserImageBrowseUrl = GetEditorBasePath() + "/filemanager/index.html?type=Images&path=" + HttpUtility.UrlEncode(ImageUploadPath).Replace("+", "%20"); ;
                }

                if (!string.IsNullOrEmpty(this.ConfigFileName))
                {
                    this.ckEditor.CustomConfig = this.ConfigFileName;
                }

                this.ckEditor.BasePath = GetEditorBasePath();

                if (this.ItemFieldValue != null)
                {
                    this.ckEditor.Text = this.ItemFieldValue.ToString();
                }
            } 
        }

        private string GetEditorBasePath()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            // BitConverter gives the public key token as hyphen-separated hex; removing the
            // hyphens and joining name, version and token gives
            // "/_wpresources/{name}/{version}__{token}/ckeditor".
            return "/_wpresources/" + assemblyName.Name + "/" + assemblyName.Version.ToString() + "__" + BitConverter.ToString(assemblyName.GetPublicKeyToken()).Replace("-", "")+ "/ckeditor";
        }
    }
}
