/*
 * Exports a SharePoint web tree into Migratable* objects and imports such a tree into a site
 * collection. Export walks a web and, optionally, its subsites, collecting site columns, content
 * types, lists with their views, fields and items, quick launch nodes, properties and feature ids;
 * document bytes are written to fileDirectory\Documents\<FileId>\<name>. Import runs in a fixed
 * order of phases: create sites, create lists, build an old-to-new GUID map, then site columns,
 * content types, optional SLAM activation, full list setup, list items, quick launch, properties
 * and features. Each phase recurses over subsites, mapping exported URLs onto the target URL. The
 * GUID map idLookup is shared across phases. It is used to rewrite GUID text in field schemas and
 * item values, while per-list item id maps remap lookup values.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using SlamCms.Common;
using Slam;
using Slam.SharePoint;
using Slam.Events;
using Slam.Activation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using ContentTypeList = Microsoft.SharePoint.SPContentTypeCollection;
using System.IO;

namespace SlamCms.SharePoint.Migration
{
    /// <summary>
    /// Provides extensions to SharePoint for server side migration.
    /// </summary>
    public static class MigrationExtensions
    {
        #region Private Methods

        /// <summary>
        /// Exports every content type in the collection except built-in and sealed ones, each with
        /// the given scope. When a site is passed in, a content type whose parent scope is that
        /// site's URL, and not the scope being exported, is also appended to site.ContentTypes, so
        /// it is exported at site level as well.
        /// </summary>
        private static MigratableContentTypeList Export(this ContentTypeList contentTypes, string scope, MigratableSite site)
        {
            var siteContentTypes = new MigratableContentTypeList();
            foreach (SPContentType contentType in contentTypes)
            {
                // SPBuiltInContentTypeId.Contains tests the id against SharePoint's built-in
                // content type ids, so only custom types get through, and only if they are not
                // sealed.
                if (SPBuiltInContentTypeId.Contains(contentType.Id) == false
                    && contentType.Sealed == false)
                {
                    var localContentType = contentType.Export(scope, site);
                    siteContentTypes.Add(localContentType);

                    // The comparison uses the ParentScope computed by the single-type Export
                    // below, which may already have been replaced by site.Url there.
                    if (site != null && localContentType.ParentScope != scope && localContentType.ParentScope == site.Url)
                        site.ContentTypes.Add(localContentType);
                }
            }
            return siteContentTypes;
        }

        /// <summary>
        /// Builds one MigratableContentType with its name, group, scope, parent name and parent
        /// scope, plus one field link per field. Parent scope and field source site are
        /// collection-relative paths, so the import can resolve them with AllWebs.
        /// </summary>
        private static MigratableContentType Export(this SPContentType contentType, string scope, MigratableSite site)
        {
            //***NOTE*** Relies on i.SPContentType.Scope including server-relative path to 
            //subsite in which export's being run in contrast to SPWeb.ServerRelativeUrl
            //to get page-relative path
            var iContentType = new MigratableContentType();

            iContentType.Name = contentType.Name;
            iContentType.Group = contentType.Group;
            iContentType.Scope = scope;

            if (contentType.Parent != null)
            {
                iContentType.ParentName = contentType.Parent.Name;
                // Cuts the site collection's server-relative URL off the parent's scope. For a
                // collection at "/" and a parent scope of "/sub", one character is removed, giving
                // "sub". For a collection at "/sites/a" and a parent scope of "/sites/a/sub", the
                // result is "/sub", with the slash kept.
                var parentScope = contentType.Parent.Scope.Substring(contentType.ParentWeb.Site.ServerRelativeUrl.Length);

                // When GetSite finds no site for the parent scope in the exported tree, the parent
                // scope is set to the exporting site's URL. The import then looks for the parent
                // content type there.
                if (site != null)
                {
                    var iSite = site.GetSite(parentScope);
                    if (iSite == null)
                        parentScope = site.Url;
                }

                iContentType.ParentScope = parentScope;
            }

            // Every field of the content type becomes a link, including inherited ones.
            // AddFieldLink on import resolves each link by StaticName, either against a source
            // web's fields or against the parent list's fields.
            foreach (SPField field in contentType.Fields)
            {
                var iFieldLink = new MigratableFieldLink();
                iFieldLink.Title = field.Title;
                iFieldLink.StaticName = field.StaticName;
                // Empty for list fields, for built-in columns and for fields without a GUID source
                // id. A non-empty value is the collection-relative URL of the web that owns the
                // site column.
                iFieldLink.SourceSite = GetSourceSiteUrl(field, contentType.ParentWeb.Site);
                // SourceList is filled only for a list content type whose field's SourceId is the
                // string "{" + list ID + "}", which marks a list-only column; otherwise it is "".
                // AddFieldLink uses a non-empty value to look the field up in the parent list.
                iFieldLink.SourceList = contentType.ParentList == null ? "" :
                    "{" + contentType.ParentList.ID + "}" == field.SourceId ? contentType.ParentList.Title : "";    

                iContentType.FieldLinks.Add(iFieldLink);
            }

            return iContentType;
        }

        /// <summary>
        /// Exports a field using source url.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="sourceUrl"></param>
        /// <returns></returns>
        public static MigratableField Export(this SPField field, string sourceUrl)
        {
            // LookupList comes from GetLookupListId: the lookup target list GUID without braces,
            // or an empty string for non-lookup fields. Import takes the target list from the
            // schema XML, which is stored unchanged in SchemaXml.
            var iField = new MigratableField()
            {
                Title = field.Title,
                StaticName = field.StaticName,
                Source = sourceUrl,
                Group = field.Group,
                SchemaXml = field.SchemaXml,
                LookupList = GetLookupListId(field)
            };

            return iField;
        }

        /// <summary>
        /// Determines if a site column is modified from SharePoint's installed ones.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static bool IsModified(this SPField field)
        {
            // Parses the full schema XML, so malformed SchemaXml throws. The result is true only
            // when the schema carries a Version attribute and the field belongs to a list; a
            // site-level field (ParentList null) always gives false.
            XElement schemaXml = XElement.Parse(field.SchemaXml);
            return schemaXml.Attribute("Version") != null && field.ParentList != null;
        }

        /// <summary>
        /// Exports a field using the source url of the parent field.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static MigratableField Export(this SPField field)
        {
            // Unlike the overload with a source URL, this one leaves LookupList unset, and Source
            // is set only for list fields.
            var iField = new MigratableField();
            iField.Title = field.Title;
            iField.StaticName = field.StaticName;

            // Source becomes the list root folder's server-relative URL; for a site field it keeps
            // whatever default MigratableField gives it.
            if(field.ParentList != null) 
                iField.Source = field.ParentList.RootFolder.ServerRelativeUrl;
                
            iField.Group = field.Group;
            iField.SchemaXml = field.SchemaXml;

            return iField;
        }

        /// <summary>
        /// Decides whether a field is a lookup without casting to a field type. Any field type
        /// exposing a string property named LookupList whose value is a GUID counts. A missing or
        /// non-string property, or an empty value, gives false.
        /// </summary>
        private static bool IsLookup(this SPField field)
        {
            bool bIsLookup = false;

            // TypeDescriptor finds the property by name at run time; the second argument makes the
            // name match case-sensitive.
            PropertyDescriptor lookupListProp = TypeDescriptor.GetProperties(field).Find("LookupList", false);
            if (lookupListProp != null && lookupListProp.PropertyType == typeof(String))
            {
                string lookupList = Convert.ToString(lookupListProp.GetValue(field));
                if (!lookupList.IsNullOrEmpty())
                {
                    bIsLookup = lookupList.IsGuid();
                }
            }

            return bIsLookup;
        }

        /// <summary>
        /// Reads the same LookupList property as IsLookup and returns the GUID with surrounding
        /// braces removed, or String.Empty when the property is missing, empty or not a GUID.
        /// ImportListListItems passes the result straight to new Guid, which is safe there only
        /// because it first checks IsLookup.
        /// </summary>
        private static string GetLookupListId(this SPField field)
        {
            string sId = String.Empty;

            PropertyDescriptor lookupListProp = TypeDescriptor.GetProperties(field).Find("LookupList", false);
            if (lookupListProp != null && lookupListProp.PropertyType == typeof(String))
            {
                string lookupList = Convert.ToString(lookupListProp.GetValue(field));
                // A value such as "{<guid>}" loses its leading and trailing braces; a bare GUID
                // passes through unchanged.
                if (!lookupList.IsNullOrEmpty() && lookupList.IsGuid())
                {
                    //remove {}
                    var temp = lookupList.TrimStart('{');
                    sId = temp.TrimEnd('}');
                }
            }
            return sId;
        }

        /// <summary>
        /// Exports list settings, content types, non-system fields, visible views and, when
        /// includeContent is set, all items. The site argument receives any content types and
        /// fields that the list pulls up to site level.
        /// </summary>
        private static MigratableList Export(this SPList list, MigratableSite site, string fileDirectory, bool includeContent)
        {
            var spSite = list.ParentWeb.Site;
            var iList = new MigratableList();
            iList.Id = list.ID.ToString();
            iList.Title = list.Title;
            iList.Description = list.Description;
            iList.EnableVersioning = list.EnableVersioning;
            iList.EnableModeration = list.EnableModeration;
            iList.ContentTypesEnabled = list.ContentTypesEnabled;
            iList.OnQuickLaunch = list.OnQuickLaunch;
            // The template id is stored as an int and cast back to SPListTemplateType when
            // ImportLists creates the list.
            iList.ListTemplateId = (int)list.BaseTemplate;

            // The scope passed down is the list root folder path minus the collection prefix. With
            // content types turned off, only the first content type is exported, and only when it
            // is not a built-in one.
            if (iList.ContentTypesEnabled)
                iList.ContentTypes = Export(list.ContentTypes,
                    list.RootFolder.ServerRelativeUrl.Substring(spSite.ServerRelativeUrl.Length),
                    site);
            else if (SPBuiltInContentTypeId.Contains(list.ContentTypes[0].Id) == false)
                iList.ContentTypes.Add(Export(list.ContentTypes[0],
                    list.RootFolder.ServerRelativeUrl.Substring(spSite.ServerRelativeUrl.Length),
                    site));
            
            foreach (SPField item in list.Fields)
            {
                // Leaves out sealed and read-only fields and fields that IsSiteColumn reports as
                // site columns of this collection, so mostly list-level columns remain.
                if (item.Sealed == false && item.ReadOnlyField == false
                    && IsSiteColumn(item, spSite) == false)
                {
                    //ignore system/built-in fields of list

                    var sourceUrl = GetSourceSiteUrl(item, list.ParentWeb.Site);                        

                    if (IsSiteColumn(item, list.ParentWeb.Site) == false)
                        //only include site columns not local to a list (e.g., list with different field with same name)
                        iList.Fields.Add(Export(item, sourceUrl));
                    else
                    {
                        //letting source site core column export it; might be modified though
                        var iSite = site.GetSite(sourceUrl);
                        if (iSite == null)
                            site.Fields.Add(Export(item, site.Url));
                    }
                }
            }
            
            // Only views that are not hidden are exported; see the SPViewCollection overload.
            iList.Views = Export(list.Views);

            // Without content, ListItems keeps its default value and no files are written to
            // fileDirectory.
            if(includeContent)
                iList.ListItems = Export(list.Items, fileDirectory);

            return iList;
        }

        /// <summary>
        /// Turns list contents into Migratable*ListItem objects. Document and picture libraries
        /// yield folder entries first and then one document entry per file, with the file bytes
        /// written to disk; other lists yield plain items. Each entry keeps the list-relative id,
        /// the SLAM ID when the list has that field, and the values of editable fields keyed by
        /// static name.
        /// </summary>
        private static List<MigratableListItem> Export(this SPListItemCollection listItems, string fileDirectory)
        {
            var iListItems = new List<MigratableListItem>();
            var list = listItems.List;

            // The presence check uses the field's static name, while values are read through the
            // display name "SLAM ID".
            var hasSlamId = list.Fields.ContainsFieldWithStaticName("SLAM_x0020_ID");
            
            // Only these two library templates export folders and files. Every other template
            // takes the plain-item branch, so its folders are not exported.
            if (list.BaseTemplate == SPListTemplateType.DocumentLibrary || list.BaseTemplate == SPListTemplateType.PictureLibrary)
            {
                // Folders come before documents in the result, so on import the folder items are
                // processed before any file in list order.
                foreach (SPListItem item in list.Folders)
                {
                    var iListItem = new MigratableFolderListItem();
                    iListItem.ListRelativeId = item.ID;

                    if (hasSlamId)
                        iListItem.SlamId = Convert.ToString(item["SLAM ID"]);
                   
                    iListItem.Url = item.Url;

                    foreach (SPField field in item.Fields)
                    {
                        // Keeps writable, hideable, non-computed fields whose static name does not
                        // start with an underscore. ContentType is always kept, because import
                        // reads it to set ContentTypeId before the other values.
                        if ((field.ReadOnlyField == false && field.CanToggleHidden && field.Type != SPFieldType.Computed 
                            && field.StaticName.StartsWith("_") == false) || field.StaticName == "ContentType")
                        {
                            // Any exception from reading the value or adding it to FieldValues
                            // drops just that field, and the item is still exported.
                            try
                            {
                                iListItem.FieldValues.Add(field.StaticName, item[field.Id]);
                            }
                            catch { }
                        }
                    }

                    iListItems.Add(iListItem);
                }

                // list.Items here holds the files of the library, not the folders, which were
                // handled in the loop above.
                foreach (SPListItem item in list.Items)
                {
                    var iListItem = new MigratableDocumentListItem();
                    iListItem.ListRelativeId = item.ID;

                    if (hasSlamId)
                        iListItem.SlamId = Convert.ToString(item["SLAM ID"]);
                    
                    iListItem.Url = item.Url;
                    iListItem.FileId = item.UniqueId.ToString();

                    foreach (SPField field in item.Fields)
                    {
                        if ((field.ReadOnlyField == false && field.CanToggleHidden && field.Type != SPFieldType.Computed 
                            && field.StaticName.StartsWith("_") == false) || field.StaticName == "ContentType")
                        {
                            try
                            {
                                iListItem.FieldValues.Add(field.StaticName, item[field.Id]);
                            }
                            catch { }
                        }
                        
                    }

                    iListItems.Add(iListItem);

                    //***NOTE*** Clearing existing files currently only relevant/supported for custom export/import, so providing
                    //no support for custom export/import clear
                    Directory.CreateDirectory(Path.Combine(fileDirectory, @"Documents\" + iListItem.FileId));

                    var document = item.File.OpenBinary();

                    // File.Create overwrites an existing file at the same path, so exporting again
                    // into the same directory replaces earlier copies.
                    using (var fs = File.Create(Path.Combine(fileDirectory, @"Documents\" + iListItem.FileId + @"\" + item.File.Name)))
                    {
                        fs.Write(document, 0, document.Length);
                    }
                }
            }
            else
            {
                // Plain lists store no Url or FileId, so import always matches such items by SLAM
                // ID or creates new ones.
                foreach (SPListItem item in list.Items)
                {
                    var iListItem = new MigratableListItem();
                    iListItem.ListRelativeId = item.ID;

                    if (hasSlamId)
                        iListItem.SlamId = Convert.ToString(item["SLAM ID"]);

                    foreach (SPField field in item.Fields)
                    {
                        if ((field.ReadOnlyField == false && field.CanToggleHidden && field.Type != SPFieldType.Computed 
                            && field.StaticName.StartsWith("_") == false) || field.StaticName == "ContentType")
                        {
                            try
                            {
                                iListItem.FieldValues.Add(field.StaticName, item[field.Id]);
                            }
                            catch { }
                        }
                        
                    }

                    iListItems.Add(iListItem);
                }
            }

            return iListItems;
        }

        /// <summary>
        /// Exports every view that is not hidden, with its display title, URL file name, field
        /// list, CAML query, paging, row limit and default flag.
        /// </summary>
        private static List<MigratableView> Export(this SPViewCollection views)
        {
            var iViews = new List<MigratableView>();

            foreach (SPView view in views)
            {
                if (!view.Hidden)
                {
                    var iView = new MigratableView();
                    iView.Name = view.Title;
                    // Keeps only the text after the last '/', e.g. "Lists/Tasks/AllItems.aspx"
                    // becomes "AllItems.aspx"; AddView later strips ".aspx" to get the view's URL
                    // name.
                    iView.UrlName = view.Url.Substring(view.Url.LastIndexOf('/') + 1);
                    // Field names are joined with ';' and AddView splits them on the same
                    // character, so a field name containing ';' would not come back intact.
                    iView.ViewFields = string.Join(";", (view.ViewFields.ToStringCollection()).Cast<string>().ToArray());
                    iView.Query = view.Query;
                    iView.Paged = view.Paged;
                    iView.RowLimit = view.RowLimit;
                    iView.Default = view.DefaultView;

                    iViews.Add(iView);
                }

            }
            return iViews;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Exports a migratable site.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="fileDirectory"></param>
        /// <returns></returns>
        public static MigratableSite Export(this SPWeb site, string fileDirectory)
        {
            // Shortest overload: exports subsites and content.
            return Export(site, fileDirectory, true);
        }

        /// <summary>
        /// Exports a migratable site with the ability to exclude the entire site hierarchy.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="fileDirectory"></param>
        /// <param name="includeSubsites"></param>
        /// <returns></returns>
        public static MigratableSite Export(this SPWeb site, string fileDirectory, bool includeSubsites)
        {
            // Keeps content export on; only subsites can be left out here.
            return Export(site, fileDirectory, includeSubsites, true);
        }

        public static MigratableSite Export(this SPWeb site, string fileDirectory, bool includeSubsites, bool includeContent)
        {
            // A null parent marks this site as the top of the exported tree.
            return Export(site, fileDirectory, includeSubsites, includeContent, null);
        }

        /// <summary>
        /// Exports a migratable site with the ability to exclude the entire site hierarchy.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public static MigratableSite Export(this SPWeb site, string fileDirectory, bool includeSubsites, bool includeContent, MigratableSite parentSite)
        {
            // Builds the MigratableSite for one web and, when includeSubsites is set, recurses
            // into each child with this site as its parent. Fields, content types and lists are
            // exported in that order, so list export can append site-level fields and content
            // types to iSite.
            var iSite = new MigratableSite();

            iSite.Id = site.ID.ToString();
            iSite.Title = site.Title;
            iSite.Description = site.Description;
            //trimming server-relative url by size of site collection url to get path relative to site collection
            //which is the needed by SPSite.OpenWeb to address sites
            iSite.Url = site.ServerRelativeUrl.Substring(site.Site.ServerRelativeUrl.Length).TrimStart('/');
            // Stored as "<template>#<id>", e.g. "STS" and 0 give "STS#0"; ImportSites hands this
            // string to AllWebs.Add.
            iSite.Template = site.WebTemplate + "#" + site.WebTemplateId;
            iSite.Language = site.Language;
            iSite.UseSharedNavigation = site.Navigation.UseShared;
            // The parent link lets the list export query the exported tree through GetSite.
            iSite.ParentSite = parentSite;

            // LinkInTopNavigationBar below is true when no node in the relevant top bar has this
            // URL or the URL plus "/default.aspx". With shared navigation the parent's bar is
            // searched, otherwise the web's own bar.
            string defaultUrl = site.ServerRelativeUrl;

            //handling scenario where site's in top's nav vs having a parent's link do to it
            iSite.LinkInTopNavigationBar = site.Navigation.UseShared ? //if true, its nav is linked
                site.ParentWeb.Navigation.TopNavigationBar.Cast<SPNavigationNode>().Where(n =>
                    n.Url == defaultUrl || n.Url == defaultUrl.TrimEnd('/') + "/default.aspx").FirstOrDefault() == null :
                     //if false, then its using own nav
                        site.Navigation.TopNavigationBar.Cast<SPNavigationNode>().Where(n =>
                    n.Url == defaultUrl || n.Url == defaultUrl.TrimEnd('/') + "/default.aspx").FirstOrDefault() == null;
            
            // Site field selection: a column whose SourceId lacks DefaultFieldSourceId is exported
            // once per static name. A column whose SourceId contains it is exported only when its
            // schema has a Version attribute. Because && binds tighter than ||, that second case
            // skips the duplicate check.
            foreach (SPField field in site.Fields)
            {
                if (field.Sealed == false && field.Hidden == false)
                {
                    var iSchemaXml = XElement.Parse(field.SchemaXml);
                    // The schema is parsed before this test, so a field with malformed SchemaXml
                    // throws even if it would not be exported.
                    if (iSite.Fields.Any(fi => fi.StaticName == field.StaticName) == false && field.SourceId.Contains(DefaultFieldSourceId) == false
                        || field.SourceId.Contains(DefaultFieldSourceId) && iSchemaXml.Attribute("Version") != null)
                    {
                        iSite.Fields.Add(Export(field, iSite.Url));
                    }
                }
            }

            // Passing a null site means site-level content types are only collected here, never
            // re-added through the list branch of the collection export.
            iSite.ContentTypes = Export(site.ContentTypes, iSite.Url, null);

            foreach (SPList item in site.Lists)
            {
                // Only document libraries, picture libraries, generic lists and event lists are
                // exported; hidden lists and lists marked RootWebOnly are skipped.
                if (item.BaseTemplate == SPListTemplateType.DocumentLibrary || item.BaseTemplate == SPListTemplateType.PictureLibrary
                    || item.BaseTemplate == SPListTemplateType.GenericList || item.BaseTemplate == SPListTemplateType.Events)
                {
                    //ignore system/built-in lists
                    if (item.Hidden == false && item.RootWebOnly == false)
                        iSite.Lists.Add(Export(item, iSite, fileDirectory, includeContent));
                }
            }

            // With quick launch turned off, QuickLaunchItems keeps its default and
            // ImportQuicklaunches finds nothing to add.
            if (site.QuickLaunchEnabled)
            {
                iSite.QuickLaunchItems = Export(site.Navigation.QuickLaunch);
                // Quick launch URLs, children's too, are stored relative to the collection path,
                // and import puts the target collection's path back on.
                Action<List<MigratableQuickLaunchItem>> cut = null;
                // cut is declared null first so the lambda can call itself on Children. Example:
                // with the collection at "/sites/a", "/sites/a/team/Lists/X" becomes
                // "/team/Lists/X".
                cut = items => items.ForEach(i => { i.Url = i.Url.Substring(site.Site.ServerRelativeUrl.Length); cut(i.Children); });
                cut(iSite.QuickLaunchItems);
            }

            // Every property bag entry is copied except keys starting with "vti_"; values keep
            // their type here and are turned into strings on import.
            foreach (System.Collections.DictionaryEntry property in site.Properties)
            {
                if (!property.Key.ToString().StartsWith("vti_"))
                    iSite.Properties.Add(property.Key.ToString(), property.Value);
            }

            // Only the feature definition id is kept; features without a definition or with a
            // hidden definition are skipped, and ImportSiteFeatures adds them back by id.
            foreach (SPFeature feature in site.Features.Where(f => f != null && f.Definition != null && f.Definition.Hidden == false))
            {
                var iFeature = new MigratableFeature();
                iFeature.Id = feature.DefinitionId.ToString();
                iSite.Features.Add(iFeature);
            }

            // The same flags are passed to every level, so includeContent applies to the whole
            // tree.
            if (includeSubsites)
            {
                foreach (SPWeb subsite in site.Webs)
                {
                    iSite.Sites.Add(Export(subsite, fileDirectory, includeSubsites, includeContent, iSite));
                    // Webs obtained from SPWeb.Webs must be disposed by the caller; disposing
                    // right after its export keeps only one subsite web open at each level.
                    subsite.Dispose();
                }
            }


            return iSite;
        }

        /// <summary>
        /// Recursively copies title and URL of each quick launch node and its children; the URLs
        /// are made collection-relative by the caller.
        /// </summary>
        private static List<MigratableQuickLaunchItem> Export(this SPNavigationNodeCollection quickLaunch)
        {
            var quickLaunchItems = new List<MigratableQuickLaunchItem>();

            foreach (SPNavigationNode node in quickLaunch)
            {
                var quickLaunchItem = new MigratableQuickLaunchItem();
                quickLaunchItem.Title = node.Title;
                quickLaunchItem.Url = node.Url;
                // Recursion ends at nodes whose Children collection is empty.
                quickLaunchItem.Children = Export(node.Children);

                quickLaunchItems.Add(quickLaunchItem);
            }

            return quickLaunchItems;
        }

        #region Importing

        /// <summary>
        /// Returns the collection-relative URL of the web that owns a site column, found by
        /// treating SourceId as that web's ID. Built-in columns, list fields and source ids that
        /// are not GUIDs give "". Example: a web at "/sites/a/team" in the collection "/sites/a"
        /// gives "team".
        /// </summary>
        private static string GetSourceSiteUrl(this SPField field, SPSite siteCollection)
        {
            var url = "";

            // built-in site columns are modified thus removed source id and pointed to siteCollection RootWeb's id
            if (field.SourceId.IsNullOrEmpty() == false && field.SourceId.IsGuid()
                && field.SourceId.Contains(DefaultFieldSourceId) == false
                && field.ParentList == null)
            {
                // AllWebs[Guid] opens a new SPWeb, so the using block disposes it once the URL has
                // been read.
                var uniqueId = new Guid(field.SourceId);
                using (var web = siteCollection.AllWebs[uniqueId])
                {
                    url = web.ServerRelativeUrl.Substring(siteCollection.ServerRelativeUrl.Length).TrimStart('/');
                }
            }

            return url;
        }

        /// <summary>
        /// Uses the same source-id tests as GetSourceSiteUrl. List fields, built-in columns and
        /// fields without a GUID SourceId give false.
        /// </summary>
        private static bool IsSiteColumn(this SPField field, SPSite siteCollection)
        {
            bool bIsSiteColumn = false;

            // built-in site columns are modified thus removed source id and pointed to siteCollection RootWeb's id
            if (field.SourceId.IsNullOrEmpty() == false && field.SourceId.IsGuid()
                && field.SourceId.Contains(DefaultFieldSourceId) == false
                && field.ParentList == null)
            {
                var uniqueId = new Guid(field.SourceId);
                using (var web = siteCollection.AllWebs[uniqueId])
                {
                    // This branch is reached only when ParentList is null, and IsModified returns
                    // false for such fields, so the result here is true whenever the source-id
                    // tests pass.
                    bIsSiteColumn = field.IsModified() == false;    
                }
                    
            }

            return bIsSiteColumn;
        }


        /// <summary>
        /// Imports one or more sites.
        /// </summary>
        /// <param name="siteCollection"></param>
        /// <param name="siteUrl"></param>
        /// <param name="importSite"></param>
        public static void Import(this SPSite siteCollection, string siteUrl, MigratableSite importSite)
        {
            // Imports with an empty file directory, SLAM activation off and no logging.
            Import(siteCollection, siteUrl, importSite, "");
        }

        /// <summary>
        /// Creates the web at siteUrl when the collection has no web by that name, then recurses
        /// into child sites. It returns a map from each exported site id to the id of the web
        /// created for it; webs that already existed get no entry. Navigation links are added to
        /// the web with id parentWebId.
        /// </summary>
        static Dictionary<Guid, Guid> ImportSites(this SPSite siteCollection, Guid parentWebId, string siteUrl, MigratableSite importSite)
        {
            var idLookup = new Dictionary<Guid, Guid>();

            // new Guid throws a FormatException when importSite.Id is not a GUID string.
            var iSiteId = new Guid(importSite.Id);
            using (SPWeb parentWeb = siteCollection.AllWebs[parentWebId])
            {
                if (siteCollection.AllWebs.Names.Contains(siteUrl) == false && idLookup.ContainsKey(iSiteId) == false)
                {
                    // The last argument of AllWebs.Add sets whether the new web is created from an
                    // existing web template; here it is false. UseUniquePermissions comes from the
                    // import object.
                    using (var createdWeb = siteCollection.AllWebs.Add(siteUrl, importSite.Title, importSite.Description, importSite.Language, importSite.Template,
                        importSite.UseUniquePermissions, false))
                    {
                        createdWeb.Navigation.UseShared = importSite.UseSharedNavigation;
                        string defaultUrl = createdWeb.ServerRelativeUrl;

                        // With shared navigation the link goes into the parent's top bar; with its
                        // own navigation, into the new web's bar. Either way a node with the same
                        // URL already present prevents a duplicate.
                        if (importSite.LinkInTopNavigationBar && importSite.UseSharedNavigation)
                        {
                            if (parentWeb.Navigation.TopNavigationBar.Cast<SPNavigationNode>()
                                .Where(n => n.Url == defaultUrl).FirstOrDefault() == null)
                                parentWeb.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode(createdWeb.Title, defaultUrl));
                        }

                        if (importSite.LinkInTopNavigationBar && importSite.UseSharedNavigation == false)
                        {
                            if (createdWeb.Navigation.TopNavigationBar.Cast<SPNavigationNode>()
                                .Where(n => n.Url == defaultUrl).FirstOrDefault() == null)
                                createdWeb.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode(createdWeb.Title, defaultUrl));
                        }

                        var iNavNode = new SPNavigationNode(importSite.Title, defaultUrl);

                        // The quick launch node is added only under a parent heading titled
                        // exactly "Sites"; without that heading the new web gets no quick launch
                        // entry.
                        foreach (SPNavigationNode node in parentWeb.Navigation.QuickLaunch)
                        {
                            if (node.Title == "Sites")
                            {
                                node.Children.AddAsLast(iNavNode);
                                break;
                            }
                        }

                        // Records the mapping from exported site id to new web id, later used to
                        // rewrite site GUIDs in field schemas and values.
                        idLookup.Add(iSiteId, createdWeb.ID);

                        parentWeb.Update();
                    }
                }

                foreach (var childSite in importSite.Sites)
                {
                    // Maps the child's exported URL onto the target location: with the exported
                    // parent at "team", a target of "newteam" and a child at "team/sub", the child
                    // goes to "newteam/sub". A root parent with an empty Url leaves child URLs
                    // unchanged.
                    string childSiteUrl = importSite.Url.IsNullOrEmpty() ? childSite.Url : childSite.Url.Replace(importSite.Url, siteUrl);
                    // The same parentWeb.ID is passed at every depth, so navigation entries for
                    // all descendants are added to that one web; child entries that are already
                    // present are not replaced.
                    foreach (var lookup in ImportSites(siteCollection, parentWeb.ID, childSiteUrl, childSite))
                    {
                        if (idLookup.ContainsKey(lookup.Key) == false)
                            idLookup.Add(lookup.Key, lookup.Value);
                    }
                }
            }

            return idLookup;
        }

        /// <summary>
        /// Adds missing site columns to each web in the tree and updates those whose import copy
        /// differs, rewriting exported site and list GUIDs to the new ones. It must run after
        /// ImportSites and the first ImportLists pass, because lookup columns refer to lists that
        /// must already exist.
        /// </summary>
        static void ImportSiteColumns(this SPSite siteCollection, string siteUrl, MigratableSite importSite, Dictionary<Guid, Guid> idLookup)
        {
            // A new SPSite is opened from the collection ID at each recursion level and disposed
            // when that level finishes.
            using (var contextSite = new SPSite(siteCollection.ID))
            {
                var id = new Guid(importSite.Id);
                using (var web = contextSite.AllWebs[siteUrl])
                {
                    // AllowUnsafeUpdates lets the schema changes go through without the form
                    // digest that a web request would need.
                    web.AllowUnsafeUpdates = true;

                    foreach (MigratableField importField in importSite.Fields)
                    {
                        // Columns are matched by static name, so a web column with the same static
                        // name is treated as the same column.
                        var field = web.Fields.Cast<SPField>().Where(o => o.StaticName.Equals(importField.StaticName)).FirstOrDefault();

                        if (field == null)
                        {
                            // Before adding, the ID, Version and SourceID attributes are removed,
                            // so SharePoint assigns a new id and treats the column as new.
                            // DisplayName, StaticName and Group are overwritten only where those
                            // attributes exist.
                            var fieldXml = XElement.Parse(importField.SchemaXml);

                            if (fieldXml.Attribute("ID") != null)
                                fieldXml.Attribute("ID").Remove();
                            if (fieldXml.Attribute("DisplayName") != null)
                                fieldXml.Attribute("DisplayName").Value = importField.Title;
                            if (fieldXml.Attribute("StaticName") != null)
                                fieldXml.Attribute("StaticName").Value = importField.StaticName;
                            if (fieldXml.Attribute("Group") != null)
                                fieldXml.Attribute("Group").Value = importField.Group;
                            if (fieldXml.Attribute("Version") != null)
                                fieldXml.Attribute("Version").Remove();

                            if (fieldXml.Attribute("SourceID") != null)
                                fieldXml.Attribute("SourceID").Remove();

                            // Each old GUID is replaced case-insensitively in the XML text, e.g. a
                            // lookup column's List attribute pointing at an exported list id is
                            // moved to the new list's id. GUID text has no regex metacharacters,
                            // so it matches literally.
                            var sFieldXml = fieldXml.ToString();

                            foreach (var indice in idLookup)
                            {
                                sFieldXml = Regex.Replace(sFieldXml, (indice.Key).ToString(), (indice.Value).ToString(), RegexOptions.IgnoreCase);
                            }

                            // AddToNoContentType adds the column to the web's field collection
                            // without linking it to any content type; content types are linked
                            // later by ImportSiteContentTypes.
                            web.Fields.AddFieldAsXml(sFieldXml, false, SPAddFieldOptions.AddToNoContentType); //NOT able to specify list for list-specific field here!!
                        }
                        else if (importField.Equals(field) == false)
                        {
                            // For an existing column the import schema is written over the
                            // existing one, keeping the existing ID and SourceID. Both schemas
                            // must carry those two attributes, because their values are read
                            // without a null check.
                            var existingFieldXml = XElement.Parse(field.SchemaXml);
                            var importFieldXml = XElement.Parse(importField.SchemaXml);
                            // Keeping the existing ID preserves every field link and list column
                            // that already refers to this column.
                            importFieldXml.Attribute("ID").SetValue(existingFieldXml.Attribute("ID").Value);
                            importFieldXml.Attribute("SourceID").SetValue(existingFieldXml.Attribute("SourceID").Value);
                            field.SchemaXml = importFieldXml.ToString();

                            foreach (var indice in idLookup)
                            {
                                field.SchemaXml = Regex.Replace(field.SchemaXml, (indice.Key).ToString(), (indice.Value).ToString(), RegexOptions.IgnoreCase);
                            }

                            // Update(true) pushes the changed schema down to lists and content
                            // types that use the column.
                            field.Update(true); //pushDown for list-specific fields has to happen AFTER its content types are updated with that field
                        }
                    }

                    foreach (var importSubsite in importSite.Sites)
                    {
                        // Children are imported with the same URL mapping as ImportSites, so each
                        // child web must already exist.
                        var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);

                        ImportSiteColumns(contextSite, importSubsiteUrl, importSubsite, idLookup);
                    }
                }

            }
        }

        /// <summary>
        /// Updates or creates site content types in each web of the tree. The parent scopes and
        /// field source sites named by the import are first resolved to SPWeb objects in this
        /// collection. An existing unsealed type gets its group and any missing field links, a
        /// missing type is created from its parent, and a sealed one is left alone.
        /// </summary>
        static void ImportSiteContentTypes(this SPSite siteCollection, string siteUrl, MigratableSite importSite)
        {
            using (var contextSite = new SPSite(siteCollection.ID))
            {
                using (SPWeb web = contextSite.AllWebs[siteUrl])
                {
                    //get all the site urls that contain the content types, lists, and fields in this content type
                    var conentTypeDropLocation = importSite.ContentTypes.Select(o => o.ParentScope).Distinct().ToArray();
                    // Collects, per content type, the distinct source sites of its field links;
                    // the loop below flattens them into one list.
                    var fieldDropLocations = importSite.ContentTypes.Select(x => x.FieldLinks.Select(y => y.SourceSite).Distinct().ToArray()).Distinct().ToList();
                    var t = new List<string>();
                    foreach (var fieldDropLocation in fieldDropLocations)
                    {
                        t.AddRange(fieldDropLocation.Cast<string>().ToList());
                    }
                    // Parent scopes and field source sites together name every web a parent
                    // content type or field might come from; Distinct removes repeats.
                    var sourceUrls = conentTypeDropLocation.Concat(t.ToArray()).Distinct().ToArray();

                    //get all the site ids from the sot.
                    var sources = web.Site.AllWebs.Where(o => sourceUrls.Contains(o.ServerRelativeUrl.Substring(o.Site.ServerRelativeUrl.Length).TrimStart('/'))).ToList();

                    // Types are looked up by name, so a same-named type already in the web is
                    // updated rather than duplicated.
                    foreach (MigratableContentType importContentType in importSite.ContentTypes)
                    {
                        // AddContentType is called with addFieldLinks true, so inherited links are
                        // replaced by exactly the exported ones.
                        SPContentType s = web.ContentTypes[importContentType.Name];
                        if (s != null && s.Sealed == false)
                            UpdateContentType(web.ContentTypes[importContentType.Name], importContentType, sources);
                        else if (s == null)
                            AddContentType(web.ContentTypes, importContentType, sources, true);
                    }

                    foreach (var importSubsite in importSite.Sites)
                    {
                        var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);

                        ImportSiteContentTypes(contextSite, importSubsiteUrl, importSubsite);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the quick launch of each web in the tree with the exported nodes. A web is left
        /// unchanged when its quick launch is turned off or the import has no items for it.
        /// </summary>
        static void ImportQuicklaunches(this SPSite siteCollection, string siteUrl, MigratableSite importSite)
        {
            using (var contextSite = new SPSite(siteCollection.ID))
            {
                using (var web = contextSite.AllWebs[siteUrl])
                {
                    web.AllowUnsafeUpdates = true;

                    // Existing nodes are deleted from the last index down, so deleting one does
                    // not shift the indexes still to be visited.
                    if (web.QuickLaunchEnabled && importSite.QuickLaunchItems.Count > 0)
                    {
                        //clearing previous or default items
                        for (var j = web.Navigation.QuickLaunch.Count - 1; j > -1; j--)
                            web.Navigation.QuickLaunch[j].Delete();

                        // Node URLs are collection-relative; the target collection's
                        // server-relative URL is passed so ImportQuickLaunchItem can put it back
                        // in front.
                        foreach (var item in importSite.QuickLaunchItems)
                        {
                            ImportQuickLaunchItem(item, web.Navigation.QuickLaunch, siteCollection.ServerRelativeUrl);
                        }
                    }

                    foreach (var importSubsite in importSite.Sites)
                    {
                        var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);

                        ImportQuicklaunches(contextSite, importSubsiteUrl, importSubsite);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every exported property into the web's property bag, overwriting keys that
        /// already exist, then saves the bag once per web before recursing into subsites.
        /// </summary>
        static void ImportSiteProperties(this SPSite siteCollection, string siteUrl, MigratableSite importSite)
        {
            using (var contextSite = new SPSite(siteCollection.ID))
            {
                using (var web = contextSite.AllWebs[siteUrl])
                {
                    web.AllowUnsafeUpdates = true;

                    // Values are stored as strings whatever their exported type; a null value
                    // becomes an empty string through Convert.ToString.
                    foreach (KeyValuePair<string, object> property in importSite.Properties)
                    {
                        if (web.Properties.ContainsKey(property.Key))
                            web.Properties[property.Key] = Convert.ToString(property.Value);
                        else web.Properties.Add(property.Key, Convert.ToString(property.Value));
                    }
                    // Property bag changes are not saved until Properties.Update is called.
                    web.Properties.Update();

                    foreach (var importSubsite in importSite.Sites)
                    {
                        var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);

                        ImportSiteProperties(contextSite, importSubsiteUrl, importSubsite);
                    }
                }
            }
        }

        /// <summary>
        /// Activates each exported feature that is not yet active on the web, by definition id,
        /// then recurses into subsites.
        /// </summary>
        static void ImportSiteFeatures(this SPSite siteCollection, string siteUrl, MigratableSite importSite)
        {
            using (var contextSite = new SPSite(siteCollection.ID))
            {
                using (var web = contextSite.AllWebs[siteUrl])
                {
                    foreach (MigratableFeature importFeature in importSite.Features)
                    {
                        // Ids that are not GUIDs are skipped silently.
                        if (importFeature.Id.IsGuid())
                        {                            
                            Guid featureId = new Guid(importFeature.Id);

                            // Features.Add throws when the feature definition is not installed on
                            // the farm, and that exception ends the import.
                            if (web.Features.Cast<SPFeature>().Any(f => f.DefinitionId == featureId) == false)
                                web.Features.Add(featureId);
                        }
                    }

                    foreach (var importSubsite in importSite.Sites)
                    {
                        var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);

                        ImportSiteFeatures(contextSite, importSubsiteUrl, importSubsite);
                    }
                }
            }
        }

        /// <summary>
        /// Ensures every exported list exists in each web of the tree and returns a map from
        /// exported list id to new list id. With createOnly true it only creates lists and sets
        /// their basic flags. Otherwise it also syncs content types, the new-button order, fields,
        /// content type links and views; that pass must run after site columns and content types
        /// exist.
        /// </summary>
        static Dictionary<Guid, Guid> ImportLists(this SPSite siteCollection, string siteUrl, MigratableSite importSite, bool createOnly, Dictionary<Guid, Guid> idLookup)
        {
            var newLookup = new Dictionary<Guid, Guid>();
            // As in the other phases, a fresh SPSite is opened per recursion level from the
            // collection ID.
            using (var contextSite = new SPSite(siteCollection.ID))
            {
                using (var web = contextSite.AllWebs[siteUrl])
                {
                    foreach (var importList in importSite.Lists)
                    {

                        var id = new Guid(importList.Id);
                        // Lists are matched by title, so an existing list with the same title is
                        // reused whatever its template.
                        SPList list = web.Lists.Cast<SPList>().Where(o => o.Title.Equals(importList.Title)).FirstOrDefault();

                        // A new list takes the exported template id; title and description are set
                        // only at creation.
                        if (list == null)
                        {
                            var listId = web.Lists.Add(importList.Title, importList.Description, (SPListTemplateType)importList.ListTemplateId);
                            list = web.Lists[listId];
                        }

                        //assign site's list id to imported list's id for field lookups
                        if (!newLookup.ContainsKey(id))
                        {
                            // The first mapping for an exported list id wins; later duplicates are
                            // ignored.
                            newLookup.Add(id, list.ID);
                        }

                        list.OnQuickLaunch = importList.OnQuickLaunch;
                        list.EnableVersioning = importList.EnableVersioning;
                        list.EnableModeration = importList.EnableModeration;
                        list.ContentTypesEnabled = importList.ContentTypesEnabled;
                        list.Update();

                        //***NOTE*** at this point we cannot detect site columns exclusive to a site of a list via exported xml, so we cannot signal some fields are not part of list vs its site
                        //and all columns put onto the resulting, imported list; script that calls export would have to provide an option "include site columns"
                        //or similar to signal this logic to isolate site columns for a site

                        //lets get new fields
                        if (!createOnly)
                        {
                            // Content types come first so that the field pass and
                            // RemoveListExclusiveFields below see the list's final set of content
                            // types.
                            UpdateListContentTypes(list, importList.ContentTypes);
                            list.Update();

                            var rootFolder = list.RootFolder;
                            var contentTypeList = rootFolder.ContentTypeOrder;
                            // Removes every content type not named in the import from the
                            // new-button order; i-- keeps the index on the entry that moved into
                            // the removed slot. Example: [Item, Doc, X] with only Doc imported
                            // becomes [Doc, X] and then [Doc].
                            for (var i = 0; i < contentTypeList.Count; i++)
                            {
                                if (!importList.ContentTypes.Any(c => c.Name.Equals(contentTypeList[i].Name)))
                                {
                                    contentTypeList.RemoveAt(i);
                                    i--;
                                }
                            }
                            // Writing UniqueContentTypeOrder and updating the root folder is what
                            // applies the filtered order to the list.
                            rootFolder.UniqueContentTypeOrder = contentTypeList;
                            rootFolder.Update();

                            web.AllowUnsafeUpdates = true;
                            foreach (MigratableField importField in importList.Fields)
                            {
                                var field = list.Fields.Cast<SPField>().Where(o => o.StaticName.Equals(importField.StaticName)).FirstOrDefault();

                                if (field == null)
                                {
                                    // Unlike site columns, list fields keep their Version and
                                    // SourceID attributes; only ID is removed so the list assigns
                                    // a new one.
                                    var fieldXml = XElement.Parse(importField.SchemaXml);

                                    if (fieldXml.Attribute("ID") != null)
                                        fieldXml.Attribute("ID").Remove();
                                    if (fieldXml.Attribute("DisplayName") != null)
                                        fieldXml.Attribute("DisplayName").Value = importField.Title;
                                    if (fieldXml.Attribute("StaticName") != null)
                                        fieldXml.Attribute("StaticName").Value = importField.StaticName;
                                    if (fieldXml.Attribute("Group") != null)
                                        fieldXml.Attribute("Group").Value = importField.Group;

                                    var sFieldXml = fieldXml.ToString();

                                    foreach (var indice in idLookup)
                                    {
                                        sFieldXml = Regex.Replace(sFieldXml, (indice.Key).ToString(), (indice.Value).ToString(), RegexOptions.IgnoreCase);
                                    }

                                    // With content types enabled, the field is added to none of
                                    // them, and links come from the imported content types.
                                    // Otherwise it goes into the default content type so that it
                                    // shows on items.
                                    list.Fields.AddFieldAsXml(sFieldXml, false, list.ContentTypesEnabled ? SPAddFieldOptions.AddToNoContentType : 
                                        SPAddFieldOptions.AddToDefaultContentType); 
                                }
                                else if (importField.Equals(field) == false)
                                {
                                    // Same overwrite as for site columns, keeping the existing ID
                                    // and SourceID, but Update() here does not push changes down.
                                    var existingFieldXml = XElement.Parse(field.SchemaXml);
                                    var importFieldXml = XElement.Parse(importField.SchemaXml);
                                    importFieldXml.Attribute("ID").SetValue(existingFieldXml.Attribute("ID").Value);
                                    importFieldXml.Attribute("SourceID").SetValue(existingFieldXml.Attribute("SourceID").Value);
                                    field.SchemaXml = importFieldXml.ToString();

                                    
                                    foreach (var indice in idLookup)
                                    {
                                        field.SchemaXml = Regex.Replace(field.SchemaXml, (indice.Key).ToString(), (indice.Value).ToString(), RegexOptions.IgnoreCase);
                                    }

                                    // Runs once per changed field, after the GUID replacements
                                    // have been written into SchemaXml.
                                    field.Update();
                                }
                            }

                            list.Update();

                            // Runs after all fields exist, so the links it removes are the ones
                            // the new fields added to content types.
                            RemoveListExclusiveFields(list, importList.ContentTypes, importList.Fields);
                            list.Update();

                            // Views come last because they may reference fields created above.
                            UpdateViews(importList.Views, list);
                            list.Update();
                        }
                    }

                    // Child lists are merged into newLookup; an exported id already present keeps
                    // its first mapping.
                    foreach (var importSubsite in importSite.Sites)
                    {
                        var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);
                        foreach (var lookup in ImportLists(contextSite, importSubsiteUrl, importSubsite, createOnly, idLookup))
                            if (!newLookup.ContainsKey(lookup.Key))
                            {
                                newLookup.Add(lookup.Key, lookup.Value);
                            }
                    }
                }
            }
            return newLookup;
        }

        /// <summary>
        /// Overload without logging.
        /// </summary>
        static Dictionary<Guid, Dictionary<int, int>> ImportListItems(this SPSite siteCollection, string siteUrl, MigratableSite importSite, string fileDirectory,
            Dictionary<Guid, Guid> idLookup, bool slamItems)
        {
            return ImportListItems(siteCollection, siteUrl, importSite, fileDirectory, idLookup, slamItems, null);
        }

        static Dictionary<Guid, Dictionary<int, int>> ImportListItems(this SPSite siteCollection, string siteUrl, MigratableSite importSite, string fileDirectory, 
            Dictionary<Guid, Guid> idLookup, bool slamItems, Action<string> logAction)
        {
            // Imports the items of every list in the tree and returns, per new list id, a map from
            // exported list-relative item id to new item id. Lists are handled one at a time in
            // export order.
            var listItemIdLookup = new Dictionary<Guid, Dictionary<int, int>>();
            foreach (var importList in importSite.Lists)
            {
                // idFilter 0 means every item of the list is imported.
                var results = ImportListListItems(siteCollection, siteUrl, importSite, importList, fileDirectory, idLookup, 0, slamItems, logAction);
                foreach (var result in results)
                {
                    // When a list already has an entry, only item ids not yet present are added,
                    // so the first recorded new id for an item is kept.
                    if (!listItemIdLookup.ContainsKey(result.Key))
                    {
                        listItemIdLookup.Add(result.Key, result.Value);
                    }
                    else
                    {
                        foreach (var items in result.Value)
                        {
                            if (!listItemIdLookup[result.Key].ContainsKey(items.Key))
                            {
                                listItemIdLookup[result.Key].Add(items.Key, items.Value);
                            }
                        }
                    }
                }
            }
            // Subsite results are merged the same way as results for this site's own lists.
            foreach (var importSubsite in importSite.Sites)
            {
                var importSubsiteUrl = importSite.Url.IsNullOrEmpty() ? importSubsite.Url : importSubsite.Url.Replace(importSite.Url, siteUrl);

                var results = ImportListItems(siteCollection, importSubsiteUrl, importSubsite, fileDirectory, idLookup, slamItems, logAction);
                foreach (var result in results)
                {
                    if (!listItemIdLookup.ContainsKey(result.Key))
                    {
                        listItemIdLookup.Add(result.Key, result.Value);
                    }
                    else
                    {
                        foreach (var items in result.Value)
                        {
                            if (!listItemIdLookup[result.Key].ContainsKey(items.Key))
                            {
                                listItemIdLookup[result.Key].Add(items.Key, items.Value);
                            }
                        }
                    }
                }
            }

            return listItemIdLookup;
        }

        /// <summary>
        /// Overload without logging.
        /// </summary>
        static Dictionary<Guid, Dictionary<int, int>> ImportListListItems(this SPSite siteCollection, string siteUrl, MigratableSite importSite, MigratableList importList, 
            string fileDirectory, Dictionary<Guid, Guid> idLookup, int idFilter, bool slamItems)
        {
            return ImportListListItems(siteCollection, siteUrl, importSite, importList, fileDirectory, idLookup, idFilter, slamItems, null);
        }

        /// <summary>
        /// Imports the items of one list, or with idFilter &gt; 0 only the item with that
        /// list-relative id, while event handlers are turned off. Each item is matched by SLAM ID,
        /// or else created as a document, folder or plain item. Its content type and field values
        /// are then set, with lookup ids and GUIDs remapped, and the item is saved, approved when
        /// moderation is on, and optionally passed to SlamUpdate. The returned map holds exported
        /// to new item ids.
        /// </summary>
        static Dictionary<Guid, Dictionary<int, int>> ImportListListItems(this SPSite siteCollection, string siteUrl, MigratableSite importSite, MigratableList importList,
            string fileDirectory, Dictionary<Guid, Guid> idLookup, int idFilter, bool slamItems, Action<string> logAction)
        {
            // Event handlers stay off until EnableEventHandlers at the end, so saving items here
            // does not start list event receivers.
            var disableAllHandlers = new EventUtility();
            disableAllHandlers.DisableEventHandlers();

            // The map is local to this call; lookups into other lists are resolved by the
            // recursive call further down, whose results are merged in.
            var listIdLookup = new Dictionary<Guid, Dictionary<int, int>>();

            SPFile file;

            using (var contextSite = new SPSite(siteCollection.ID))
            {
                using (var web = contextSite.AllWebs[siteUrl])
                {
                    var id = new Guid(importList.Id);
                    // The list is found by title; when no list has that title, nothing is imported
                    // and the returned map is empty.
                    SPList list = web.Lists.Cast<SPList>().Where(o => o.Title.Equals(importList.Title)).FirstOrDefault();

                    if (list != null)
                    {
                        if (!listIdLookup.ContainsKey(list.ID))
                        {
                            listIdLookup.Add(list.ID, new Dictionary<int, int>());
                        }
                        if (logAction != null)
                        {
                            logAction("Importing List: " + list.Title);
                        }
                        // Same static-name test as the export; the value itself is read and
                        // written through the display name "SLAM ID".
                        var hasSlamId = list.Fields.ContainsFieldWithStaticName("SLAM_x0020_ID");
                        // SLAM updates run only when the caller asked for them and the list has an
                        // event receiver whose name starts with "SLAM".
                        slamItems = (slamItems && list.EventReceivers.Cast<SPEventReceiverDefinition>().Any(e => e.Name.StartsWith("SLAM")));

                        int i = 0;

                        // i counts every exported item, including those skipped by idFilter, so
                        // the log shows progress through the whole list.
                        foreach (var item in importList.ListItems)
                        {
                            i++;

                            if (logAction != null)
                            {
                                logAction("Importing List Item " + i + " of " + importList.ListItems.Count);
                            }

                            var newListItem = false;

                            // idFilter is positive only in the recursive call that imports a
                            // single lookup target item.
                            if (idFilter == 0 || (idFilter > 0 && item.ListRelativeId == idFilter))
                            {
                                SPListItem listItem = null;

                                // An existing item with the same SLAM ID is updated in place; any
                                // exception from the lookup is swallowed and a new item is created
                                // instead.
                                if (item.SlamId.IsNullOrEmpty() == false)
                                {
                                    try
                                    {
                                        listItem = list.GetItemBySlamId(item.SlamId);
                                    }
                                    catch { }
                                }

                                // Documents and folders are created at the path given by their
                                // exported URL; plain items, and any document or folder that could
                                // not be created, fall through to list.Items.Add below.
                                if (listItem == null)
                                {   
                                    //***NOTE*** Unlike SPData.Users we cannot create a SPListItem without an SPFolder instance. We also cannot
                                    //copy/import unique item id, so item may lose its unique properties.

                                    //***NOTE*** Right now no support to override/delete existing documents with same name to prevent unwanted file overwrite or
                                    //conflicting duplicate file name errors, though possiblely worth once more.

                                    //item does not exists, will create with right folder
                                    if (item is MigratableDocumentListItem)
                                    {
                                        //let's use the url to create a path to file
                                        var iItem = (MigratableDocumentListItem)item;
                                        // Drops the first URL segment, the library's root folder
                                        // name. For example "Shared Documents/Reports/Q1.docx"
                                        // becomes "Reports/Q1.docx", giving fileName "Q1.docx" and
                                        // folders ["Reports"].
                                        var contentUrl = iItem.Url.Substring(iItem.Url.IndexOf("/") + 1);
                                        var fileName = "";
                                        var fileSubFolders = contentUrl.Split('/');
                                        SPFolder folderCurrent = list.RootFolder;
                                        SPFolder folderPotential = list.RootFolder;

                                        // A single segment means the file sits in the root folder,
                                        // so folderCurrent stays the root folder.
                                        if (fileSubFolders.Length > 1)
                                        {
                                            fileName = fileSubFolders.Last();
                                            fileSubFolders = fileSubFolders.Take(fileSubFolders.Length - 1).ToArray();

                                            foreach (var fileSubFolder in fileSubFolders)
                                            {
                                                //insert new folder if doesn't exist, otherwise set to sub folder
                                                try
                                                {
                                                    // Folder names are matched case-insensitively; an
                                                    // exception while enumerating leaves folderCurrent
                                                    // as it was before this step.
                                                    folderCurrent = folderPotential.SubFolders.Cast<SPFolder>()
                                                        .Where(f => f.Name.Equals(fileSubFolder, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                                }

                                                catch { }

                                                // A missing folder is created under the previous
                                                // level; with moderation on, its item is approved so
                                                // the folder is not left pending.
                                                if (folderCurrent == null || !folderCurrent.Exists)
                                                {
                                                    folderCurrent = folderPotential.SubFolders.Add(fileSubFolder);

                                                    //This should have no negative or adverse effect on non-document library types, e.g, not set for other types (not sure about site page libs)
                                                    if (list.EnableModeration)
                                                    {
                                                        // The folder item is saved once before its
                                                        // moderation status is changed and saved again.
                                                        folderCurrent.Item.Update();

                                                        var folderItem = folderCurrent.Item;
                                                        folderCurrent.Item.ModerationInformation.Status = SPModerationStatusType.Approved;
                                                        folderCurrent.Item.Update();
                                                    }
                                                }

                                                folderPotential = folderCurrent;
                                            }
                                        }
                                        else
                                        {
                                            fileName = contentUrl;
                                        }

                                        // The stream opens the file the export wrote under
                                        // Documents\<FileId>\; FileMode.Open throws when that file
                                        // is missing.
                                        if (folderCurrent != null && folderCurrent.Exists)
                                        {
                                            //we always give import priority, but it isn't that crazy
                                            using (var fileStream = System.IO.File.Open(Path.Combine(fileDirectory, @"Documents\" + iItem.FileId + @"\" + fileName), 
                                                System.IO.FileMode.Open))
                                            {
                                                file = null;
                                                try
                                                {
                                                    // If the add throws, for example because a file with
                                                    // that name already exists, the existing file is
                                                    // deleted and the add is tried once more from the
                                                    // start of the same stream.
                                                    file = folderCurrent.Files.Add(fileName, fileStream);
                                                    file.Update();
                                                }
                                                catch
                                                {
                                                    folderCurrent.Files.Delete(fileName);
                                                    fileStream.Seek(0, SeekOrigin.Begin);

                                                    file = folderCurrent.Files.Add(fileName, fileStream);
                                                    file.Update();
                                                }

                                                // The new file's list item becomes the item whose
                                                // field values are set below.
                                                if (file != null)
                                                    listItem = file.Item;
                                            }
                                        }
                                    }
                                    else if (item is MigratableFolderListItem)
                                    {
                                        //let's use the url to create a path to file
                                        var iFolderItem = (MigratableFolderListItem)item;
                                        // Same path split as for documents, but the last segment
                                        // is the folder itself: "Shared Documents/A/B" gives the
                                        // parent folders ["A"] and the folder name "B".
                                        var url1 = iFolderItem.Url.Substring(iFolderItem.Url.IndexOf("/") + 1);
                                        var folderName = "";
                                        var fileSubFolders = url1.Split('/');
                                        SPFolder folderCurrent = list.RootFolder;
                                        SPFolder folderPotential = list.RootFolder;

                                        // A single segment makes the whole remaining path the
                                        // folder name, created directly under the root folder.
                                        if (fileSubFolders.Length > 1)
                                        {
                                            folderName = fileSubFolders.Last();
                                        }
                                        else
                                        {
                                            folderName = url1;
                                        }

                                        // Every segment before the last is ensured as a parent
                                        // folder, creating missing ones as for documents.
                                        if (fileSubFolders.Length > 1)
                                        {
                                            fileSubFolders = fileSubFolders.Take(fileSubFolders.Length - 1).ToArray();

                                            foreach (var fileSubFolder in fileSubFolders)
                                            {
                                                //insert new folder if doesn't exist, otherwise set to sub folder
                                                try
                                                {
                                                    folderCurrent = folderPotential.SubFolders.Cast<SPFolder>()
                                                        .Where(f => f.Name.Equals(fileSubFolder, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                                }

                                                catch { }

                                                if (folderCurrent == null || !folderCurrent.Exists)
                                                {
                                                    folderCurrent = folderPotential.SubFolders.Add(fileSubFolder);

                                                    //This should have no negative or adverse effect on non-document library types, e.g, not set for other types (not sure about site page libs)
                                                    if (list.EnableModeration)
                                                    {
                                                        folderCurrent.Item.Update();

                                                        var folderItem = folderCurrent.Item;
                                                        folderCurrent.Item.ModerationInformation.Status = SPModerationStatusType.Approved;
                                                        folderCurrent.Item.Update();
                                                    }
                                                }

                                                folderPotential = folderCurrent;
                                            }
                                        }
                                        else
                                        {
                                            // Without parent segments, the root folder is both the
                                            // parent and the starting point.
                                            folderCurrent = folderPotential;
                                        }

                                        // folderPotential is now the deepest parent; the target
                                        // folder is looked up or created inside it.
                                        if (folderPotential != null && folderPotential.Exists)
                                        {
                                            try
                                            {
                                                folderCurrent = folderPotential.SubFolders.Cast<SPFolder>()
                                                    .Where(f => f.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                            }
                                            catch { }

                                            // The folder is created only when no folder by that
                                            // name exists, so importing again reuses existing
                                            // folders.
                                            if (folderCurrent == null || !folderCurrent.Exists)
                                            {
                                                folderCurrent = folderPotential.SubFolders.Add(folderName);
                                                //This should have no negative or adverse effect on non-document library types, e.g, not set for other types (not sure about site page libs)
                                                if (list.EnableModeration)
                                                {
                                                    folderCurrent.Item.Update();

                                                    var folderItem = folderCurrent.Item;
                                                    folderCurrent.Item.ModerationInformation.Status = SPModerationStatusType.Approved;
                                                    folderCurrent.Item.Update();
                                                }
                                            }

                                            // A folder's list item carries the metadata, so the
                                            // exported field values are written to it.
                                            if (folderCurrent != null)
                                                listItem = folderCurrent.Item;
                                        }
                                    }

                                    // A new plain item gets the exported SLAM ID, or a new value
                                    // from GetUniqueId when the export had none; newListItem is
                                    // passed on to SlamUpdate.
                                    if (listItem == null)
                                    {
                                        listItem = list.Items.Add();

                                        if (hasSlamId)
                                            listItem["SLAM ID"] = item.SlamId.IsNullOrEmpty() ? (object)listItem.GetUniqueId(true, false) : item.SlamId;

                                        newListItem = true;
                                    }
                                }

                                // The content type is chosen by the exported name and set first,
                                // so the field values below apply to that type; an unknown name
                                // leaves the default content type.
                                if (item.FieldValues.ContainsKey("ContentType") && list.ContentTypes[item.FieldValues["ContentType"].ToString()] != null)
                                    listItem["ContentTypeId"] = list.ContentTypes[item.FieldValues["ContentType"].ToString()].Id;

                                // Values are matched to list fields by static name; values with no
                                // matching field are skipped.
                                foreach (var fieldValue in item.FieldValues)
                                {
                                    var listField = list.Fields.Cast<SPField>()
                                        .Where(f => f.StaticName.Equals(fieldValue.Key)).FirstOrDefault();

                                    if (listField != null)
                                    {
                                        object o = fieldValue.Value;
                                        // Lookup values are rewritten from exported item ids to
                                        // new item ids. The raw value is parsed as a lookup value
                                        // collection, e.g. "3;#Title" for one entry; each entry
                                        // that can be mapped keeps its display text and gets the
                                        // new id.
                                        if (o != null && o.ToString().IsNullOrEmpty() == false && IsLookup(listField))
                                        {
                                            /***
                                             * Development note: 
                                             * 
                                             * This need to find listitem(s) in new site using old ID and return new ID.
                                             * 
                                             * Both the collection of field's ID and the new ID should be accessible through the core ListInfo import object. We'll just loop through the collection since it'll 
                                             * probably be rare to have more than one update on a listIterm.
                                             * 
                                             */
                                            var collection = new SPFieldLookupValueCollection(o.ToString());
                                            var resultCollection = new SPFieldLookupValueCollection();

                                            // After ImportLists has rewritten the schema, this id
                                            // is already the new id of the target list, which is
                                            // why listIdLookup, keyed by new list ids, can be
                                            // checked for it.
                                            var lookupListId = new Guid(listField.GetLookupListId());

                                            // Remapping happens only when listIdLookup already has
                                            // an entry for the target list; at the start of a call
                                            // that is only the list being imported. Otherwise the
                                            // value is kept as read and only the GUID replacement
                                            // below applies.
                                            if (lookupListId != Guid.Empty && listIdLookup.ContainsKey(lookupListId))
                                            {
                                                foreach (SPFieldLookupValue ocollection in collection)
                                                {
                                                    // The entry is mapped directly when that target item
                                                    // has already been imported in this call.
                                                    if (listIdLookup.ContainsKey(lookupListId) && listIdLookup[lookupListId].ContainsKey(ocollection.LookupId))
                                                    {
                                                        resultCollection.Add(new SPFieldLookupValue(listIdLookup[lookupListId][ocollection.LookupId], ocollection.LookupValue));
                                                    }
                                                    else
                                                    {
                                                        // Finds the exported id of the target list by
                                                        // reversing idLookup; with no match, FirstOrDefault
                                                        // yields a default pair whose Key is Guid.Empty.
                                                        var oldId = idLookup.Where(pair => pair.Value == lookupListId).FirstOrDefault().Key;
                                                        var lookupListImport = importSite.GetList(oldId);
                                                        if (lookupListImport != null)
                                                        {
                                                            var lookupListImportSite = importSite.GetListSite(oldId);
                                                            var listSiteUrl = importSite.Url.IsNullOrEmpty() ? lookupListImportSite.Url : lookupListImportSite.Url.Replace(importSite.Url, siteUrl);
                                                            // Imports just the referenced target item (idFilter
                                                            // = its exported id) in its own list and site, then
                                                            // merges the returned ids into this call's map.
                                                            foreach (var bar in ImportListListItems(contextSite, listSiteUrl, importSite, lookupListImport, fileDirectory, idLookup, ocollection.LookupId, slamItems, logAction))
                                                            {
                                                                if (!listIdLookup.ContainsKey(bar.Key))
                                                                {
                                                                    listIdLookup.Add(bar.Key, bar.Value);
                                                                }
                                                                else
                                                                {
                                                                    foreach (var foo in bar.Value)
                                                                    {
                                                                        if (!listIdLookup[bar.Key].ContainsKey(foo.Key))
                                                                        {
                                                                            listIdLookup[bar.Key].Add(foo.Key, foo.Value);
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // Entries whose target item still cannot be mapped
                                                            // are left out, so an unresolved lookup drops that
                                                            // one reference.
                                                            if (listIdLookup.ContainsKey(lookupListId) && listIdLookup[lookupListId].ContainsKey(ocollection.LookupId))
                                                            {
                                                                resultCollection.Add(new SPFieldLookupValue(listIdLookup[lookupListId][ocollection.LookupId], ocollection.LookupValue));
                                                            }
                                                        }
                                                    }
                                                }

                                                // When no entry can be mapped, the field is set to
                                                // an empty lookup collection.
                                                o = resultCollection;
                                            }
                                        }
                                        // The check is on the exported value, so a string value
                                        // that has become a lookup collection is turned back into
                                        // a string here. Each old site or list GUID text is
                                        // replaced by the new one; unlike the schema rewrite, this
                                        // Replace is case-sensitive.
                                        if (fieldValue.Value is string)
                                        {
                                            foreach (var indice in idLookup)
                                            {
                                                o = o.ToString().Replace((indice.Key).ToString(), (indice.Value).ToString());
                                            }
                                        }

                                        // The value is set by field id, so display names that
                                        // differ between the two sites do not matter.
                                        listItem[listField.Id] = o;
                                    }
                                }

                                // The item is saved once with all values before any approval, so
                                // the approval is recorded against the saved version.
                                listItem.Update();

                                // With moderation on, every imported item is approved and saved a
                                // second time.
                                if (list.EnableModeration)
                                {
                                    listItem.ModerationInformation.Status = SPModerationStatusType.Approved;
                                    listItem.Update();
                                }

                                // Passes the current user's login and whether the item was newly
                                // created to SlamUpdate, only for lists that passed the SLAM
                                // receiver check.
                                if (slamItems)
                                    listItem.SlamUpdate(false, false, false, web.CurrentUser.LoginName, newListItem);

                                // A repeated exported id overwrites the earlier mapping in this
                                // call's map.
                                if (!listIdLookup[list.ID].ContainsKey(item.ListRelativeId))
                                {
                                    listIdLookup[list.ID].Add(item.ListRelativeId, listItem.ID);
                                }
                                else
                                {
                                    listIdLookup[list.ID][item.ListRelativeId] = listItem.ID;
                                }
                            }
                        }
                    }
                }
            }

            // Runs only when the method finishes normally.
            disableAllHandlers.EnableEventHandlers();

            return listIdLookup;
        }

        /// <summary>
        /// Imports one or more sites, with the ability to activate features based using SLAM's API.
        /// </summary>
        /// <param name="siteCollection"></param>
        /// <param name="siteUrl"></param>
        /// <param name="importSite"></param>
        public static void Import(this SPSite siteCollection, string siteUrl, MigratableSite importSite, string fileDirectory)
        {
            // Imports with SLAM activation off.
            Import(siteCollection, siteUrl, importSite, fileDirectory, false);
        }

        /// <summary>
        /// Imports one or more sites, with the ability to activate features based using SLAM's API.
        /// </summary>
        /// <param name="siteCollection"></param>
        /// <param name="siteUrl"></param>
        /// <param name="importSite"></param>
        /// <param name="activateSlam"></param>
        public static void Import(this SPSite siteCollection, string siteUrl, MigratableSite importSite, string fileDirectory, bool activateSlam)
        {
            // Imports without logging.
            Import(siteCollection, siteUrl, importSite, fileDirectory, activateSlam, null);
        }

        /// <summary>
        /// Imports one or more sites, with the ability to activate features based using SLAM's API.
        /// </summary>
        /// <param name="siteCollection"></param>
        /// <param name="siteUrl"></param>
        /// <param name="importSite"></param>
        /// <param name="activateSlam"></param>
        public static void Import(this SPSite siteCollection, string siteUrl, MigratableSite importSite, string fileDirectory, bool activateSlam, Action<string> logAction)
        {
            // Runs every import phase in order. idLookup ends up mapping exported site and list
            // ids to new ones and is shared by the column, list and item phases. logAction, when
            // given, receives a short message before each phase.
            var idLookup = new Dictionary<Guid, Guid>();
            var listItemLookup = new Dictionary<Guid, Dictionary<int, int>>();

            var sLookup = new Dictionary<Guid, Guid>();
            var lLookup = new Dictionary<Guid, Guid>();

            using (var web = siteCollection.OpenWeb())
            {
                //first lets create sites if needed - this should be done before creating content types as some their associated sites may not be found otherwise (not crucial though)
                //AND site ids are required for fields
                if (logAction != null)
                {
                    logAction("Importing Sites...");
                }

                // The root web is the parent for navigation entries of every created site.
                sLookup = siteCollection.ImportSites(web.ID, siteUrl, importSite);

                //then lets create lists if needed, along with their fields, content types, and views - also should happen before content types as they need lists being created for field links
                //***NOTE*** This is a questionable case since site fields may be populated to host site with list fields attached. We'll use similar logic to site case where if name of list exists
                //but not in site, we'll create it.
                if (logAction != null)
                {
                    logAction("Importing Lists...");
                }
                // The first list pass creates lists only and adds no fields, so an empty idLookup
                // is enough; its result supplies the list part of the map.
                lLookup = siteCollection.ImportLists(siteUrl, importSite, true, idLookup);

                // Site ids are added before list ids; a key already present keeps its first value.
                foreach (var o in sLookup)
                {
                    if (!idLookup.ContainsKey(o.Key))
                        idLookup.Add(o.Key, o.Value);
                }

                foreach (var o in lLookup)
                {
                    if (!idLookup.ContainsKey(o.Key))
                        idLookup.Add(o.Key, o.Value);
                }

                if (logAction != null)
                {
                    logAction("Importing Site Columns...");
                }
                // Site columns need the complete map so that lookup columns point at the new list
                // ids.
                siteCollection.ImportSiteColumns(siteUrl, importSite, idLookup);

                if (logAction != null)
                {
                    logAction("Importing Site Content Types...");
                }
                // Content types come after site columns so their field links can resolve to
                // columns that now exist.
                siteCollection.ImportSiteContentTypes(siteUrl, importSite);

                // SLAM activation runs after columns and content types and before items, so items
                // created later can take part in SLAM updates.
                if (activateSlam)
                {
                    if (logAction != null)
                    {
                        logAction("Activating SLAM...");
                    }
                    // The activator is fetched from ComponentService, and ClearInstances
                    // afterwards clears the cached instances.
                    IActivator activator = ComponentService.GetInstance<IActivator>();
                        //instead of using slam, use slam fw property activations; it will help isolate all imports during content manager migration

                        using (SPWeb rootWeb = siteCollection.RootWeb)
                        {
                            //assuming there is a flag of some sort to indicate when an activation property gets deactivated, e.g, time last migration of some sorts
                            if (rootWeb.Properties["SLAMLastActivationDate"] != null)
                            {
                                // When the root web already has an activation date, SLAM is
                                // deactivated first and the stored date is refreshed; otherwise
                                // the property is created. Activate runs in both cases.
                                activator.Deactivate(rootWeb.Url);
                                rootWeb.Properties["SLAMLastActivationDate"] = DateTime.Now.ToString();
                                rootWeb.Properties.Update();
                            }
                            else
                            { 
                                //just create activation
                                rootWeb.Properties.Add("SLAMLastActivationDate", DateTime.Now.ToString());
                                rootWeb.Properties.Update();
                            }

                            // Activation is addressed by the root web URL.
                            activator.Activate(rootWeb.Url);

                            // Runs after activation, while the root web is still open.
                            ComponentService.ClearInstances();
                        }
                }
            }

            using (var web = siteCollection.OpenWeb())
            {
                //lets create lists

                if (logAction != null)
                {
                    logAction("Importing Lists...");
                }

                // Second list pass with the full map: content types, fields, content type links
                // and views are now applied.
                lLookup = siteCollection.ImportLists(siteUrl, importSite, false, idLookup);

                //now lets import the list items - we'll import them last just in case we have a data driven site; 
                //even if list items (or documents in the doc libs) are what defines a site, they need a site in which to put them first
                if (logAction != null)
                {
                    logAction("Importing List Items...");
                }
                // activateSlam doubles as the slamItems flag, so SLAM updates on items run only
                // when activation was requested.
                listItemLookup = siteCollection.ImportListItems(siteUrl, importSite, fileDirectory, idLookup, activateSlam, logAction);


                if (logAction != null)
                {
                    logAction("Importing Quick Launches...");
                }
                // Quick launch is rebuilt after lists and items exist, so its links point at
                // content that is present.
                siteCollection.ImportQuicklaunches(siteUrl, importSite);

                if (logAction != null)
                {
                    logAction("Importing Site Properties...");
                }
                siteCollection.ImportSiteProperties(siteUrl, importSite);


                if (logAction != null)
                {
                    logAction("Importing Site Features...");
                }
                // Features are activated last, after all content is in place.
                siteCollection.ImportSiteFeatures(siteUrl, importSite);
            }
        }
        #endregion
        #endregion
        #region Private Methods

        #region Importing

        /// <summary>
        /// Removes from the list's unsealed content types any link to a list field that no imported
        /// content type links to. Such fields stay on the list but are no longer part of any
        /// content type there.
        /// </summary>
        private static void RemoveListExclusiveFields(SPList list, MigratableContentTypeList contentTypes, MigratableFieldList fields)
        {
            var fieldStaticNames = fields.Select(o => o.StaticName).ToList();
            var linkedFields = new List<string>();
            foreach (MigratableContentType contentType in contentTypes)
            {
                linkedFields.AddRange(contentType.FieldLinks.Select(o => o.StaticName).ToList());
            }

            // Static names of every link across all imported content types, without repeats.
            var distinctLinkedField = linkedFields.Distinct().ToList();

            //some fields' static names are longer than actual static names, e.g., ThisIsSomeFieldThatNeedsASausage1123
            var notLinkedFields = fieldStaticNames.Except(distinctLinkedField).Select(s => s.Length > 32 ? 
                s.Substring(0, 32) : s).ToArray();

            // List field names are cut to 32 characters before being compared with link names,
            // e.g. a 40-character static name is matched by its first 32 characters.
            var contentTypesWithDepFields = list.ContentTypes.Cast<SPContentType>().Where(o => !o.Sealed && o.FieldLinks.Cast<SPFieldLink>().
                Any(y => notLinkedFields.Contains(y.Name))).ToList();

            // Each affected content type is saved once, after all its links have been deleted.
            foreach (var contentType in contentTypesWithDepFields)
            {
                var removeFieldLinks = contentType.FieldLinks.Cast<SPFieldLink>()
                    .Where(o => notLinkedFields.Contains(o.Name)).ToList();
                
                foreach (var item in removeFieldLinks)
                {
                    contentType.FieldLinks.Delete(item.Id);
                }
                contentType.Update();
            }

        }

        /// <summary>
        /// Same as ImportSiteContentTypes but for one list: source webs are resolved, existing
        /// unsealed types get missing links, and missing ones are created. A new type replaces its
        /// inherited links only when the import lists at least one link.
        /// </summary>
        private static void UpdateListContentTypes(SPList list, MigratableContentTypeList importContentTypes)
        {
            //get all the child sites based on each site in importSite
            var conentTypeDropLocation = importContentTypes.Select(o => o.ParentScope).Distinct().ToArray();
            var fieldDropLocations = importContentTypes.Select(x => x.FieldLinks.Select(y => y.SourceSite).Distinct().ToArray()).Distinct().ToList();
            var t = new List<string>();
            foreach (var fieldDropLocation in fieldDropLocations)
            {
                t.AddRange(fieldDropLocation.Cast<string>().ToList());
            }

            var sourceUrls = conentTypeDropLocation.Concat(t.ToArray()).Distinct().ToArray();
            // Source webs are matched by collection-relative URL with the leading slash removed,
            // the same form the export wrote.
            var sources = list.ParentWeb.Site.AllWebs.Where(o => sourceUrls.Contains(o.ServerRelativeUrl.Substring(o.Site.ServerRelativeUrl.Length).TrimStart('/'))).ToList();
            foreach (MigratableContentType importContentType in importContentTypes)
            {
                SPContentType s = list.ContentTypes[importContentType.Name];
                // A sealed list content type with the imported name is left unchanged.
                if (s != null && s.Sealed == false)
                    UpdateContentType(list.ContentTypes[importContentType.Name], importContentType, sources);
                else if (s == null)
                    AddContentType(list.ContentTypes, importContentType, sources, importContentType.FieldLinks.Count > 0);
            }
        }

        /// <summary>
        /// Adds views whose title is missing from the list. An existing view is deleted and added
        /// again only when its import entry has Replace set; otherwise it is left alone.
        /// </summary>
        private static void UpdateViews(List<MigratableView> importViews, SPList list)
        {
            foreach (MigratableView iView in importViews)
            {
                var view = list.Views.Cast<SPView>().Where(o => o.Title.Equals(iView.Name)).FirstOrDefault();

                if (view == null)
                {

                    AddView(list, iView);
                }
                else if (iView.Replace)
                {
                    list.Views.Delete(view.ID);

                    AddView(list, iView);

                }
            }
        }

        /// <summary>
        /// Creates a view from its import entry. The URL name, minus ".aspx", becomes the name
        /// passed to Views.Add; the display title is set afterwards when it differs.
        /// </summary>
        private static void AddView(SPList list, MigratableView importView)
        {
            StringCollection fields = new StringCollection();

            foreach (string field in importView.ViewFields.Split(';'))
            {
                fields.Add(field);
            }

            // "AllItems.aspx" gives "AllItems"; UrlName must contain ".aspx", or Remove receives
            // -1 and throws.
            var name = importView.UrlName.Remove(importView.UrlName.IndexOf(".aspx"));
            var view = list.Views.Add(name, fields, importView.Query, importView.RowLimit, importView.Paged, importView.Default);

            // When the display title differs from the URL name, the title is set and the view
            // saved again.
            if (name.Equals(importView.Name) == false)
            {
                view.Title = importView.Name;
                view.Update();
            }
        }


        /// <summary>
        /// Only the group and missing field links are synced; links that the import lacks are kept.
        /// </summary>
        private static void UpdateContentType(SPContentType contentType, MigratableContentType importContentType, List<SPWeb> sources)
        {
            if (importContentType.Group.Equals(contentType.Group) == false)
            {
                contentType.Group = importContentType.Group;               
            }

            // Links are added before the single Update at the end saves the content type.
            UpdateFieldLinks(contentType, importContentType, sources);

            contentType.Update();
        }

        /// <summary>
        /// Creates a content type from its parent, which is found by name in the web named by
        /// ParentScope among the resolved sources. When that web or the parent is not found,
        /// nothing is created and no error is raised.
        /// </summary>
        private static void AddContentType(SPContentTypeCollection contentTypes, MigratableContentType importContentType, List<SPWeb> sources, bool addFieldLinks)
        {
            // The web match uses the same collection-relative, slash-trimmed URL form as the
            // export.
            SPWeb source = sources.Where(o => o.ServerRelativeUrl.Substring(o.Site.ServerRelativeUrl.Length).TrimStart('/').Equals(importContentType.ParentScope)).FirstOrDefault();
            if (source != null)
            {
                SPContentType parent = source.ContentTypes.Cast<SPContentType>().Where(o => o.Name.Equals(importContentType.ParentName)).FirstOrDefault();

                if (parent != null)
                {
                    // The constructor only builds the content type in memory; Add stores it and
                    // returns the stored instance, which is the one changed from here on.
                    SPContentType contentType = new SPContentType(parent, contentTypes, importContentType.Name);
                    contentType = contentTypes.Add(contentType);
                    contentType.Group = importContentType.Group;

                    // All inherited links are deleted first, so the new type ends up with exactly
                    // the exported links that can be resolved.
                    if (addFieldLinks)
                    {
                        //clear fields based whether its built-in or not
                        var ids = contentType.FieldLinks.Cast<SPFieldLink>().Select(o => o.Id).ToList();
                        foreach (var id in ids)
                        {
                            contentType.FieldLinks.Delete(id);
                        }

                        AddFieldLinks(contentType, importContentType, sources);
                    }

                    contentType.Update();
                }
            }
        }

        /// <summary>
        /// Adds each exported link whose title or static name matches no existing link name;
        /// nothing is removed.
        /// </summary>
        private static void UpdateFieldLinks(SPContentType contentType, MigratableContentType importContentType, List<SPWeb> sources)
        {
            foreach (MigratableFieldLink iFieldLink in importContentType.FieldLinks)
            {
                // SPFieldLink.Name holds the field's internal name; the title is compared too.
                var fieldLink = contentType.FieldLinks.Cast<SPFieldLink>()
                    .Where(o => o.Name.Equals(iFieldLink.Title) || o.Name.Equals(iFieldLink.StaticName)).FirstOrDefault();

                if (fieldLink == null)
                    AddFieldLink(contentType, iFieldLink, sources);
            }
        }

        private static void AddFieldLinks(SPContentType contentType, MigratableContentType importContentType, List<SPWeb> sources)
        {
            foreach (MigratableFieldLink iFieldLink in importContentType.FieldLinks)
            {
                AddFieldLink(contentType, iFieldLink, sources);
            }
        }

        /// <summary>
        /// Resolves the exported link to a real field and links it to the content type unless a
        /// link with that field id already exists.
        /// </summary>
        private static void AddFieldLink(SPContentType contentType, MigratableFieldLink iFieldLink, List<SPWeb> sources)
        {
            SPFieldCollection collection = null;

            // A link from a list-only column resolves against the owning list's fields. Otherwise
            // it resolves against the fields of the source web. If neither is found, no link is
            // added.
            if (string.IsNullOrEmpty(iFieldLink.SourceList) == false)
            {
                //this is a list-specific field; there are some peculiar cases where field might not exist but site column may be what drives resulting field
                //query if field doesn't exist and try to build it from default field source id attribute (not sure which core column's records this value engenders
                //when displaying type colum with drop down to create column on list)
                if (contentType.ParentList != null)
                    collection = contentType.ParentList.Fields;
            }
            else
            {
                // The source web is the one whose collection-relative URL equals the link's
                // SourceSite; an empty SourceSite matches a web with an empty relative URL, which
                // is the root web.
                SPWeb source = sources.Where(o => o.ServerRelativeUrl.Substring(o.Site.ServerRelativeUrl.Length).TrimStart('/').Equals(iFieldLink.SourceSite)).FirstOrDefault();
                if (source != null)
                {
                    collection = source.Fields;
                }
            }

            var field = collection == null ? null : collection.Cast<SPField>().Where(o => o.StaticName.Equals(iFieldLink.StaticName)).FirstOrDefault();

            // The id check stops the same field from being linked twice.
            if (field != null && contentType.FieldLinks.Cast<SPFieldLink>().Any(f => f.Id == field.Id) == false)
                contentType.FieldLinks.Add(new SPFieldLink(field));
        }

        /// <summary>
        /// Adds one quick launch node, then its children under it. The URL is built from the target
        /// collection path and the stored relative URL, e.g. "/sites/b" and "/team/Lists/X" give
        /// "/sites/b/team/Lists/X", and a collection at "/" gives "/team/Lists/X".
        /// </summary>
        private static void ImportQuickLaunchItem(MigratableQuickLaunchItem quickLaunchItem, SPNavigationNodeCollection quickLaunch, string siteCollectionUrl)
        {
            SPNavigationNode node = null;
            try
            {
                var title = quickLaunchItem.Title;
                var site = siteCollectionUrl.TrimEnd('/');
                // The node is first added with the exported IsExternal flag; SharePoint can reject
                // a URL it cannot resolve as internal, which leads to the catch below.
                node = new SPNavigationNode(title, site + "/" + quickLaunchItem.Url.TrimStart('/'), quickLaunchItem.IsExternal); 
                
                quickLaunch.AddAsLast(node);
            }
            catch
            {
                var title = quickLaunchItem.Title;
                var site = siteCollectionUrl.TrimEnd('/');
                // The second attempt marks the node external; an exception here is not caught.
                node = new SPNavigationNode(title, site + "/" + quickLaunchItem.Url.TrimStart('/'), true);

                //just assume its external then
                quickLaunch.AddAsLast(node); 
            }

            // Children are added to the node just inserted, so the tree shape is kept.
            if (node != null)
            {
                foreach (MigratableQuickLaunchItem child in quickLaunchItem.Children)
                {
                    ImportQuickLaunchItem(child, node.Children, siteCollectionUrl);
                }
            }
        }
        #endregion

        #endregion
        #region Variables

        /*
         * Development Notes:
         * 
         * (Core) Site columns have three available 'source' or 'origin' properties
         * (SourceID, SourceName, SourceNamespace). SourceId is an odd one
         * which fortunitly is currently defined as DefaultFieldSourceID exclusively for SharePoint's
         * out of the box site columns. What's the value of this? The host site
         * of these core columns. This parameter is currently used in import to 'detect' this core
         * columns and avoid importing, e.g., modifying, one of them.
         * 
         * ***ASSUMPTION 1***
         * ***ASSUMPTION 2***
         * 
         * So there are two assumptions need validation - 1- is site column deleted (by developer purposefully
         * eliminating rather than modifying) then it will be imported on site as expected. 2- does the 
         * SourceID get modified to or associated with the id of RootWeb versus core site collection host's
         * RootWeb....does it matter?
         * 
         * */
        static string DefaultFieldSourceId = "http://schemas.microsoft.com/sharepoint";
        #endregion
    }
}
