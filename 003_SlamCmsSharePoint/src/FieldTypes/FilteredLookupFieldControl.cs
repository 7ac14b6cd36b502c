/*
 * Provides an edit-mode drop-down for a field whose value is an item picked from another
 * SharePoint list, found by the GUID in LookupList, with LookupField as each entry's text.
 * CreateChildControls fills the drop-down under elevated privileges and then restores the stored
 * field value through the Value setter. The Value property converts between the selected entry and
 * the form chosen by FieldValueType: a lookup value, an item ID, the item text or a SLAM ID.
 * Validate counts the leading "(None)" entry as missing input. FieldValueType must be set before
 * Value or CreateChildControls runs, because both read it.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Slam.FieldTypes;
using System.Web.UI.WebControls;
using System.Web;

namespace SlamCms.SharePoint.FieldTypes
{
    /// <summary>
    /// Lookup field control listing the items of a list, optionally filtered by a query
    /// </summary>
    public class FilteredLookupFieldControl : SlamFieldControl
    {
        protected RenderingTemplate CSFilteredLookupFieldControl;
        protected DropDownList ddlListItems;

        protected override string DefaultTemplateName
        {
            get { return "SlamCMSFilteredLookupFieldControl"; }
        }
        private string lookupList;
        private string lookupFieldName;
        private string filterQuery;
        private bool defaultToFirstValue = false;
        public string FieldValueType { get; set; }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                // Value stays null for the "(None)" entry at -1 and, except in SLAM ID mode, whose
                // values need not be numeric, for any selection that is not a positive ID.
                object val = null;
                int id = 0;
                // If the parse fails, id stays 0, so a non-numeric selection yields null in every
                // mode except SLAM ID. For example, "(None)" has the value "-1", which gives id -1
                // and returns null.
                int.TryParse(ddlListItems.SelectedValue, out id);
                if ((FieldValueType.Equals("Item SLAM ID") && ddlListItems.SelectedValue != "-1") || id > 0)
                {
                switch (FieldValueType)
                {
                    case "Lookup Value":
                        // Pairs the numeric ID with the shown text, so item 7 titled "Home"
                        // becomes a lookup value with LookupId 7 and LookupValue "Home".
                        val = new SPFieldLookupValue(id, ddlListItems.SelectedItem.Text);
                        break;
                    case "Item ID":
                        val = id;
                        break;
                    case "Item Text":
                        val = ddlListItems.SelectedItem.Text;
                        break;
                    case "Item SLAM ID":
                        val = ddlListItems.SelectedValue;
                        break;
                    default:
                        break;
                }
                }
                return val;
            }
            set
            {
                EnsureChildControls();
                ListItem li = null;
                switch (FieldValueType)
                {
                    case "Lookup Value":
                        SPFieldLookupValue lookup = new SPFieldLookupValue();

                        if (value != null)
                            lookup = new SPFieldLookupValue(Convert.ToString(value));

                        // An empty or unparsable value leaves LookupValue empty, so nothing is
                        // selected and the current selection stays. A value such as "5;#Home"
                        // selects the entry whose value is "5".
                        if (!string.IsNullOrEmpty(lookup.LookupValue))
                        {
                            li = ddlListItems.Items.FindByValue(lookup.LookupId.ToString());
                            if (li != null)
                            {
                                // Clearing the index first keeps exactly one item marked as
                                // selected in the DropDownList.
                                ddlListItems.SelectedIndex = -1; li.Selected = true;
                            }
                        }
                        break;
                    case "Item Text":
                        li = ddlListItems.Items.FindByText(value.ToString());
                        if (li != null)
                        {
                            ddlListItems.SelectedIndex = -1; li.Selected = true;
                        }
                        break;
                    default:
                        // Item ID and SLAM ID values are matched against the entry values, which
                        // are bound from the "ID" or "SLAM_x0020_ID" column.
                        li = ddlListItems.Items.FindByValue(value.ToString());
                        if (li != null)
                        {
                            ddlListItems.SelectedIndex = -1; li.Selected = true;
                        }
                        break;
                }
            }
        }

        public string LookupList
        {
            get { return lookupList; }
            set { lookupList = value; }
        }

        public string LookupField
        {
            get { return lookupFieldName; }
            set { lookupFieldName = value; }
        }

        public string FilterQuery
        {
            get { return filterQuery; }
            set { filterQuery = value; }
        }

        public bool DefaultToFirstValue
        {
            get { return defaultToFirstValue; }
            set { defaultToFirstValue = value; }
        }

        [SharePointPermission(SecurityAction.Demand, ObjectModel= true)]
        public override void Validate()
        {
            if (ControlMode != SPControlMode.Display)
            {
                if (IsValid)
                {
                    // The check applies only when the "(None)" entry exists. With
                    // DefaultToFirstValue set, the first real item is always selected.
                    if (Field.Required && !defaultToFirstValue)
                    {
                        base.Validate();

                        // Index 0 is the "(None)" entry that CreateChildControls inserts ahead of
                        // the bound items.
                        if (ddlListItems.SelectedIndex == 0)
                        {
                            IsValid = false;
                            ErrorMessage = SPResource.GetString("MissingRequiredField");
                        }
                    }
                }
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null) return;
            base.CreateChildControls();

            if (ControlMode == SPControlMode.Display) return;

            ddlListItems = (DropDownList)TemplateContainer.FindControl("ddlListItems");

            // When the field value is cached, the drop-down is not rebound on this request.
            if (!IsFieldValueCached)
            {
                SPQuery query = new SPQuery();
                query.Query = FilterQuery;
                SPList list;
                SPWeb site = SPControl.GetContextWeb(HttpContext.Current);

                // A new SPSite is opened from the context site's ID so that its webs are read with
                // the elevated account.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite elevsite = new SPSite(site.Site.ID))
                    {
                        SPListItemCollection items;
                        foreach (SPWeb lwsite in elevsite.AllWebs)
                        using (lwsite)
                        {
                            try
                            {
                                // A malformed GUID, or a web that lacks the list, throws an
                                // exception here. This is treated as "not in this web", and the
                                // search moves on to the next web.
                                list = lwsite.Lists[new Guid(LookupList)];
                            }
                            catch
                            {
                                list = null;
                            }
                            if (list != null)
                            {
                                items = list.Items;

                                // A non-empty FilterQuery is used as the CAML query text.
                                // Otherwise every item of the list is bound.
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    items = list.GetItems(query);
                                }
                                ddlListItems.DataTextField = LookupField;
                                if (FieldValueType.Equals("Item SLAM ID"))
                                {
                                    // "SLAM_x0020_ID" is the internal column name of the "SLAM ID"
                                    // field, with the space encoded.
                                    ddlListItems.DataValueField = "SLAM_x0020_ID";
                                }
                                else
                                {
                                    ddlListItems.DataValueField = "ID";
                                }
                                ddlListItems.DataSource = items.GetDataTable();
                                ddlListItems.DataBind();
                                if (!defaultToFirstValue)
                                {
                                    // The entry is inserted after DataBind, because binding
                                    // replaces the item collection.
                                    ddlListItems.Items.Insert(0, new ListItem("(None)", "-1"));
                                }

                                if (ItemFieldValue != null)
                                {
                                    // The stored value is restored only after the items exist,
                                    // because the setter searches the items for a match.
                                    Value = ItemFieldValue;
                                }
                                // Only the first web that contains the list is bound, and the loop
                                // ends there.
                                break;
                            }
                        }
                    }
                });
            }
        }
    }
}
