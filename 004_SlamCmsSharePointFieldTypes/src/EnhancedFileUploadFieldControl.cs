/*
 * Renders a SharePoint field's upload interface in New and Edit modes by filling literals in a
 * rendering template with settings that client-side script reads, and keeps the field's value in a
 * hidden input. CreateChildControls finds the template's controls and branches on StorageMode. For
 * Amazon S3 it builds a signed browser-upload policy; for document and picture libraries it
 * resolves the chosen library's URLs under elevated privileges. It then copies the list item's
 * value into the hidden input and emits a script that wires the client uploader to three container
 * elements. OnLoad registers jQuery and plupload and publishes the hidden input's client ID, and
 * Validate and Value both read that same hidden input.
 */
using System;
using System.Security.Permissions;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using Microsoft.SharePoint.Administration;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    public class EnhancedFileUploadFieldControl : SlamFieldControl
    {
        /// <summary>
        /// Template controls are assigned only by FindControls, which CreateChildControls calls
        /// only in New or Edit mode, so in Display mode they all stay null.
        /// </summary>
        private HiddenField hdnCurrentValue = null;
        private Literal ltAccessKey = null;
        private Literal ltPolicy = null;
        private Literal ltSignature = null;
        private Literal ltBucket = null;
        private Literal ltAcl = null;
        private Literal ltCurrentListId = null;
        private Literal ltMaxFilesPerListItem = null;
        private Literal ltCriticalError = null;
        private Literal ltAllowedFileExtensions = null;
        private Literal ltUniqueFolderName = null;
        private Literal ltUniqueFileName = null;
        private Literal ltStorageMode = null;
        private Literal ltLibraryID  = null;
        private Literal ltCurrentSiteUrl = null;
        private Literal ltLibraryUrl = null;
        private Literal ltInitScript = null;
        private Literal ltServerRelativeUrl = null;
        private Literal ltSiteColUrl  = null;

        private HtmlGenericControl settingsContainer = null;
        private HtmlGenericControl enhancedUploadButtons = null;
        private HtmlGenericControl displayContainer = null;

        private Button btnAddFiles = null;
       
        /// <summary>
        /// Not read or assigned in this class; the template used is the one named by
        /// DefaultTemplateName.
        /// </summary>
        protected RenderingTemplate SlamCmsEnhancedFileUploadFieldControl;

        #region "properties"

        /// <summary>
        /// Configuration values are compared as exact strings: StorageMode must equal "Amazon S3",
        /// "Document Library" or "Picture Library" to pick a branch in CreateChildControls, and
        /// SaveDocumentLibrary and SavePictureLibrary must hold list GUIDs for GetDocumentLibrary
        /// to parse.
        /// </summary>
        public string AllowedFileExtensions { get; set; }
        public bool CreateUniqueFolders { get; set; }
        public string SaveDocumentLibrary { get; set; }
        public string SavePictureLibrary { get; set; }
        public string SaveLocation { get; set; }
        public string S3AccessKey { get; set; }
        /// <summary>
        /// S3SecretKey is used only as the HMAC key in CreateSignature and is never written to a
        /// literal, unlike S3AccessKey and S3Bucket.
        /// </summary>
        public string S3SecretKey { get; set; }
        public string S3Bucket { get; set; }
        public string StorageMode { get; set; }
        public bool UniqueFileNames { get; set; }
        /// <summary>
        /// Written to the page as text; an unset int property renders as "0".
        /// </summary>
        public int MaxFilesPerListItem { get; set; }

        #endregion

        /// <summary>
        /// The rendering template under this name must contain controls whose IDs match the strings
        /// looked up in FindControls.
        /// </summary>
        protected override string DefaultTemplateName
        {
            get
            {
                return "SlamCMSEnhancedFileUploadFieldControl";
            }
        }


        [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
        public override void Validate()
        {
            // The required check runs only in New or Edit mode, only when earlier validation has
            // not already failed, and only for required fields; optional fields never reach
            // base.Validate here.
            if (this.ControlMode != SPControlMode.Display && this.IsValid && this.Field.Required)
            {
                base.Validate();
                // The hidden input is what Value returns, so an empty string means no value was
                // recorded and the standard SharePoint missing-field message is used.
                if (string.IsNullOrEmpty(hdnCurrentValue.Value))
                {
                    this.IsValid = false;
                    this.ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                }
             }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // foundLink stays true unless some header literal already has exactly the same markup,
            // so when several of these controls sit on one page the first one adds the stylesheet
            // and the others skip it.
            bool foundLink = true;

            var cssLink = string.Format(@"<link rel=""stylesheet"" type=""text/css"" href=""{0}"" media=""all"" />", ResolveUrl("~/_layouts/1033/STYLES/SlamCms.enhanceduploadfield.css"));

            foreach (var headControl in Page.Header.Controls)
            {
                // Only LiteralControls with identical text count; a link to the same stylesheet
                // added any other way is not detected.
                if (headControl is LiteralControl && ((LiteralControl)headControl).Text == cssLink)
                {
                    foundLink = false;
                }
            }

            if (foundLink) {
                this.Page.Header.Controls.Add(new LiteralControl(cssLink));
            }

            if (IsEditOrNew())
            {
                // FindControls must run before any literal is touched below.
                FindControls();

                ltStorageMode.Text = StorageMode;

                if(CreateUniqueFolders) {
                    // A new GUID plus a trailing slash is generated each time this runs, so every
                    // render or postback gets a different folder prefix; if CreateUniqueFolders is
                    // false, the literal keeps its template text.
                    ltUniqueFolderName.Text = Guid.NewGuid().ToString() + "/";
                }

                switch(StorageMode)
                {
                    case "Amazon S3":
                        // All three S3 settings must be non-empty; if any one is missing, only the
                        // critical error literal is set and the policy, signature and bucket
                        // literals are left as they are.
                        if (!string.IsNullOrEmpty(S3AccessKey) && !string.IsNullOrEmpty(S3Bucket) && !string.IsNullOrEmpty(S3SecretKey))
                        {
                            ltAccessKey.Text = S3AccessKey;
                            // The policy embeds ltUniqueFolderName, which is set above, so the
                            // key prefix condition is limited to that folder.
                            ltPolicy.Text = ConstructAwsS3Policy();
                            // The signature is computed over the base64 policy text itself, which
                            // is the exact string placed on the page, so both must come from this
                            // same call.
                            ltSignature.Text = CreateSignature(ltPolicy.Text);
                            ltBucket.Text = S3Bucket;
                            // Must agree with the 'acl' condition hard-coded into the policy, or
                            // S3 would reject the upload.
                            ltAcl.Text = "public-read";
                            if (!string.IsNullOrEmpty(this.AllowedFileExtensions))
                            {
                                ltAllowedFileExtensions.Text = AllowedFileExtensions;
                            }
                            else
                            {
                                // "*" is used when no extensions are configured; the
                                // picture-library branch uses an image list instead.
                                ltAllowedFileExtensions.Text = "*";
                            }
                        }
                        else
                        {
                            ltCriticalError.Text = "Amazon S3 Configuration values not set.  Please edit field and set Bucket name, Access Key, and Secret Key.";
                        }

                        break;
                    case "Document Library":
                        if (!string.IsNullOrEmpty(SaveDocumentLibrary))
                        {
                            ltCurrentSiteUrl.Text = SPContext.Current.Web.Url;
                            ltAcl.Text = "public-read";

                            if (!string.IsNullOrEmpty(this.AllowedFileExtensions))
                            {
                                ltAllowedFileExtensions.Text = AllowedFileExtensions;
                            }
                            else
                            {
                                ltAllowedFileExtensions.Text = "*";
                            }

                            ltLibraryID.Text = SaveDocumentLibrary;
                            // The setting holds the list's GUID as a string, the same form the
                            // editor stores as the drop-down value.
                            SPList folder = GetDocumentLibrary(SaveDocumentLibrary);
                            // The trims prevent a doubled or missing slash, e.g. a web URL ending
                            // in "/sites/a/" and a root folder "Docs" give ".../sites/a/Docs".
                            ltLibraryUrl.Text = folder.ParentWeb.Url.TrimEnd('/') + "/" + folder.RootFolder.Url.TrimStart('/');

                            SPSite spSite = folder.ParentWeb.Site;

                            // Computes the library path relative to the site collection:
                            // collection "/sites/a", web "/sites/a/sub" and folder "Docs" give
                            // "sub/Docs"; for the collection's root web the middle part is empty,
                            // and the final TrimStart turns "/Docs" into "Docs".
                            ltServerRelativeUrl.Text = (folder.ParentWeb.ServerRelativeUrl.Substring(spSite.ServerRelativeUrl.Length).TrimStart('/').TrimEnd('/') + "/" + folder.RootFolder.Url.TrimStart('/')).TrimStart('/');
                            ltSiteColUrl.Text = spSite.Url;
                        }
                        else
                        {
                            ltCriticalError.Text = "Document Library Configuration not set. Please edit field and set Library.";
                        }
                        break;
                    case "Picture Library":
                        if (!string.IsNullOrEmpty(SavePictureLibrary))
                        {
                            ltCurrentSiteUrl.Text = SPContext.Current.Web.Url;
                            ltAcl.Text = "public-read";

                            if (!string.IsNullOrEmpty(this.AllowedFileExtensions))
                            {
                                ltAllowedFileExtensions.Text = AllowedFileExtensions;
                            }
                            else
                            {
                                // Pictures default to four image extensions rather than "*".
                                ltAllowedFileExtensions.Text = "jpg,gif,bmp,png";
                            }

                            ltLibraryID.Text = SavePictureLibrary;
                            SPList folder = GetDocumentLibrary(SavePictureLibrary);
                            ltLibraryUrl.Text = folder.ParentWeb.Url.TrimEnd('/') + "/" + folder.RootFolder.Url.TrimStart('/');

                            SPSite spSite = folder.ParentWeb.Site;

                            ltServerRelativeUrl.Text = (folder.ParentWeb.ServerRelativeUrl.Substring(spSite.ServerRelativeUrl.Length).TrimStart('/').TrimEnd('/') + "/" + folder.RootFolder.Url.TrimStart('/')).TrimStart('/');
                            ltSiteColUrl.Text = spSite.Url;
                        }
                        else
                        {
                            // Reuses the document-library wording even though this branch checks
                            // SavePictureLibrary.
                            ltCriticalError.Text = "Document Library Configuration not set. Please edit field and set Library.";
                        }
                        break;
                    // Any other mode, including an empty one, sets no storage-specific literals;
                    // only the shared settings below are written.
                    default:
                        break;
                }

                ltMaxFilesPerListItem.Text = MaxFilesPerListItem.ToString();

                if (UniqueFileNames) {
                    // One GUID without an extension, regenerated on each render like the folder
                    // name.
                    ltUniqueFileName.Text = Guid.NewGuid().ToString();
                }

                // Copies the stored item value into the hidden input before the client script is
                // emitted.
                SetFieldControlValue(this.ListItemFieldValue);
                // Built last, because GetInitScript reads the ClientIDs of containers that
                // FindControls located.
                ltInitScript.Text = string.Format(@"<script type=""text/javascript"">{0}</script>", GetInitScript());

            }
        }

        private string GetInitScript()
        {
            StringBuilder sb = new StringBuilder();

            // With a ClientID of "ctl00_f", for example, the globals become "uploader_ctl00_f" and
            // "settings_ctl00_f", so each field instance on a page gets its own pair.
            var controlName = "uploader_" + this.ClientID;
            var controlSettingsName = "settings_" + this.ClientID;

            sb.AppendLine("var " + controlName + ";");
            // The uploader variable is declared but not assigned before this line, so its current
            // value (undefined) is passed, together with the settings variable's own name as a
            // string and the three container IDs.
            sb.AppendLine("var " + controlSettingsName + " = new UploaderSettings('" + controlSettingsName + "', " + controlName + ", '" + settingsContainer.ClientID + "', '" + enhancedUploadButtons.ClientID + "', '" + displayContainer.ClientID + "');");
            sb.AppendLine("InitUploader(" + controlSettingsName + ");");
            // DocumentReady is deferred to jQuery's ready event, which depends on the jQuery
            // include registered in OnLoad.
            sb.AppendLine("$(document).ready(function() { " + controlSettingsName + ".DocumentReady(); });");

            return sb.ToString();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The fixed keys "jquery" and "plupload" make ASP.NET emit each include once per page,
            // however many of these controls are present.
            this.Page.ClientScript.RegisterClientScriptInclude("jquery", ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("plupload", ResolveUrl("~/_layouts/inc/plupload.full.js"));

            base.OnLoad(e);
            if (IsEditOrNew())
            {
                // Lets client script find the hidden input by its rendered ID so it can write the
                // field value there.
                ltCurrentListId.Text = hdnCurrentValue.ClientID;
            }
        }

        private void SetFieldControlValue(object value)
        {
            // A null value leaves the hidden input unchanged, and an equal value is not
            // reassigned.
            if (value != null)
            {
                if (string.IsNullOrEmpty(hdnCurrentValue.Value) || hdnCurrentValue.Value != value.ToString())
                {
                    this.hdnCurrentValue.Value = value.ToString();
                }
            }
        }


        public override object Value
        {
            get
            {
                // EnsureChildControls makes CreateChildControls run first, so in New and Edit
                // modes the hidden input has been found before it is read or written.
                this.EnsureChildControls();

                return hdnCurrentValue.Value;
            }
            set
            {
                this.EnsureChildControls();
                // The value must be non-null, because ToString is called on it directly.
                hdnCurrentValue.Value = value.ToString();
            }
        }

        protected bool IsEditOrNew()
        {
            return this.ControlMode == SPControlMode.Edit || this.ControlMode == SPControlMode.New;
        }

        protected void FindControls()
        {
            // Each lookup uses "as", so a missing ID or a control of another type yields null
            // rather than an exception.
            hdnCurrentValue = TemplateContainer.FindControl("hdnCurrentValue") as HiddenField;
            ltAccessKey = TemplateContainer.FindControl("ltAccessKey") as Literal;
            ltPolicy = TemplateContainer.FindControl("ltPolicy") as Literal;
            ltSignature = TemplateContainer.FindControl("ltSignature") as Literal;
            ltBucket = TemplateContainer.FindControl("ltBucket") as Literal;
            ltAcl = TemplateContainer.FindControl("ltAcl") as Literal;
            ltCurrentListId = TemplateContainer.FindControl("ltCurrentListId") as Literal;
            ltMaxFilesPerListItem = TemplateContainer.FindControl("ltMaxFilesPerListItem") as Literal;
            ltCriticalError = TemplateContainer.FindControl("ltCriticalError") as Literal;
            ltAllowedFileExtensions = TemplateContainer.FindControl("ltAllowedFileExtensions") as Literal;
            ltUniqueFolderName = TemplateContainer.FindControl("ltUniqueFolderName") as Literal;
            ltUniqueFileName = TemplateContainer.FindControl("ltUniqueFileName") as Literal;
            ltStorageMode = TemplateContainer.FindControl("ltStorageMode") as Literal;
            ltLibraryID = TemplateContainer.FindControl("ltLibraryID") as Literal;
            ltCurrentSiteUrl = TemplateContainer.FindControl("ltCurrentSiteUrl") as Literal;
            ltLibraryUrl = TemplateContainer.FindControl("ltLibraryUrl") as Literal;
            ltInitScript = TemplateContainer.FindControl("ltInitScript") as Literal;
            ltServerRelativeUrl = TemplateContainer.FindControl("ltServerRelativeUrl") as Literal;
            ltSiteColUrl = TemplateContainer.FindControl("ltSiteColUrl") as Literal;

            settingsContainer = TemplateContainer.FindControl("settingsContainer") as HtmlGenericControl;
            enhancedUploadButtons = TemplateContainer.FindControl("enhancedUploadButtons") as HtmlGenericControl;
            displayContainer = TemplateContainer.FindControl("displayContainer") as HtmlGenericControl;
            btnAddFiles = TemplateContainer.FindControl("btnAddFiles") as Button;
        }

        /// <summary>
        /// Builds an S3 browser-POST policy: JSON that expires ten hours after the current UTC
        /// time, formatted as yyyy-MM-ddTHH:mm:ss with ".000Z" appended, then UTF-8 encoded and
        /// base64 encoded. Its conditions pin the bucket, the ACL and a 201 success status, bound
        /// the content length, require the key and name to start with the unique folder, and allow
        /// any Content-Type or Filename.
        /// </summary>
        public string ConstructAwsS3Policy()
        {
            var policyJson = @"{{ 'expiration': '{0}.000Z',
				'conditions': [
					{{ 'bucket': '{1}' }},
					{{ 'acl': 'public-read' }},
					{{ 'success_action_status': '201' }},
					['content-length-range', 0, 4398046511104],
					['starts-with', '$key', '" + ltUniqueFolderName.Text + @"' ],
					['starts-with', '$Content-Type', '' ],
					['starts-with', '$name', '" + ltUniqueFolderName.Text + @"' ],
					['starts-with', '$Filename', '']
				]
			}}";

            // The folder name is concatenated in before string.Format runs, and the doubled braces
            // become single JSON braces; {0} is the expiry and {1} the bucket.
            var policyFormat = string.Format(policyJson, DateTime.UtcNow.Add(new TimeSpan(10, 0, 0)).ToString("s"), S3Bucket);

            var policyBase64 = Encoding.UTF8.GetBytes(policyFormat);
            return Convert.ToBase64String(policyBase64);
        }


        /// <summary>
        /// HMAC-SHA1 over the UTF-8 bytes of the base64 policy, keyed with the UTF-8 bytes of the
        /// secret key, then base64 encoded; S3 recomputes this to check the posted policy.
        /// </summary>
        public string CreateSignature(string policy)
        {
            HMACSHA1 sha1Signature = new HMACSHA1(Encoding.UTF8.GetBytes(S3SecretKey));
            var policyFormat = Encoding.UTF8.GetBytes(policy);
            var hash = sha1Signature.ComputeHash(policyFormat);
            return Convert.ToBase64String(hash);
        }

        private SPList GetDocumentLibrary(string listId)
        {
            var site = Web;
            SPList documentList = null;
            // Opens a new SPSite by ID inside the elevated delegate so that enumerating every web
            // runs under elevated rights rather than the current user's.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite spSite = new SPSite(site.Site.ID))
                {
                    foreach (SPWeb spWeb in spSite.AllWebs)
                    {
                        try
                        {
                            // GetList throws in each web that lacks the list, and the empty catch
                            // moves on to the next web, so the last web holding the list wins; if
                            // listId is not a GUID or no web has the list, null is returned.
                            documentList = spWeb.Lists.GetList(new Guid(listId), false);
                        }
                        catch { }
                    }
                }
            });
            return documentList;
        }
    }

}
