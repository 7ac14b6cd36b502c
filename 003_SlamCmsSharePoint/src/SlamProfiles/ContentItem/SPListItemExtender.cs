using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Slam.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// Helpers that read and write the content-item publishing fields on list items; writes use
    /// SystemUpdate so no new version is created.
    /// </summary>
    public static class SPListItemExtender
    {
        /// <summary>
        /// Captures the text inside braces that contains no slash or brace, so "{Title}-{ID}" yields
        /// "Title" and "ID", and "{a/b}" is left as it is.
        /// </summary>
        private static System.Text.RegularExpressions.Regex tokenFormat = new Regex("(?<={)([^/{}]*)(?=})", RegexOptions.Compiled);

        /// <summary>
        /// Gets the FrontEndUrl based on the content URL format.  The method will replace tokenized patterns with strings from the respective fields in the SPListItem.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="urlFormat">The URL format.</param>
        /// <returns></returns>
        public static string FormatFrontEndUrl(this SPListItem listItem, string urlFormat, ContentItemConfiguredType contentItemType)
        {
            Dictionary<string, string> charLookup = new Dictionary<string, string>();
            // Characters not listed as allowed are mapped: "/" to "~", "&" removed and space to
            // "-", so "News & Events" becomes "News--Events".
            if (!contentItemType.AllowFrontEndUrlCharacters.Contains("/"))
            {
                charLookup.Add("/", "~");
            }
            if (!contentItemType.AllowFrontEndUrlCharacters.Contains("&"))
            {
                charLookup.Add("&", "");
            }
            if (!contentItemType.AllowFrontEndUrlCharacters.Contains(" "))
            {
                charLookup.Add(" ", "-");
            }
            string pageUrl = urlFormat;

            // Regular expression to extract the fields tokenized in the Crumb format; the pattern matches everything within the brackets
            Regex regEx = tokenFormat;

            MatchCollection fieldLookups = regEx.Matches(urlFormat);

            string fieldValue;

            var hasVersions = listItem.ParentList.EnableModeration && listItem.ParentList.EnableVersioning;

            foreach (Match match in fieldLookups)
            {
                // Reset on each match so that a token with no value keeps its placeholder
                // unchanged in the URL.
                fieldValue = "";
                // check treat the Wiki page tag differently since it does not correspond to a field internal name ans we are getting the name of the page which used to populated the Title field
                if (match.Value.Equals("wiki page", StringComparison.OrdinalIgnoreCase))
                {
                    string webUrl = listItem.Web.ServerRelativeUrl.TrimStart('/');
                    // Used for non relative hosted sites with wiki
                    fieldValue = webUrl.TrimEnd('/') + "/" + listItem["Name"].ToString().Trim();
                    foreach (KeyValuePair<string, string> replacement in charLookup)
                    {
                        fieldValue = fieldValue.Replace(replacement.Key, replacement.Value);
                    }
                }
                else
                {
                    // check if the given tag is a field
                    if (listItem.Fields.ContainsField(match.Value) && listItem[match.Value] != null && !string.IsNullOrEmpty(Convert.ToString(listItem[match.Value])))
                    {
                        fieldValue = listItem[match.Value].ToString().Trim();

                        foreach (KeyValuePair<string, string> replacement in charLookup)
                        {
                            fieldValue = fieldValue.Replace(replacement.Key, replacement.Value);
                        }
                    }
                    else if (match.Value.Equals("Title"))
                    {
                        // special tag for Title since it may not be a field; the Profile properties uses this to get the item name defined by the list.
                        fieldValue = listItem.GetTitle().Trim();
                        foreach (KeyValuePair<string, string> replacement in charLookup)
                        {
                            fieldValue = fieldValue.Replace(replacement.Key, replacement.Value);
                        }
                    }
                }

                // check if the SLAM ID tagged has postfix "-p" which is added to the ID of the item when moderation and versioning is turned on on the list
                // this postfix is stripped out since the API has a method that allows getting
                if (hasVersions && match.Value.Equals("SLAM ID", StringComparison.CurrentCultureIgnoreCase))
                {
                    // With moderation on, SLAM IDs carry a "-p" suffix, so "12-p" becomes "12"
                    // here.
                    fieldValue = Regex.Replace(fieldValue, "-p", "");
                }

                // check if the replacing field has value; if blank or nonexistent, the form contextual menu option will be disabled     
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    // After the mapping, any character other than word characters, "-", "+", "~",
                    // "/", "&" and whitespace is stripped from the value.
                    pageUrl = pageUrl.Replace(string.Format("{{{0}}}", match.Value), Regex.Replace(fieldValue, @"[^\w\-\+\~\/\&\s]", ""));
                }
            }

            return pageUrl;
        }

        /// <summary>
        /// Gets the version ID of the live (published) version of this list item.
        /// </summary>
        /// <param name="listItem">The contentItem SPListItem.</param>
        /// <returns></returns>
        public static int GetLiveVersionId(this SPListItem listItem)
        {
            int versionId = 0;
            // checks for a Live Verion ID field and if it contains a value than also checks if it has a corresponding published version
            if (listItem.Fields.ContainsField(ContentItemFieldIdentifier.LiveVersionIdInternalName) && listItem[ContentItemFieldIdentifier.LiveVersionIdInternalName] != null)
            {
                // The stored value must be an integer string; anything else makes Int32.Parse
                // throw.
                versionId = Int32.Parse(listItem[ContentItemFieldIdentifier.LiveVersionIdInternalName].ToString());

                // used in case the item has undergone removed and re-added versions; this ensures that the stored version ID is still valid, else just force to 0 to recompute
                // for the live version
                if (listItem.Versions.GetVersionFromID(versionId) == null || listItem.Versions.GetVersionFromID(versionId).Level != SPFileLevel.Published)
                {
                    // A stored ID whose version is no longer published counts as unset, so the
                    // search below runs again.
                    versionId = 0;
                }
            }

            // if the version Id is still zero, compute the version; however, this may mean that a previous live version has been retired so there could be other published versions
            if (versionId == 0 && listItem.ParentList.EnableVersioning && listItem["UniqueId"] != null)
            {
                // Versions are searched in collection order and the first published one wins; zero
                // is returned if none is published.
                for (int i = 0; i < listItem.Versions.Count; i++)
                {
                    if (listItem.Versions[i].Level == SPFileLevel.Published)
                    {
                        versionId = listItem.Versions[i].VersionId;
                        break;
                    }
                }
            }

            return versionId;
        }

        /// <summary>
        /// Stores the ID of the latest version of this list item as its live version ID.
        /// </summary>
        /// <param name="listItem">The contentItem SPListItem.</param>
        /// <returns></returns>
        public static void SetLiveVersionId(this SPListItem listItem)
        {
            if (!listItem.Fields.ContainsField(ContentItemFieldIdentifier.LiveVersionIdInternalName))
            {
                SPWeb web = listItem.Web;
                SPList list = web.Lists[listItem.ParentList.ID];
                // The live version field is created on first use, as a hidden text field, on the
                // list taken from the web.
                SPField newField = list.Fields.CreateNewField(SPFieldType.Text.ToString(), ContentItemFieldIdentifier.LiveVersionIdInternalName);
                newField.Hidden = true;
                list.Fields.Add(newField);
                web.AllowUnsafeUpdates = true;
                list.Update();
                listItem = list.GetItemById(listItem.ID);
            }

            listItem.Web.AllowUnsafeUpdates = true;
            // Versions[0] is taken as the latest version, whose ID becomes the live version ID.
            listItem[ContentItemFieldIdentifier.LiveVersionIdInternalName] = listItem.Versions[0].VersionId;
            listItem.SystemUpdate(false);
        }

        /// <summary>
        /// Gets the publishing status of a given SharePoint List Item.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <returns></returns>
        public static string GetPublishingStatus(this SPListItem listItem)
        {
            // Returns an empty string, never null, when the field is missing or unset; callers
            // rely on this to detect a status that was never set.
            string status = "";
            if (listItem.Fields.ContainsField(ContentItemFieldIdentifier.PublishingStatusDisplayName) && listItem[ContentItemFieldIdentifier.PublishingStatusDisplayName] != null)
            {
                status = listItem[ContentItemFieldIdentifier.PublishingStatusDisplayName].ToString();
            }

            return status;
        }

        /// <summary>
        /// Sets the publishing status.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        public static void SetPublishingStatus(this SPListItem listItem)
        {
            var list = listItem.ParentList;

            var approvalFeatureId = new Guid("2a9ce9d9-4d76-439a-aef2-a28153f03688");
            // Approval only counts when the site has the feature with this ID activated.
            bool requireApproval = listItem.ParentList.ParentWeb.Site.Features.Any(f => f.DefinitionId.Equals(approvalFeatureId));

            var publishingStatus = ContentItemStatus.New.Name;

            if (list.EnableModeration && list.EnableVersioning)
            {
                // Pending approval also requires the item's SubmitItemForApproval property to read
                // "true"; a value that does not parse as a bool throws.
                string enableApproval = listItem.GetSlamPropertyValue("SubmitItemForApproval");
                // Check if the Approval flow is enabled globally or on item level and the item is pending approval
                if (requireApproval && listItem.ModerationInformation.Status == SPModerationStatusType.Pending && !string.IsNullOrEmpty(enableApproval) && bool.Parse(enableApproval))
                {
                    // Check if a Live version of the item already exists 
                    publishingStatus = listItem.HasPublishedVersion ? publishingStatus = ContentItemStatus.PendingApprovalModified.Name : publishingStatus = ContentItemStatus.PendingApprovalNew.Name;
                }
                else if (listItem.ModerationInformation.Status == SPModerationStatusType.Denied)
                {
                    publishingStatus = ContentItemStatus.Retired.Name;
                }
                else if (listItem.HasPublishedVersion)
                {
                    // Check if the item currently being checked in is a push for a live version of an existing item
                    publishingStatus = (listItem.Versions[0].Level == SPFileLevel.Published) ? publishingStatus = ContentItemStatus.Live.Name : publishingStatus = ContentItemStatus.Modified.Name;
                }
            }
            else
            {
                // Lists without both moderation and versioning have no drafts, so items there are
                // always Live.
                publishingStatus = ContentItemStatus.Live.Name;
            }

            listItem.Web.AllowUnsafeUpdates = true;
            listItem[ContentItemFieldIdentifier.PublishingStatusDisplayName] = publishingStatus;
            listItem.SystemUpdate(false);
        }
    }
}
