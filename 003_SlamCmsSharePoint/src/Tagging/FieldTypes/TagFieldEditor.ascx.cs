/*
 * Edits the settings of a SlamField used for tagging: the tag category, the display mode, a
 * default value and whether that default is required. On the first request, InitializeWithField
 * fills the category list from SlamCmsContext data and the mode list from the TagFieldDisplayMode
 * names, then preselects the field's stored custom properties. OnSaveChange writes the selections
 * back as custom properties, together with the ID of the "Tags" list from global settings.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Slam.FieldTypes;
using SlamCms.Collections;
using SlamCms.Data;
using SlamCms.SharePoint;
using Microsoft.SharePoint.Administration;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.Tagging.FieldTypes
{
    public class TagFieldEditor : UserControl, IFieldEditor
    {
        protected InputFormSection TagFieldEditorSection;
        protected DropDownList ddlTagCategories;
        protected DropDownList ddlDisplayModes;
        protected TextBox txtDefaultValue;
        protected CheckBox chkDefaultRequired;

        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        public void InitializeWithField(SPField field)
        {
            SlamField slamField = field as SlamField;

            // Binding only on the first request keeps the user's choices on postback, because
            // rebinding would reset the selections.
            if (!Page.IsPostBack)
            {
                var tagCats = SlamCmsContext.Data.TagCategories;

                // With no categories the list is left unbound and empty.
                if (tagCats.Count > 0)
                {
                    ddlTagCategories.DataTextField = "Title";
                    ddlTagCategories.DataValueField = "TagCategoryId";
                    ddlTagCategories.DataSource = tagCats;
                    ddlTagCategories.DataBind();
                }

                // The enum names serve as both item text and value, so
                // FindByValue(displayMode.ToString()) and Enum.Parse(SelectedValue) round-trip the
                // mode.
                ddlDisplayModes.DataSource = Enum.GetNames(typeof(TagFieldDisplayMode));
                ddlDisplayModes.DataBind();

                // These defaults apply to a new field, or when a property was never stored: Modal,
                // not required, no category.
                var displayMode = TagFieldDisplayMode.Modal;
                bool defaultRequired = false;
                var tagCategoryId = "";

                if (slamField != null)
                {
                    if (slamField.GetCustomPropertyValue("DisplayMode") != null)
                        displayMode = (TagFieldDisplayMode)slamField.GetCustomPropertyValue("DisplayMode");

                    if (slamField.GetCustomPropertyValue("DefaultRequired") != null)
                        defaultRequired = (bool)slamField.GetCustomPropertyValue("DefaultRequired");

                    tagCategoryId = (string)slamField.GetCustomPropertyValue("TagCategoryId");
                    txtDefaultValue.Text = slamField.DefaultValue;
                }

                chkDefaultRequired.Checked = defaultRequired;

                var li = ddlTagCategories.Items.FindByValue(tagCategoryId);
                if (li != null) li.Selected = true;

                // If the stored mode name is not in the list, the first enum name is selected
                // instead.
                li = ddlDisplayModes.Items.FindByValue(displayMode.ToString());
                if (li != null)
                    li.Selected = true;
                else
                    ddlDisplayModes.SelectedIndex = 0;
            }
        }

        public void OnSaveChange(SPField field, bool isNewField)
        {
            string lookupList = "";

            // The callback sets the captured lookupList to the Tags list ID when that list exists;
            // otherwise lookupList stays as the empty string.
            SlamCmsContext.GlobalSettings(gs =>
            {
                var list = gs.Lists.TryGetList("Tags");

                if (list != null)
                    lookupList = list.ID.ToString();
            });

            SlamField slamField = field as SlamField;

            slamField.SetCustomProperty("TagCategoryId", typeof(string), ddlTagCategories.SelectedItem.Value);
            slamField.SetCustomProperty("DefaultRequired", typeof(bool), chkDefaultRequired.Checked);
            // Enum.Parse turns the selected name back into a TagFieldDisplayMode value before it
            // is stored.
            slamField.SetCustomProperty("DisplayMode", typeof(TagFieldDisplayMode), Enum.Parse(typeof(TagFieldDisplayMode), ddlDisplayModes.SelectedValue));
            slamField.DefaultValue = txtDefaultValue.Text;

            slamField.SetCustomProperty("LookupList", typeof(string), lookupList);
        }
    }
}
