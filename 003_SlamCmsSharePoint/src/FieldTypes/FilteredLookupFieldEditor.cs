/*
 * Provides the settings editor for a filtered lookup field: the admin picks a target list from any
 * web in the site collection, a visible field of that list, a filter query, a default-to-first
 * flag and which value to store. InitializeWithField fills the list drop-down and the fixed
 * save-value choices on first load and restores saved custom properties. Choosing a different list
 * posts back and refills the field drop-down through PopulateFields. OnSaveChange writes the five
 * selections back as custom properties under the same names InitializeWithField reads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam.FieldTypes;
using SlamCms.Common;

namespace SlamCms.SharePoint.FieldTypes
{
    public class FilteredLookupFieldEditor : UserControl, IFieldEditor
    {
        protected UserControl FilteredLookupSection;
        protected DropDownList ddlLookupFieldTargetList;
        protected DropDownList ddlLookupFieldTargetField;
        protected DropDownList ddlLookupFieldSaveValue;
        protected TextBox txtQuery;
        protected CheckBox cbDefaultToFirstValue;

        /// <summary>
        /// Always true, so the editor is rendered as its own section on the field settings page.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        /// <summary>
        /// Set from the SlamField in InitializeWithField and used only within that call to
        /// preselect the controls; they stay null or false when the field is not a SlamField.
        /// </summary>
        private string lookupList;
        private string filterQuery;
        private string lookupFieldName;
        private bool defaultToFirstValue;
        private string fieldValueType;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Auto post back sends a change of target list to the server right away, so the field
            // drop-down can be refilled for the new list.
            this.ddlLookupFieldTargetList.AutoPostBack = true;

            this.ddlLookupFieldTargetList.SelectedIndexChanged += new EventHandler(ddlLookupFieldTargetList_SelectedIndexChanged);
        }

        protected void ddlLookupFieldTargetList_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateFields();
        }

        private void PopulateFields()
        {
            ddlLookupFieldTargetField.Items.Clear();

            SPSite site = SPControl.GetContextSite(HttpContext.Current);

            // List items carry the list ID as their value; a selection that is not a GUID leaves
            // the field drop-down empty.
            if (ddlLookupFieldTargetList.SelectedValue.IsGuid())
            {
                Guid listGuid = new Guid(ddlLookupFieldTargetList.SelectedValue);
                foreach (SPWeb web in site.AllWebs)
                {
                    SPList list = null;
                    // A web that does not hold the list throws on the lookup; the empty catch
                    // moves on to the next web with list still null.
                    try
                    {
                        list = web.Lists[listGuid];

                        foreach (SPField field in list.Fields)
                        {
                            if (!field.Hidden)
                            {
                                this.ddlLookupFieldTargetField.Items.Add(new ListItem(field.Title, field.InternalName));
                            }
                        }
                    }
                    catch { }

                    // Every web taken from AllWebs is disposed here, including the one where the
                    // list was found, before the loop may stop.
                    web.Dispose();

                    // Stops at the first web where the list lookup succeeded.
                    if (list != null)
                        break;
                }
            }
        }

        public void InitializeWithField(SPField field)
        {
            //get the lists
            SPSite site = SPControl.GetContextSite(HttpContext.Current);
            // Lists are filled on first load only; on postback the drop-down keeps its items from
            // view state.
            if (!this.Page.IsPostBack)
                foreach (SPWeb web in site.AllWebs)
                {
                    foreach (SPList list in web.Lists)
                    {
                        if (!list.Hidden)
                        {
                            // Lists of a web with an empty name, such as the root web, are shown
                            // by title alone; the others get the web name and a dash as a prefix.
                            if (string.IsNullOrEmpty(web.Name))
                            {
                                this.ddlLookupFieldTargetList.Items.Add(new ListItem(list.Title, list.ID.ToString()));
                            }
                            else
                            {
                                this.ddlLookupFieldTargetList.Items.Add(new ListItem(web.Name + " - " + list.Title, list.ID.ToString()));
                            }
                        }
                    }
                    web.Dispose();
                }

            // Everything below runs on first load only, so on postback the user's current choices
            // are not overwritten with the saved values.
            if (this.Page.IsPostBack)
                return;

            // These items are built from text alone, so their value equals their text, and that
            // text is what OnSaveChange stores as FieldValueType.
            this.ddlLookupFieldSaveValue.Items.Add(new ListItem("Lookup Value"));
            this.ddlLookupFieldSaveValue.Items.Add(new ListItem("Item ID"));
            this.ddlLookupFieldSaveValue.Items.Add(new ListItem("Item Text"));
            this.ddlLookupFieldSaveValue.Items.Add(new ListItem("Item SLAM ID"));

            if (field is SlamField)
            {
                SlamField cpliField = (SlamField)field;

                lookupList = (string)cpliField.GetCustomPropertyValue("LookupList");
                filterQuery = (string)cpliField.GetCustomPropertyValue("FilterQuery");
                lookupFieldName = (string)cpliField.GetCustomPropertyValue("LookupField");
                defaultToFirstValue = (bool)cpliField.GetCustomPropertyValue("DefaultToFirstValue");
                fieldValueType = (string)cpliField.GetCustomPropertyValue("FieldValueType");
            }

            // The stored list ID picks the list item; only when it is found are the query, flag
            // and field restored, because the field drop-down must be filled for that list before
            // the stored field name can be selected.
            ListItem itemList = this.ddlLookupFieldTargetList.Items.FindByValue(lookupList);
            if (itemList != null)
            {
                itemList.Selected = true;

                this.txtQuery.Text = filterQuery;
                this.cbDefaultToFirstValue.Checked = defaultToFirstValue;

                PopulateFields();

                itemList = this.ddlLookupFieldTargetField.Items.FindByValue(lookupFieldName);
                if (itemList != null)
                {
                    itemList.Selected = true;
                }
            }

            ListItem itemValue = this.ddlLookupFieldSaveValue.Items.FindByValue(fieldValueType);
            if (itemValue != null)
            {
                itemValue.Selected = true;
                return;
            }
            // With no matching stored type, the first option, Lookup Value, is selected.
            this.ddlLookupFieldSaveValue.SelectedIndex = 0;
        }

        public void OnSaveChange(SPField field, bool isNewField)
        {
            SlamField cpfField = field as SlamField;

            // These property names must match the ones read in InitializeWithField, or saved
            // settings are not restored.
            cpfField.SetCustomProperty("LookupList", typeof(String), ddlLookupFieldTargetList.SelectedValue);
            cpfField.SetCustomProperty("LookupField", typeof(String), ddlLookupFieldTargetField.SelectedValue);
            cpfField.SetCustomProperty("FilterQuery", typeof(String), txtQuery.Text);
            cpfField.SetCustomProperty("DefaultToFirstValue", typeof(Boolean), cbDefaultToFirstValue.Checked);
            cpfField.SetCustomProperty("FieldValueType", typeof(String), ddlLookupFieldSaveValue.SelectedValue);
        }
    }
}
