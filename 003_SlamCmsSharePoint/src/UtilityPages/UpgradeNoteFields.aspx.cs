/*
 * Layouts page that converts fields between the multi-line Note type and the Slam Field type
 * across a whole site collection. Each button reads a semicolon-separated list of field titles
 * and, inside a monitored site collection call, walks every web's site fields and list fields.
 * Matching fields are updated, and any exception text is written to the messages literal.
 * Converting to Slam Field, and refreshing list fields already of that type, also points the field
 * at the CKEditor control.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using System.Diagnostics.Eventing.Reader;
using SlamCms.Configuration;
using SlamCms.Data;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.UtilityPages
{
    public class UpgradeNoteFields : LayoutsPageBase
    {
        /// <summary>
        /// These controls are declared in the page markup and bound by ID; txtFields holds the
        /// titles, for example Body;Summary.
        /// </summary>
        protected TextBox txtFields;
        protected Button btnUpdate;
        protected Button btnUpgradeToNote;
        protected Button btnUpdateLists;
        protected Literal messages;
        protected FormDigest spFormDigestControl;

        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit, so they are in place before the button
            // click events are raised.
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            this.btnUpdateLists.Click += new EventHandler(this.btnUpdateLists_Click);
            this.btnUpgradeToNote.Click += new EventHandler(this.btnUpgradeToNote_Click);
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        private void btnUpgradeToNote_Click(object sender, EventArgs e)
        {
            // Titles are matched exactly and are not trimmed. Body; Summary yields a second entry
            // with a leading space, which does not match a field titled Summary.
            string[] fieldsToUpdate = this.txtFields.Text.Split(';');

            try
            {
                SlamCmsContext.SharePoint.Monitor("Upgrade CK to Note ").SiteCollection(sc =>
                {
                    for (int i = 0; i < sc.AllWebs.Count; i++)
                    {
                        SPWeb web = sc.AllWebs[i];

                        for (int f = 0; f < web.Fields.Count; f++)
                        {
                            SPField field = web.Fields[f];
                            // Only fields whose type string is Slam Field, compared ignoring case,
                            // and whose title is listed are changed. The schema text is rewritten
                            // to Note, and Update(true) pushes the change to the lists.
                            if (field.TypeAsString.Equals("Slam Field", StringComparison.OrdinalIgnoreCase) && fieldsToUpdate.Contains(field.Title))
                            {
                                field.SchemaXml = field.SchemaXml.Replace("Slam Field", "Note");
                                web.AllowUnsafeUpdates = true;
                                field.Update(true);
                            }
                        }

                        // List-level columns are visited separately, because a site field and the
                        // columns on lists are distinct SPField objects.
                        for (int l = 0; l < web.Lists.Count; l++)
                        {
                            SPList list = web.Lists[l];
                            for (int f = 0; f < list.Fields.Count; f++)
                            {
                                SPField field = list.Fields[f];

                                if (field.TypeAsString.Equals("Slam Field", StringComparison.OrdinalIgnoreCase) && fieldsToUpdate.Contains(field.Title))
                                {
                                    field.SchemaXml = field.SchemaXml.Replace("Slam Field", "Note");
                                    web.AllowUnsafeUpdates = true;
                                    field.Update(true);
                                }

                            }
                        }

                        // Each web taken from AllWebs by index is a new object, and it is disposed
                        // once both its site fields and its list fields are done.
                        web.Dispose();
                    }
                });


            }
            catch (Exception ex)
            {
                // Any exception stops the remaining webs, and its full text is shown on the page.
                this.messages.Text = ex.ToString();
            }
        }


        private void btnUpdate_Click(object sender, EventArgs e)
        {
            string[] fieldsToUpdate = this.txtFields.Text.Split(';');

            try
            {
                SlamCmsContext.SharePoint.Monitor("Upgrade Note Fields").SiteCollection(sc =>
                {
                    for (int i = 0; i < sc.AllWebs.Count; i++)
                    {
                        SPWeb web = sc.AllWebs[i];

                        for (int f = 0; f < web.Fields.Count; f++)
                        {
                            SPField field = web.Fields[f];
                            if (field.Type.Equals(SPFieldType.Note) && fieldsToUpdate.Contains(field.Title))
                            {
                                // Only the Type attribute value is swapped. The field is then read
                                // again from the collection for AssignCKEditorField, since that
                                // method acts only on an object that casts to SlamField.
                                field.SchemaXml = field.SchemaXml.Replace("Type=\"Note\"", "Type=\"Slam Field\"");
                                web.AllowUnsafeUpdates = true;
                                field.Update(true);
                                AssignCKEditorField(web.Fields[f]);
                            }
                        }

                        for (int l = 0; l < web.Lists.Count; l++)
                        {
                            SPList list = web.Lists[l];
                            for (int f = 0; f < list.Fields.Count; f++)
                            {
                                SPField field = list.Fields[f];

                                if (field.Type.Equals(SPFieldType.Note) && fieldsToUpdate.Contains(field.Title))
                                {
                                    field.SchemaXml = field.SchemaXml.Replace("Type=\"Note\"", "Type=\"Slam Field\"");
                                    web.AllowUnsafeUpdates = true;
                                    field.Update(true);
                                    AssignCKEditorField(list.Fields[f]);
                                }

                            }
                        }

                        web.Dispose();
                    }
                });


            }
            catch (Exception ex)
            {
                this.messages.Text = ex.ToString();
            }
        }

        private void btnUpdateLists_Click(object sender, EventArgs e)
        {
            string[] fieldsToUpdate = this.txtFields.Text.Split(';');

            try
            {



                SlamCmsContext.SharePoint.Monitor("Upgrade Slam Field Fields").SiteCollection(sc =>
                {
                    for (int i = 0; i < sc.AllWebs.Count; i++)
                    {
                        SPWeb web = sc.AllWebs[i];
                        for (int l = 0; l < web.Lists.Count; l++)
                        {
                            SPList list = web.Lists[l];
                            for (int f = 0; f < list.Fields.Count; f++)
                            {
                                SPField field = list.Fields[f];

                                // Unlike the other handlers, this one touches only list fields
                                // already of Slam Field type and leaves their schema as is; it
                                // only reapplies the update and the CKEditor assignment.
                                if (field.TypeAsString.Equals("Slam Field", StringComparison.OrdinalIgnoreCase) && fieldsToUpdate.Contains(field.Title))
                                {
                                    web.AllowUnsafeUpdates = true;
                                    field.Update(true);
                                    AssignCKEditorField(list.Fields[f]);
                                }

                            }
                        }

                        web.Dispose();
                    }
                });



            }
            catch (Exception ex)
            {
                this.messages.Text = ex.ToString();
            }

        }

        /// <summary>
        /// Sets UserControl to the assembly-qualified name of CKEditorFieldControl and saves with
        /// Update(true). A field that is not a SlamField is left unchanged.
        /// </summary>
        private void AssignCKEditorField(SPField field)
        {

            Slam.FieldTypes.SlamField slamField = field as Slam.FieldTypes.SlamField;
            if (slamField != null)
            {
                slamField.UserControl = typeof(SlamCms.SharePoint.FieldTypes.CKEditorFieldControl).AssemblyQualifiedName;
                slamField.Update(true);
            }
        }
    }
}
