/*
 * Copies, item by item, the value of one SharePoint field into another, either in one named list
 * or in every list of a site and its subsites, optionally only for items of one content type.
 * InternalValidate requires a list name or a content type name. InternalProcessRecord opens the
 * web, resolves the list, the content type and both fields, then calls CopyListValue directly or
 * through CopyContentTypeValue, which walks lists and subwebs recursively. For each item,
 * CopyListValue decides from nulls, Overwrite and field types whether to write, then saves the
 * item or, under Preview, only reports.
 */
using System;
using System.Management.Automation;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.PowerShell;

namespace SlamCms.SharePoint.PowerShell
{
    /// <summary>
    /// Exposed to PowerShell as Copy-FieldValue.
    /// </summary>
    [Cmdlet(VerbsCommon.Copy, "FieldValue")]
    public class SpCmdletCopyFieldValue : SPCmdlet
    {
        /// <summary>
        /// URL passed to SPSite; the web used is the one OpenWeb resolves from it.
        /// </summary>
        [Parameter(Mandatory = true)]
        public string SiteUrl
        {
            get;
            set;
        }

        /// <summary>
        /// When this list is found it wins over the site-wide content type walk, and the content
        /// type then only filters its items.
        /// </summary>
        [Parameter(Mandatory = false)]
        public string ListName
        {
            get;
            set;
        }

        [Parameter(Mandatory = false)]
        public string ContentTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Matched, ignoring case, against each field's Title, InternalName or StaticName, and the
        /// first match in the field collection wins.
        /// </summary>
        [Parameter(Mandatory = true)]
        public string SourceFieldName
        {
            get;
            set;
        }

        [Parameter(Mandatory = true)]
        public string TargetFieldName
        {
            get;
            set;
        }

        /// <summary>
        /// Runs every check and reports the writes it would make, but never calls Update.
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter Preview
        {
            get;
            set;
        }        

        /// <summary>
        /// Allows replacing a target that already holds a value, including clearing it when the
        /// source is null.
        /// </summary>
        [Parameter(Mandatory = false)]
        public SwitchParameter Overwrite
        {
            get;
            set;
        }

        protected override void InternalValidate()
        {
            // At least one of the two names is needed, because with neither set
            // InternalProcessRecord has no list to work on.
            if (string.IsNullOrEmpty(ListName) && string.IsNullOrEmpty(ContentTypeName))
            {
                WriteError(new PSArgumentNullException("ListName", "ListName or ContentTypeName must be specified."), ErrorCategory.InvalidArgument, null);
                SkipProcessCurrentRecord();
            }
        }

        protected override void InternalProcessRecord()
        {
            // Both SPSite and SPWeb are disposed by the using blocks when processing ends, even
            // after an exception.
            using (SPSite site = new SPSite(SiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    if (web.Exists)
                    {
                        SPList targetList = null;

                        if (!string.IsNullOrEmpty(ListName))
                        {
                            // TryGetList returns null for an unknown name. Processing goes on
                            // after the message, so a missing list plus a found content type falls
                            // through to the site-wide walk.
                            targetList = web.Lists.TryGetList(ListName);

                            if (targetList == null)
                            {
                                WriteObject("The List '" + ListName + "' was not found in the site: " + web.Title);
                                WriteObject(string.Empty);
                            }
                        }

                        SPContentType targetContentType = null;

                        if (!string.IsNullOrEmpty(ContentTypeName))
                        {
                            try
                            {
                                // The catch swallows any lookup failure, so it is reported the
                                // same way as an unknown name.
                                targetContentType = web.ContentTypes[ContentTypeName];
                            }
                            catch { }

                            if (targetContentType == null)
                            {
                                WriteObject("The Content Type '" + ContentTypeName + "' was not found in the site " + web.Title);
                                WriteObject(string.Empty);
                            }
                        }

                        if (Preview)
                        {
                            WriteObject("Preview Mode");
                            WriteObject(string.Empty);
                        }

                        if (targetList != null)
                        {
                            var sourceField = targetList.Fields.Cast<SPField>().Where(f => f.Title.Equals(SourceFieldName, StringComparison.CurrentCultureIgnoreCase) || f.InternalName.Equals(SourceFieldName, StringComparison.CurrentCultureIgnoreCase) || f.StaticName.Equals(SourceFieldName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                            var targetField = targetList.Fields.Cast<SPField>().Where(f => f.Title.Equals(TargetFieldName, StringComparison.CurrentCultureIgnoreCase) || f.InternalName.Equals(TargetFieldName, StringComparison.CurrentCultureIgnoreCase) || f.StaticName.Equals(TargetFieldName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                            // A null content type means every item in the list is processed.
                            CopyListValue(targetList, sourceField, targetField, targetContentType == null ? null : targetContentType);
                        }
                        else if (targetContentType != null)
                        {
                            // Only reached when no list was resolved.
                            CopyContentTypeValue(web, targetContentType);
                        }
                    }
                    else
                    {
                        WriteObject("Site not found.");
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the two fields separately in each list, so a list lacking either one only
        /// writes a not-found message and the walk continues. It then recurses depth-first into
        /// each subweb and disposes the subweb once its whole subtree is done.
        /// </summary>
        private void CopyContentTypeValue(SPWeb site, SPContentType contentType)
        {
            foreach (SPList list in site.Lists)
            {
                // Same three-name, case-insensitive matching as the single-list path; the order of
                // the tests does not change which field matches first.
                var sourceField = list.Fields.Cast<SPField>().Where(f => f.InternalName.Equals(SourceFieldName, StringComparison.CurrentCultureIgnoreCase) || f.StaticName.Equals(SourceFieldName, StringComparison.CurrentCultureIgnoreCase) || f.Title.Equals(SourceFieldName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                var targetField = list.Fields.Cast<SPField>().Where(f => f.InternalName.Equals(TargetFieldName, StringComparison.CurrentCultureIgnoreCase) || f.StaticName.Equals(TargetFieldName, StringComparison.CurrentCultureIgnoreCase) || f.Title.Equals(TargetFieldName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                CopyListValue(list, sourceField, targetField, contentType);
            }

            foreach (SPWeb subWeb in site.Webs)
            {
                CopyContentTypeValue(subWeb, contentType);
                subWeb.Dispose();
            }
        }

        /// <summary>
        /// A missing source, a missing target or a read-only target writes one message and leaves
        /// the list untouched. Otherwise every item is examined, and one item's failed conversion
        /// or save does not stop the others.
        /// </summary>
        private void CopyListValue(SPList list, SPField sourceField, SPField targetField, SPContentType contentType)
        {
            if (sourceField != null)
            {
                if (targetField != null)
                {
                    if (!targetField.ReadOnlyField)
                    {
                        if (list.Items.Count > 0)
                        {
                            foreach (SPListItem item in list.Items)
                            {
                                // Compares the parent of the item's list content type, which is
                                // the site content type it came from, with the given name,
                                // case-sensitively. For example, a list copy of a site type
                                // "Article" has a parent named "Article" and matches.
                                if (contentType == null || item.ContentType.Parent.Name.Equals(contentType.Name))
                                {
                                    bool updateItem = false;

                                    if (item[sourceField.Id] == null) // Cannot assign null to field
                                    {
                                        // With Overwrite a target that holds a value is set to
                                        // null before the item is saved.
                                        if (item[targetField.Id] == null || Overwrite) // Nothing changed OR we can overwrite (we give it the opportunity to fail)
                                        {
                                            // The target is only cleared when it holds something,
                                            // yet updateItem is still set when both are null, so
                                            // such items are saved and reported as updated with no
                                            // value changed.
                                            if (item[targetField.Id] != null)
                                            {
                                                item[targetField.Id] = null;
                                            }
                                            updateItem = true;
                                        }
                                        else if (!Overwrite) // No null value to assign, but no -overwrite to enable nulling target field
                                        {
                                            WriteObject("Item '" + item.Name + "': Cannot copy the Field Value 'null' without setting the -overwrite switch.");
                                        }
                                    }
                                    else // We have our source value...
                                    {
                                        // An empty target takes the source value as is, with no
                                        // type check.
                                        if (item[targetField.Id] == null) // Target has nothing - just assign the value
                                        {
                                            item[targetField.Id] = item[sourceField.Id];
                                            updateItem = true;
                                        }
                                        else if (Overwrite)
                                        {
                                            // Because && binds tighter than ||, this reads as
                                            // "same type name" or "both are User fields".
                                            if (sourceField.TypeDisplayName.Equals(targetField.TypeDisplayName) || targetField.Type.Equals(SPFieldType.User) && sourceField.Type.Equals(SPFieldType.User)) // No conversion required...
                                            {
                                                item[targetField.Id] = item[sourceField.Id];
                                                updateItem = true;
                                            }
                                            else if (!targetField.Type.Equals(SPFieldType.User) && !sourceField.Type.Equals(SPFieldType.User))  // Conversion required - do it dynamically
                                            {
                                                try
                                                {
                                                    // The conversion type comes from the target's
                                                    // current value, which is non-null here. For
                                                    // example, source text "42" and a target holding the
                                                    // double 3 gives ChangeType("42", typeof(double)) =
                                                    // 42.0.
                                                    item[targetField.Id] = Convert.ChangeType(item[sourceField.Id], item[targetField.Id].GetType());
                                                    updateItem = true;
                                                }
                                                catch
                                                {
                                                    WriteObject("Item '" + item.Title + "': Cannot convert the Field Value '" + Convert.ToString(item[sourceField.Id]) + "' of Type '" + sourceField.TypeDisplayName + "' into Type '" + targetField.TypeDisplayName + "'.");
                                                }
                                            }
                                            else
                                            {
                                                WriteObject("Item '" + item.Title + "': Cannot convert the Field Value '" + Convert.ToString(item[sourceField.Id]) + "' of Type '" + sourceField.TypeDisplayName + "' into Type '" + targetField.TypeDisplayName + "'.");
                                            }
                                        }
                                        else
                                        {
                                            WriteObject("Item '" + item.Title + "': Cannot copy the Field Value '" + Convert.ToString(item[sourceField.Id]) + "' without setting the -overwrite switch.");
                                        }
                                    }

                                    // In Preview the item's fields may already be changed in
                                    // memory, but they are never saved. The "Can convert" message
                                    // is also written for plain copies and nulls.
                                    if (Preview && updateItem != false)
                                    {
                                        WriteObject("Item '" + item.Title + "': Can convert the Field Value '" + Convert.ToString(item[sourceField.Id]) + "' of Type '" + sourceField.TypeDisplayName + "' into Type '" + targetField.TypeDisplayName + "'.");
                                    }
                                    else if (updateItem)
                                    {
                                        try
                                        {
                                            // Each item is saved on its own, and an exception is
                                            // reported without stopping the loop.
                                            item.Update();
                                            // Reads the target back after the save, so the message
                                            // shows the value that was stored.
                                            WriteObject("Item '" + item.Title + "': Successfully updated the Field Value of '" + targetField.Title + "' to '" + Convert.ToString(item[targetField.Id]) + "'.");
                                        }
                                        catch (Exception e)
                                        {
                                            WriteObject("Item '" + item.Title + "': Unexpected Error - " + e.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        WriteObject("The Target Field '" + TargetFieldName + "' is readonly.");
                        return;
                    }
                }
                else
                {
                    WriteObject("The Target Field '" + TargetFieldName + "' was not found in list: " + list.Title);
                    return;
                }
            }
            else
            {
                WriteObject("The Source Field '" + SourceFieldName + "' was not found in list: " + list.Title);
            }
        }
    }
}
