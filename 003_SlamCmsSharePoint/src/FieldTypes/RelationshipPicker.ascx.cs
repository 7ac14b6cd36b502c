/*
 * Edits the relationship settings of a SlamField: which list it points to, which field sorts it,
 * the sort order and the maximum item count. On the first request, InitializeWithField fills the
 * list dropdown from the context web, preselects the stored list, then loads that list's fields
 * into the sort dropdown and selects the stored sort field, order and limit. On a postback that
 * changes the list, ddlList_SelectedIndexChanged rebuilds the sort-field choices. OnSaveChange
 * writes every choice back as custom properties on the field.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    public partial class RelationshipPicker : UserControl, IFieldEditor
    {
        /// <summary>
        /// Always true, so the editor is shown as its own section.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        #region IFieldEditor Members
        /// <summary>
        /// Does nothing on postbacks, so the controls keep the values the user posted instead of
        /// being reset to the stored ones.
        /// </summary>
        public void InitializeWithField(SPField field)
        {
            SlamField ef = field as SlamField;
            if (!this.Page.IsPostBack)
            {
                SPWeb webCurrentWindow = SPControl.GetContextWeb(HttpContext.Current);

                if (ef != null)
                {
                    // List
                    foreach (SPList list in webCurrentWindow.Lists)
                    {
                        // Only visible lists built on one of four templates are offered: picture
                        // library, document library, generic list or tasks.
                        if (list.Hidden == false && (list.BaseTemplate == SPListTemplateType.PictureLibrary || list.BaseTemplate == SPListTemplateType.DocumentLibrary || list.BaseTemplate == SPListTemplateType.GenericList || list.BaseTemplate == SPListTemplateType.Tasks))
                        {
                            ListItem item = new ListItem(list.Title, list.ID.ToString());
                            ddlList.Items.Add(item);
                        }
                    }

                    Guid relationshipListId = Guid.Empty;
                    
                    // RelationshipList is stored as a GUID string, the same ID.ToString() form
                    // used for the dropdown values, so the stored list can be matched by value.
                    if (!String.IsNullOrEmpty((string)ef.GetCustomPropertyValue("RelationshipList")))
                    {
                        relationshipListId = new Guid((string)ef.GetCustomPropertyValue("RelationshipList"));
                        ListItem li = ddlList.Items.FindByValue(relationshipListId.ToString());
                        // If the stored list is no longer offered, nothing is selected and the
                        // dropdown falls back to its first entry.
                        if (li != null) { li.Selected = true; }
                    }

                    // Sortable Fields
                    if (relationshipListId != Guid.Empty)
                    {
                        SPList relationshipList = webCurrentWindow.Lists[relationshipListId];

                        // Every field of the related list is added, with its title shown and its
                        // internal name as the value stored for sorting.
                        foreach (SPField f in relationshipList.Fields)
                        {
                                ListItem item = new ListItem(f.Title, f.InternalName);
                                ddlSortFields.Items.Add(item);
                        }
                    }

                    if (!String.IsNullOrEmpty((string)ef.GetCustomPropertyValue("RelationshipSortField")))
                    {
                        string fieldName = (string)ef.GetCustomPropertyValue("RelationshipSortField");
                        ListItem li = ddlSortFields.Items.FindByValue(fieldName);

                        if (li != null)
                        {
                            li.Selected = true;
                        }
                        else
                        {
                            // A stored sort field that no longer exists falls back to the ID
                            // field, if that field is listed.
                            li = ddlSortFields.Items.FindByValue("ID");

                            if (li != null) { li.Selected = true; }
                        }
                    }
                    else
                    {
                        // With no stored sort field, ID is the default selection.
                        ListItem li = ddlSortFields.Items.FindByValue("ID");

                        if (li != null) { li.Selected = true; }
                    }


                    if (!String.IsNullOrEmpty((string)ef.GetCustomPropertyValue("RelationshipSortFieldOrder")))
                    {
                        ListItem li = ddlSortOrder.Items.FindByValue((string)ef.GetCustomPropertyValue("RelationshipSortFieldOrder"));
                        if (li != null) { li.Selected = true; }
                    }

                    // MaximumItems is stored as an int, so it is cast back before display; a field
                    // without it shows 1000.
                    if (ef.GetCustomPropertyValue("MaximumItems") != null)
                    {
                        txtMaxItems.Text = ((int)ef.GetCustomPropertyValue("MaximumItems")).ToString();
                    }
                    else 
                    {
                        txtMaxItems.Text = "1000";
                    }
                }
            }
        }

        /// <summary>
        /// Stores the editor's choices as custom properties on the field.
        /// </summary>
        public void OnSaveChange(SPField field, bool isNewField)
        {
            SlamField ef = field as SlamField;

            SPWeb webCurrentWindow = SPControl.GetContextWeb(HttpContext.Current);
            // The selected GUID is resolved through the context web's lists and the ID read back,
            // so the chosen list must exist in that web; an empty selection stores null.
            ef.SetCustomProperty("RelationshipList", typeof(string), (String.IsNullOrEmpty(ddlList.SelectedValue)) ? null : webCurrentWindow.Lists[new Guid(ddlList.SelectedValue)].ID.ToString());

            // LookupWebId and LookupList are removed whenever the settings are saved, leaving
            // RelationshipList as the stored reference to the related list.
            if (ef.CustomProperties.ContainsKey("LookupWebId"))
            { 
                ef.CustomProperties.Remove("LookupWebId");
            }
            
            if (ef.CustomProperties.ContainsKey("LookupList"))
            { 
                ef.CustomProperties.Remove("LookupList");
            }

            ef.SetCustomProperty("RelationshipSortField", typeof(string), (String.IsNullOrEmpty(ddlSortFields.SelectedValue)) ? null : ddlSortFields.SelectedValue);
            ef.SetCustomProperty("RelationshipSortFieldOrder", typeof(string), ddlSortOrder.SelectedValue);
            // Empty text stores int.MaxValue (2147483647); otherwise the text must parse as an
            // int, so "25" stores 25.
            ef.SetCustomProperty("MaximumItems", typeof(int), (String.IsNullOrEmpty(txtMaxItems.Text)) ? int.MaxValue : int.Parse(txtMaxItems.Text));
            
        }
        #endregion

        /// <summary>
        /// Runs when a different list is picked, so the sort dropdown only ever holds fields of the
        /// selected list.
        /// </summary>
        protected void ddlList_SelectedIndexChanged(object sender, EventArgs e)
        {
            SPWeb webCurrentWindow = SPControl.GetContextWeb(HttpContext.Current);
            // Sortable Fields
            if (ddlList.SelectedValue != "")
            {
                SPList relationshipList = webCurrentWindow.Lists[new Guid(ddlList.SelectedValue)];

                // Clearing first stops fields of the previous list from staying in the dropdown;
                // no field is preselected afterwards, so the first one is shown.
                ddlSortFields.Items.Clear();
                foreach (SPField f in relationshipList.Fields)
                {
                        ListItem item = new ListItem(f.Title, f.InternalName);
                        ddlSortFields.Items.Add(item);
                }
            }
        }

    }

}
