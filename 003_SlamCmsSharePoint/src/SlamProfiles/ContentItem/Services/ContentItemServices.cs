using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using Slam.Logging;
using Slam.SharePoint;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Data;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem.Services
{
    /// <summary>
    /// Helpers of the content item profile: the values of an item's ContentItem row, the publishing fields
    /// the profile keeps on lists and content types, the stand-in item of a live version, and the calls of
    /// the cache-clearing URLs.
    /// </summary>
    public static class ContentItemServices
    {
        /// <summary>
        /// The live version items made by GetDummyLiveListItem, with the item each stands for.
        /// </summary>
        private static readonly ConditionalWeakTable<SPListItem, SPListItem> dummyItems = new ConditionalWeakTable<SPListItem, SPListItem>();

        /// <summary>
        /// The item's ContentItem row by column. The Name of a ContentItem field says where its value comes
        /// from: "SLAM ID" the item's id ("-p" on a pending draft), "ListID" its list, "ID" its list-relative
        /// id, "Publishing Status" the StatusID of its status, "ContentItemType" the id of its SlamCms content
        /// type (the SLAM ID of the GlobalSettings "Content Types" item of that title), "Front-End Url" and
        /// "Slug" the type's FrontEndUrl and SlugFormat filled from the item; any other name is that field of
        /// the item, a user becoming its UserID for an int column. A type field whose ContentItemName is the
        /// column gives the value instead (as the type maps it). "Primary" + the key column holds the id
        /// without "-p".
        /// </summary>
        internal static Hashtable GetContentItemFieldValues(SPListItem listItem, ContentItemProfileSection section, ContentItemConfiguredType contentItemType, List<Field> contentItemFields, IEnumerable<ContentItemField> typeFields, List<Field> outputFields, DataService dataService, string dataSchema)
        {
            var values = new Hashtable();
            var id = Convert.ToString(listItem.GetUniqueId());

            foreach (var field in contentItemFields.OfType<SqlMappedField>())
            {
                var typeField = typeFields.FirstOrDefault(f => field.Column.Equals(f.ContentItemName, StringComparison.OrdinalIgnoreCase));
                var outputField = typeField == null ? null : outputFields.FirstOrDefault(f => f.Name == typeField.Name);

                if (outputField != null)
                {
                    values[field.Column] = listItem.GetFieldValues(new List<Field> { outputField }).Values.Cast<object>().First();
                }
                else
                {
                    values[field.Column] = GetValue(listItem, typeField == null ? field.Name : typeField.Name, field, contentItemType, id, dataService, dataSchema);
                }
            }

            var key = contentItemFields.OfType<SqlMappedField>().FirstOrDefault();

            if (key != null)
            {
                values["Primary" + key.Column] = id.Replace("-p", "");
            }

            return values;
        }

        private static object GetValue(SPListItem listItem, string name, SqlMappedField column, ContentItemConfiguredType contentItemType, string id, DataService dataService, string dataSchema)
        {
            SPListItem source;

            switch (name)
            {
                case "SLAM ID":
                    return id;
                case "ListID":
                    return listItem.ParentList.ID.ToString();
                case "ID":
                    return dummyItems.TryGetValue(listItem, out source) ? source.ID : listItem.ID;
                case "ContentItemType":
                    return GetContentTypeId(listItem, contentItemType);
                case "Slug":
                    return listItem.FormatFrontEndUrl(contentItemType.SlugFormat, contentItemType);
            }

            if (name == ContentItemFieldIdentifier.FrontEndUrlDisplayName)
            {
                return listItem.FormatFrontEndUrl(contentItemType.FrontEndUrl, contentItemType);
            }

            if (name == ContentItemFieldIdentifier.PublishingStatusDisplayName)
            {
                var status = ContentItemStatus.FromName(listItem.GetPublishingStatus()) ?? (listItem.ParentList.EnableModeration ? ContentItemStatus.New : ContentItemStatus.Live);
                return (int)status;
            }

            if (!listItem.Fields.ContainsField(name) || listItem[name] == null)
            {
                return "";
            }

            var value = listItem[name];

            if (listItem.Fields.GetField(name).Type == SPFieldType.User)
            {
                var userValue = new SPFieldUserValue(listItem.Web, value.ToString());
                var user = userValue.User;
                var login = user == null ? userValue.LookupValue : user.LoginName;

                return column.SqlType.Contains("int") ? (object)dataService.RetrieveUserId(dataSchema, login, user == null ? login : user.Name) : login;
            }

            return value;
        }

        /// <summary>
        /// The SLAM ID of the GlobalSettings "Content Types" item titled as the type's ContentItemType (from
        /// the ContentItem section, else the data mapping, else the type name); the title itself when there
        /// is no such item.
        /// </summary>
        private static string GetContentTypeId(SPListItem listItem, ContentItemConfiguredType contentItemType)
        {
            var configuration = ComponentService.GetInstance<IConfigurationManager>();
            var relativeUrl = listItem.Web.Site.ServerRelativeUrl.Trim('/');
            var mapping = relativeUrl.Length > 0 && configuration.DataMappings.ContainsKey(relativeUrl) ? configuration.DataMappings[relativeUrl] : configuration.DataMapping;
            var name = contentItemType.ContentItemType ?? mapping.GetTypeAttribute(SlamItemContext.ProcessedByContentType ? "" : listItem.ParentList.ID.ToString(), SlamItemContext.TypeName, "ContentItemType") ?? SlamItemContext.TypeName;

            foreach (SPWeb web in listItem.Web.Site.AllWebs)
            using (web)
            {
                var list = web.Name == Constants.SiteNames.GlobalSettings ? web.Lists.TryGetList(Constants.ListNames.ContentTypes) : null;
                var item = list == null ? null : list.Items.Cast<SPListItem>().FirstOrDefault(i => name.Equals(i.Title, StringComparison.OrdinalIgnoreCase));

                if (item != null && item.GetUniqueId() != null)
                {
                    return item.GetUniqueId();
                }
            }

            return name;
        }

        /// <summary>
        /// Unwraps the values SharePoint's rich text editor keeps in a &lt;div class="ExternalClass..."&gt;.
        /// </summary>
        public static void StripContainerDivFromValues(this Hashtable values)
        {
            foreach (var key in values.Keys.Cast<object>().ToList())
            {
                var match = values[key] is string ? Regex.Match((string)values[key], "^\\s*<div class=\"?ExternalClass[0-9A-Fa-f]*\"?>(.*)</div>\\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase) : Match.Empty;

                if (match.Success)
                {
                    values[key] = match.Groups[1].Value;
                }
            }
        }

        /// <summary>
        /// Requests the URL, with the credentials given for uri (or the URL) under authType; a failure is
        /// logged only.
        /// </summary>
        public static void ExecuteClearCacheUrl(string url, string uri, string authType, string userName, string password, string domain)
        {
            try
            {
                var request = WebRequest.Create(url);

                if (!string.IsNullOrEmpty(userName))
                {
                    var credentials = new CredentialCache();
                    credentials.Add(new Uri(string.IsNullOrEmpty(uri) ? url : uri), string.IsNullOrEmpty(authType) ? "Basic" : authType, new NetworkCredential(userName, password, domain));
                    request.Credentials = credentials;
                }

                using (request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                ComponentService.GetInstance<ILogger>().LogMessage("Exception", "Clear cache URL " + url + ": " + ex.Message);
            }
        }

        public static void EnsureFrontEndUrlListField(this SPListItem listItem)
        {
            EnsureListField(listItem.ParentList, false, ContentItemFieldIdentifier.FrontEndUrlDisplayName, ContentItemFieldIdentifier.FrontEndUrlInternalName, ContentItemFieldIdentifier.FrontEndUrlAltInternalName);
        }

        public static void EnsureStatusListField(this SPListItem listItem)
        {
            EnsureListField(listItem.ParentList, false, ContentItemFieldIdentifier.PublishingStatusDisplayName, ContentItemFieldIdentifier.PublishingStatusInternalName);
        }

        public static void EnsureLiveVersionIdField(this SPListItem listItem)
        {
            EnsureListField(listItem.ParentList, true, ContentItemFieldIdentifier.LiveVersionIdInternalName);
        }

        public static void EnsureFrontEndUrlContentTypeField(this SPListItem listItem, SPContentType contentType)
        {
            EnsureContentTypeField(contentType, EnsureListField(listItem.ParentList, false, ContentItemFieldIdentifier.FrontEndUrlDisplayName, ContentItemFieldIdentifier.FrontEndUrlInternalName, ContentItemFieldIdentifier.FrontEndUrlAltInternalName));
        }

        public static void EnsureStatusContentTypeField(this SPListItem listItem, SPContentType contentType)
        {
            EnsureContentTypeField(contentType, EnsureListField(listItem.ParentList, false, ContentItemFieldIdentifier.PublishingStatusDisplayName, ContentItemFieldIdentifier.PublishingStatusInternalName));
        }

        /// <summary>
        /// The list's text field of one of the names, added (under the first) when it has none.
        /// </summary>
        private static SPField EnsureListField(SPList list, bool hidden, params string[] names)
        {
            var name = names.FirstOrDefault(n => list.Fields.ContainsField(n));

            if (name != null)
            {
                return list.Fields.GetField(name);
            }

            list.ParentWeb.AllowUnsafeUpdates = true;
            var field = list.Fields.GetFieldByInternalName(list.Fields.Add(names[0], SPFieldType.Text, false));

            if (hidden)
            {
                field.Hidden = true;
                field.Update();
            }

            list.Update();
            return field;
        }

        private static void EnsureContentTypeField(SPContentType contentType, SPField field)
        {
            if (contentType != null && contentType.FieldLinks[field.Id] == null)
            {
                contentType.FieldLinks.Add(new SPFieldLink(field));
                contentType.Update();
            }
        }

        /// <summary>
        /// An unsaved item of the list holding the values of the item's live version, with the SLAM ID
        /// without "-p" and the Live status, so that the live row can be written again.
        /// </summary>
        public static SPListItem GetDummyLiveListItem(this SPListItem listItem)
        {
            var live = listItem.Versions.GetVersionFromID(listItem.GetLiveVersionId());
            var dummy = listItem.ParentList.Items.Add();

            foreach (SPField field in listItem.Fields)
            {
                try
                {
                    if (field.InternalName != "ID")
                    {
                        dummy[field.InternalName] = live == null ? listItem[field.InternalName] : live[field.InternalName];
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            dummy["SLAM ID"] = Convert.ToString(listItem.GetUniqueId()).Replace("-p", "");
            dummy[ContentItemFieldIdentifier.PublishingStatusDisplayName] = ContentItemStatus.Live.Name;
            dummyItems.Add(dummy, listItem);
            return dummy;
        }
    }
}
