/*
 * Sets up storage and loads data for one configured SLAM type of a SharePoint site. Process
 * resolves the table name, data mapping, connection string and ContentItem profile settings,
 * creates the schema and shared tables when missing, and adds SLAM fields to the type's lists or
 * to every list using its content type. It then creates or prepares the type's content, attachment
 * and association tables as the CreateTable and PopulateData flags in the shared parameters
 * dictionary say, and it writes CreateTable itself. With PopulateData it walks matching items
 * under elevated privileges through SynchronizeListItem, and the success flag gathered there
 * steers the cleanup in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using StructureMap;
using System.Data.Linq;
using System.Collections;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Services;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Data;
using Microsoft.SharePoint;
using Slam.SharePoint;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// Each Process call handles one type; the instance only holds the configuration manager and
    /// logger given to the constructor, so calls share no per-type state.
    /// </summary>
    public class ContentItemDataSynchronizeTypeProcessor : Slam.Activation.IDataSynchronizeTypeProcessor
    {
        /// <summary>
        /// Source of the ContentItem section registered below, of the default and per-site data
        /// mappings, and of the ConnectionStrings section read in Process.
        /// </summary>
        private Slam.Configuration.IConfigurationManager _configuration;
        /// <summary>
        /// Receives progress messages tagged Information and caught exceptions tagged Exception;
        /// the log is the only trace left by the many swallowed failures below.
        /// </summary>
        private Slam.Logging.ILogger _logger;

        public ContentItemDataSynchronizeTypeProcessor(Slam.Configuration.IConfigurationManager configuration, Slam.Logging.ILogger logger)
        {
            this._configuration = configuration;
            this._logger = logger;

            // Registering the ContentItem section here is what lets Process call
            // GetSection<ContentItemProfileSection>("ContentItem") later; the factory receives the
            // raw configuration object.
            _configuration.RegisterSection("ContentItem", config =>
            {
                ContentItemProfileSection section = null;
                // Any configuration that is not an XDocument makes the factory return null, so no
                // ContentItemProfileSection is built from it.
                if (config is XDocument)
                {
                    section = new ContentItemProfileSection((XDocument)config);
                }
                return section;
            });
        }

        /// <summary>
        /// Reads parameters["ConfigType"] through the indexer, so that key must be present; a value
        /// that is not a ConfiguredType makes the whole call do nothing. PopulateData and
        /// PopulateDataCleanup are optional but must hold bool values when present, since they are
        /// cast directly, and CreateTable is overwritten here before it is ever read.
        /// </summary>
        public void Process(string sharepointSiteLocation, IDictionary<string, object> parameters)
        {
            if (parameters["ConfigType"] is Slam.Configuration.ConfiguredType)
            {
                Slam.Configuration.ConfiguredType inputType = (Slam.Configuration.ConfiguredType)parameters["ConfigType"];
                // The type's Name is the default table name; an SqlConfiguredType with a non-empty
                // Table replaces it, so Name "News Items" with Table "News" gives "News".
                string tableName = inputType.Name;
                if (inputType is Slam.Configuration.SqlConfiguredType)
                {
                    Slam.Configuration.SqlConfiguredType sqlConfiguredType = (Slam.Configuration.SqlConfiguredType)inputType;

                    if (!string.IsNullOrEmpty(sqlConfiguredType.Table))
                    {
                        tableName = sqlConfiguredType.Table;
                    }
                }

                // This site object stays alive across both phases, and its ID is passed to every
                // cleanup call at the end of Process.
                SPSite sharepointSite = new SPSite(sharepointSiteLocation);

                // The leading slash is dropped so the URL can serve as a DataMappings key:
                // "/sites/news" becomes "sites/news", while the root collection's "/" becomes an
                // empty string.
                string serverRelativeUrl = sharepointSite.ServerRelativeUrl.TrimStart(new char[] { '/' });

                Slam.Configuration.DataMapping currentDataMapping = _configuration.DataMapping;
                // An empty URL or one without its own entry keeps the default mapping, so the root
                // site collection always uses the default.
                if (!string.IsNullOrEmpty(serverRelativeUrl) && _configuration.DataMappings.ContainsKey(serverRelativeUrl))
                {
                    currentDataMapping = _configuration.DataMappings[serverRelativeUrl];
                }

                ContentItemProfileSection contentItemProfilesection = _configuration.GetSection<ContentItemProfileSection>("ContentItem");
                // Looked up by site URL, list id and the resolved table name; its ContentItemOnly
                // setting later decides the CreateTable flag.
                ContentItemConfiguredType contentItemConfiguredType = contentItemProfilesection.GetContentItemConfiguredType(serverRelativeUrl, inputType.Id, tableName);

                string connectionString = "";
                // Only an XmlSqlDataMapping can name a connection; its value is then resolved
                // through the ConnectionStrings section, and an empty value falls back to that
                // section's Default.
                if (currentDataMapping is Slam.Configuration.XmlSqlDataMapping)
                {
                    connectionString = (((Slam.Configuration.XmlSqlDataMapping)currentDataMapping).GetConnectionString());
                }

                if (string.IsNullOrEmpty(connectionString))
                {
                    connectionString = _configuration.GetSection<Slam.Configuration.ConnectionStringSection>("ConnectionStrings").Default;
                }
                else
                {
                    connectionString = _configuration.GetSection<Slam.Configuration.ConnectionStringSection>("ConnectionStrings").GetConnectionString(connectionString);
                }

                // One DataService on the resolved connection serves every schema check, table
                // creation and cleanup call for this type.
                DataService dataService = new DataService(connectionString);

                // If the mapping is not an XmlSqlDataMapping this direct cast throws, and since no
                // try block encloses it the exception leaves Process before anything is created.
                string dataSchema = ((Slam.Configuration.XmlSqlDataMapping)currentDataMapping).GetDataSchema();

                // The schema is made first because every table created below is placed in it.
                if (dataService.VerifySchemaExists(dataSchema) == false)
                {
                    dataService.CreateSchema(dataSchema);
                }

                // User and Status are checked only when the ContentItem table is missing, and are
                // created ahead of it; once ContentItem exists they are not checked again.
                if (dataService.VerifyContentItemTableExists(dataSchema) == false)
                {
                    if (dataService.VerifyTableExists(dataSchema, "User") == false)
                    {
                        dataService.CreateUserTable(dataSchema);
                    }
                    if (dataService.VerifyTableExists(dataSchema, "Status") == false)
                    {
                        dataService.CreateStatusTable(dataSchema);
                    }
                    _logger.LogMessage("Information", "ContentItem Load - Create ContentItem");
                    // Column definitions come from the profile section for this mapping; the
                    // as-cast is non-null here because the direct cast above already succeeded.
                    dataService.CreateContentItemTable(dataSchema, contentItemProfilesection.GetContentItemFields(currentDataMapping as Slam.Configuration.XmlSqlDataMapping));
                }

                // The tag, feature-on-tag and feature-location association tables are checked per
                // schema rather than per type, so each is created only once, from the association
                // descriptor the profile section gives for this mapping.
                if (dataService.VerifyContentItemTagTableExists(dataSchema) == false)
                {
                    Slam.Configuration.SqlMappedAssociationField association = contentItemProfilesection.GetContentItemTagAssociationField(currentDataMapping as Slam.Configuration.XmlSqlDataMapping);
                    // The tag table goes through the generic association creator with its
                    // association name as given, while the two feature tables below have their own
                    // DataService creators taking the same descriptor values.
                    dataService.CreateAssociationTable(dataSchema, association.AssociationName, association.FirstAssociatedTypeTableName, association.FirstAssociatedTypeIdColumn, association.FirstAssociatedTypeIdSqlType, association.FirstAssociatedTypeIdSourceColumn,
                        association.SecondAssociatedTypeTableName, association.SecondAssociatedTypeIdColumn, association.SecondAssociatedTypeIdSqlType, association.SecondAssociatedTypeIdSourceColumn);
                }

                if (dataService.VerifyContentItemFeatureOnTagTableExists(dataSchema) == false)
                {
                    Slam.Configuration.SqlMappedAssociationField association = contentItemProfilesection.GetContentItemFeatureOnTagAssociationField(currentDataMapping as Slam.Configuration.XmlSqlDataMapping);
                    dataService.CreateContentItemFeatureOnTagTable(dataSchema, association.AssociationName, association.FirstAssociatedTypeTableName, association.FirstAssociatedTypeIdColumn, association.FirstAssociatedTypeIdSqlType, association.FirstAssociatedTypeIdSourceColumn,
                        association.SecondAssociatedTypeTableName, association.SecondAssociatedTypeIdColumn, association.SecondAssociatedTypeIdSqlType, association.SecondAssociatedTypeIdSourceColumn);
                }

                if (dataService.VerifyContentItemFeatureLocationTableExists(dataSchema) == false)
                {
                    Slam.Configuration.SqlMappedAssociationField association = contentItemProfilesection.GetContentItemFeatureLocationAssociationField(currentDataMapping as Slam.Configuration.XmlSqlDataMapping);
                    dataService.CreateContentItemFeatureLocationTable(dataSchema, association.AssociationName, association.FirstAssociatedTypeTableName, association.FirstAssociatedTypeIdColumn, association.FirstAssociatedTypeIdSqlType, association.FirstAssociatedTypeIdSourceColumn,
                        association.SecondAssociatedTypeTableName, association.SecondAssociatedTypeIdColumn, association.SecondAssociatedTypeIdSqlType, association.SecondAssociatedTypeIdSourceColumn);
                }

                _logger.LogMessage("Information", "ContentItem Load - Process Type: " + tableName);

                // CreateTable is written into the caller's dictionary, overriding anything passed
                // in: ordinary types get true, ContentItemOnly types false, which later blocks
                // creating the location, content and attachment tables and preparing the content
                // and attachment tables for synchronization.
                if(!contentItemConfiguredType.ContentItemOnly)
                {
                    parameters["CreateTable"] = true;
                }
                else
                {
                    _logger.LogMessage("Information", "ContentItem Load - ContentItem Only - " + tableName);
                    parameters["CreateTable"] = false;
                }                    

                // Listener phase: readies the type's lists for SLAM. Its failures are logged or
                // swallowed and never touch the success flag used by the cleanup.
                try
                {
                    // A second site object on the same location; if OpenWeb fails, the empty catch
                    // leaves web null and the whole listener phase is skipped.
                    using (SPSite site = new SPSite(sharepointSiteLocation))
                    {
                        SPWeb web = null;
                        try
                        {
                            web = site.OpenWeb();
                        }
                        catch
                        {
                        }

                        if (web != null)
                        {
                            // Reopened by the site collection ID so the root web or any sub web
                            // can be reached through RootWeb and AllWebs.
                            using (SPSite listSite = new SPSite(web.Site.ID))
                            {
                                SPWeb currentWeb = null;
                                #region CMS Listener for existing data
                                try
                                {
                                    // An empty Site means the root web; otherwise the web is
                                    // picked by its URL. A lookup that throws leaves currentWeb
                                    // null, and the Exists check below also turns away a web
                                    // object for a site that is not there.
                                    if (string.IsNullOrEmpty(inputType.Site))
                                    {
                                        currentWeb = listSite.RootWeb;
                                    }
                                    else
                                    {
                                        currentWeb = listSite.AllWebs[inputType.Site];
                                    }
                                }
                                catch
                                {
                                }
                                if (currentWeb != null && currentWeb.Exists)
                                {
                                    // List-based types prepare one named list (and, with AllSites,
                                    // that list in every web); content-type types prepare every
                                    // list that carries the content type.
                                    if (!inputType.ContentType)
                                    {
                                        try
                                        {
                                            SPList listsitems = null;
                                            // A given Id is parsed as a Guid, so a malformed Id
                                            // throws FormatException, and a missing list makes the
                                            // indexer throw; the empty catch turns either into a
                                            // silent skip.
                                            if (!string.IsNullOrEmpty(inputType.Id))
                                            {
                                                listsitems = currentWeb.Lists[new Guid(inputType.Id)];
                                            }
                                            else
                                            {
                                                listsitems = currentWeb.Lists[inputType.Name];
                                            }
                                            if (listsitems != null)
                                            {
                                                // Items.Add only builds an unsaved item and nothing
                                                // here calls Update on it; it serves as the handle
                                                // passed to the Ensure methods.
                                                SPListItem item = listsitems.Items.Add();

                                                // The SLAM properties field is added to the list
                                                // itself, then the front-end URL, status and live
                                                // version id fields are ensured through the item.
                                                SPListExtender.AddSlamPropertiesField(listsitems);

                                                ContentItemServices.EnsureFrontEndUrlListField(item);
                                                ContentItemServices.EnsureStatusListField(item);
                                                ContentItemServices.EnsureLiveVersionIdField(item);
                                            }
                                        }
                                        catch {
                                        }

                                        // Set CMS listener for GLOBAL-LIST type
                                        if (!string.IsNullOrEmpty(currentDataMapping.GetTypeAttribute(inputType.Id, inputType.Name, "AllSites")) &&
                                            currentDataMapping.GetTypeAttribute(inputType.Id, inputType.Name, "AllSites").ToLower() == "true")
                                        {
                                            // Every web of the collection is visited, including
                                            // the one prepared above; the first exception ends the
                                            // loop for all remaining webs and is only logged.
                                            try
                                            {
                                                for (int i = 0; i < listSite.AllWebs.Count; i++)
                                                {
                                                    SPWeb i_web = listSite.AllWebs[i];
                                                    SPList listsitems = null;
                                                    if (!string.IsNullOrEmpty(inputType.Id))
                                                    {
                                                        // Unlike the throwing indexers above, a linear Guid
                                                        // search and TryGetList are used here, so a web
                                                        // lacking the list does not end the loop.
                                                        listsitems = i_web.Lists.Cast<SPList>().FirstOrDefault(l => l.ID == new Guid(inputType.Id));
                                                    }
                                                    else
                                                    {
                                                        listsitems = i_web.Lists.TryGetList(inputType.Name);
                                                    }
                                                    // A web without the list gives null and is passed over.
                                                    if (listsitems != null)
                                                    {
                                                        SPListItem item = listsitems.Items.Add();

                                                        SPListExtender.AddSlamPropertiesField(listsitems);

                                                        ContentItemServices.EnsureFrontEndUrlListField(item);
                                                        ContentItemServices.EnsureStatusListField(item);
                                                        ContentItemServices.EnsureLiveVersionIdField(item);
                                                    }
                                                    // Each web taken from AllWebs by index is disposed
                                                    // once its list has been handled.
                                                    i_web.Dispose();
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                _logger.LogMessage("Exception", e.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For a content-type type the name is looked up among the
                                        // chosen web's content types; a failed lookup is logged
                                        // and leaves null, which skips the scan.
                                        SPContentType contentType = null;
                                        try
                                        {
                                            contentType = currentWeb.ContentTypes[inputType.Name];
                                        }
                                        catch (Exception e)
                                        {
                                            _logger.LogMessage("Exception", e.ToString());
                                        }
                                        if (contentType != null)
                                        {
                                            try
                                            {
                                                // Every list of every web is scanned; a list
                                                // qualifies when its content-type collection
                                                // Contains the web's content type object, compared
                                                // with SPContentType's own equality.
                                                for (int i = 0; i < listSite.AllWebs.Count; i++)
                                                {
                                                    SPWeb i_web = listSite.AllWebs[i];
                                                    for (int j = 0; j < i_web.Lists.Count; j++)
                                                    {
                                                        SPList listsitems = i_web.Lists[j];
                                                        // The per-list try means one failing list is logged
                                                        // and the scan moves on to the next list of the same
                                                        // web.
                                                        try
                                                        {
                                                            if (listsitems.ContentTypes.Cast<SPContentType>().Contains(contentType))
                                                            {
                                                                SPListItem item = listsitems.Items.Add();

                                                                // The unsaved item is given the content type's Id
                                                                // before the content-type variants of the Ensure
                                                                // methods run, which also receive the content type
                                                                // itself.
                                                                item["ContentTypeId"] = contentType.Id;

                                                                SPListExtender.AddSlamPropertiesField(listsitems);

                                                                ContentItemServices.EnsureFrontEndUrlContentTypeField(item, contentType);
                                                                ContentItemServices.EnsureStatusContentTypeField(item, contentType);
                                                                ContentItemServices.EnsureLiveVersionIdField(item);
                                                            }
                                                        }
                                                        catch(Exception e)
                                                        {
                                                            _logger.LogMessage("Exception", e.ToString());
                                                        }
                                                    }
                                                    i_web.Dispose();
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                _logger.LogMessage("Exception", e.ToString());
                                            }
                                        }
                                    }
                                    // Disposes the web chosen above, whether it came from RootWeb
                                    // or from AllWebs.
                                    currentWeb.Dispose();
                                }
                                #endregion
                            }
                            web.Dispose();
                        }
                    }

                    sharepointSite.Dispose();
                }
                catch(Exception e)
                {
                    _logger.LogMessage("Exception", e.ToString());
                }

                _logger.LogMessage("Information", "Processing " + inputType.Name);

                // From here on the table name is sanitized, so "News Items" becomes "NewsItems";
                // the log lines above still used the raw name.
                tableName = GetTableName(tableName);

                Slam.Configuration.DataMapping dataMapping = currentDataMapping;

                // success starts true and turns false only on population failures; the elevated
                // delegate below captures it, so changes made inside reach the cleanup.
                bool success = true;
                // Cleanup runs only when the caller passes PopulateDataCleanup as true; a missing
                // key leaves it off.
                bool populateDataCleanup = false;

                if (parameters.ContainsKey("PopulateDataCleanup"))
                {
                    populateDataCleanup = (bool)parameters["PopulateDataCleanup"];
                }

                // Create listing tables if it doesn't already exist
                if (!dataService.VerifyTableExists("SLAM", "List") && parameters.ContainsKey("CreateTable") && (bool)parameters["CreateTable"] == true)
                {
                    // The location tables live in the fixed SLAM schema, not in the mapping's
                    // schema, and are created only for types allowed to create tables.
                    dataService.CreateLocationTables();
                }

                IEnumerable<ContentItemField> contentItemFields = contentItemProfilesection.GetTypeContentItemFields(serverRelativeUrl, inputType.Id, inputType.Name);

                // ToList makes a separate list, so entries can be removed below without touching
                // what the mapping returns.
                List<Slam.Configuration.Field> typeFields = dataMapping.GetTypeFields(inputType.Id, inputType.Name).ToList();

                // Drops fields the ContentItem profile defines and the ListID field. Decrementing
                // i after RemoveAt keeps the element that slid into slot i from being skipped: for
                // [ID, Title, ListID, Body] with profile field Title, Title goes at i=1, ListID
                // then sits at 1 and goes too, leaving [ID, Body].
                for (int i = 0; i < typeFields.Count; i++)
                {
                    if (contentItemFields.FirstOrDefault(f => f.Name == typeFields[i].Name) != null)
                    {
                        typeFields.RemoveAt(i);
                        i--;
                        continue;
                    }
                    if (typeFields[i].Name == "ListID")
                    {
                        typeFields.RemoveAt(i);
                        i--;
                    }
                }

                // The key field is the first field of the unfiltered list, so it is used even when
                // the filter above removed it; a type with no mapped fields throws here.
                Slam.Configuration.Field keyField = dataMapping.GetTypeFields(inputType.Id, inputType.Name).ToList()[0];

                string keyFieldName = keyField.Name;
                string keyFieldSqlType = "";
                // For an SQL-mapped key the column name falls back to the field name when Column
                // is empty; a key that is not SQL-mapped keeps its field name and an empty SQL
                // type.
                if (keyField is Slam.Configuration.SqlMappedField)
                {
                    keyFieldName = (string.IsNullOrEmpty(((Slam.Configuration.SqlMappedField)keyField).Column) ? keyFieldName : ((Slam.Configuration.SqlMappedField)keyField).Column);
                    keyFieldSqlType = (string.IsNullOrEmpty(((Slam.Configuration.SqlMappedField)keyField).SqlType) ? keyFieldName : ((Slam.Configuration.SqlMappedField)keyField).SqlType);
                }
                // A missing table is created when tables may be created; an existing one is
                // instead prepared for synchronization when data will also be populated, keyed on
                // the column found above.
                if (!dataService.VerifyTableExists(dataSchema, tableName) && parameters.ContainsKey("CreateTable") && (bool)parameters["CreateTable"] == true)
                {
                    _logger.LogMessage("Information", "Create table for " + tableName);
                    // The new table is built from the filtered fields only, so profile fields and
                    // ListID get no column in it.
                    dataService.CreateContentTable(dataSchema, tableName, typeFields);
                }
                else if (parameters.ContainsKey("CreateTable") && (bool)parameters["CreateTable"] == true &&
                    parameters.ContainsKey("PopulateData") && (bool)parameters["PopulateData"] == true)
                {
                    _logger.LogMessage("Information", "Prep table for synchronization: " + tableName);
                    dataService.AddTableSynchronizationObjects(dataSchema, tableName, keyFieldName);
                }
                // Runs in every case, right after creation too and for ContentItemOnly types, with
                // the same filtered fields.
                dataService.UpdateContentTable(dataSchema, tableName, typeFields);

                //Create Attachment Table if one does not exist yet.
                string attachmentTableName = dataMapping.GetTypeAttribute(inputType.Id, inputType.Name, "AttachmentTableName");
                // An attachment table exists only for types naming one in AttachmentTableName, and
                // follows the same create-or-prepare pattern as the content table.
                if (!string.IsNullOrEmpty(attachmentTableName) && !dataService.VerifyTableExists(dataSchema, attachmentTableName) && parameters.ContainsKey("CreateTable") && (bool)parameters["CreateTable"] == true)
                {
                    _logger.LogMessage("Information", "Create table for " + attachmentTableName);
                    // The attachment table is tied to the sanitized content table name and to the
                    // key column name and SQL type worked out above.
                    dataService.CreateAttachmentTable(dataSchema, attachmentTableName, tableName, keyFieldName, keyFieldSqlType);
                }
                else if (!string.IsNullOrEmpty(attachmentTableName) && parameters.ContainsKey("CreateTable") && (bool)parameters["CreateTable"] == true &&
                    parameters.ContainsKey("PopulateData") && (bool)parameters["PopulateData"] == true)
                {
                    _logger.LogMessage("Information", "Prep table for synchronization: " + attachmentTableName);
                    dataService.AddAttachmentTableSynchronizationObjects(dataSchema, attachmentTableName, keyFieldName);
                }

                // Only SQL-mapped associations with both an association name and an associated
                // type name get tables, each named by the sanitized association name.
                foreach (Slam.Configuration.AssociationField associationField in dataMapping.GetTypeAssociations(inputType.Id, inputType.Name))
                {
                    if (associationField is Slam.Configuration.SqlMappedAssociationField
                        && !string.IsNullOrEmpty(associationField.AssociationName)
                        && !string.IsNullOrEmpty(associationField.AssociatedTypeName))
                    {
                        Slam.Configuration.SqlMappedAssociationField sqlMappedAssociationField = (Slam.Configuration.SqlMappedAssociationField)associationField;
                        if (!dataService.VerifyTableExists(dataSchema, GetTableName(associationField.AssociationName)) && parameters.ContainsKey("CreateTable") && (bool)parameters["CreateTable"] == true)
                        {
                            _logger.LogMessage("Information", "Create table for " + associationField.AssociationName);
                            // Created under the sanitized name, whereas the shared tag table
                            // earlier was created with its association name unchanged.
                            dataService.CreateAssociationTable(dataSchema, GetTableName(associationField.AssociationName), sqlMappedAssociationField.FirstAssociatedTypeTableName, sqlMappedAssociationField.FirstAssociatedTypeIdColumn, sqlMappedAssociationField.FirstAssociatedTypeIdSqlType, sqlMappedAssociationField.FirstAssociatedTypeIdSourceColumn,
                                sqlMappedAssociationField.SecondAssociatedTypeTableName, sqlMappedAssociationField.SecondAssociatedTypeIdColumn, sqlMappedAssociationField.SecondAssociatedTypeIdSqlType, sqlMappedAssociationField.SecondAssociatedTypeIdSourceColumn);
                        }
                        else if (parameters.ContainsKey("PopulateData") && (bool)parameters["PopulateData"] == true)
                        {
                            // Unlike the content and attachment tables, an association table is
                            // prepared for synchronization whenever PopulateData is true, even for
                            // ContentItemOnly types where CreateTable is false.
                            _logger.LogMessage("Information", "Prep association table for synchronization: " + associationField.AssociationName);
                            dataService.AddAssociationTableSynchronizationObjects(dataSchema, GetTableName(associationField.AssociationName), sqlMappedAssociationField.FirstAssociatedTypeIdColumn, sqlMappedAssociationField.SecondAssociatedTypeIdColumn);
                        }
                    }
                }

                // Population phase: any exception that escapes it is logged and clears success,
                // and the cleanup in finally runs either way.
                try
                {
                    if (parameters.ContainsKey("PopulateData") && (bool)parameters["PopulateData"] == true)
                    {
                        _logger.LogMessage("Information", "Populating data for " + tableName);

                        using (SPSite site = new SPSite(sharepointSiteLocation))
                        {
                            SPSecurity.CodeToRunElevated dataloader = null;
                            SPWeb currentWeb = null;

                            try
                            {
                                currentWeb = site.OpenWeb();
                            }
                            catch
                            {
                            }
                            // A web that cannot be opened skips population entirely without
                            // clearing success.
                            if (currentWeb != null)
                            {
                                if (dataloader == null)
                                {
                                    // Run by RunWithElevatedPrivileges below; the site it opens by
                                    // ID is created inside the elevated call, as SharePoint needs
                                    // for the elevated rights to apply to it. The delegate
                                    // captures success, tableName and the other locals, so its
                                    // assignments reach the cleanup.
                                    dataloader = delegate
                                    {
                                        using (SPSite listSite = new SPSite(currentWeb.Site.ID))
                                        {
                                            SPWeb currentWeb2 = null;
                                            #region CMS Listener for existing data
                                            try
                                            {
                                                // Same web choice as in the listener phase: the root
                                                // web when Site is empty, else the web at that URL.
                                                if (string.IsNullOrEmpty(inputType.Site))
                                                {
                                                    currentWeb2 = listSite.RootWeb;
                                                }
                                                else
                                                {
                                                    currentWeb2 = listSite.AllWebs[inputType.Site];
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            if (currentWeb2 != null && currentWeb2.Exists)
                                            {
                                                _logger.LogMessage("Information", "Populating data for " + tableName + " from site");

                                                // The same list-versus-content-type split as in the
                                                // listener phase decides which items are copied.
                                                if (!inputType.ContentType)
                                                {
                                                    try
                                                    {
                                                        SPList listsitems = null;
                                                        if (!string.IsNullOrEmpty(inputType.Id))
                                                        {
                                                            // A malformed Id or a missing list throws and lands
                                                            // in the catch below, which clears success only for
                                                            // types without AllSites="true" (compared ignoring
                                                            // case).
                                                            listsitems = currentWeb2.Lists[new Guid(inputType.Id)];
                                                        }
                                                        else
                                                        {
                                                            listsitems = currentWeb2.Lists[inputType.Name];
                                                        }
                                                        if (listsitems != null)
                                                        {
                                                            _logger.LogMessage("Information", "Updating data from List: " + listsitems.RootFolder.ServerRelativeUrl + " for " + tableName);
                                                            // Every item is synchronized with
                                                            // ProcessedByContentType set false before each call,
                                                            // then the list's folders get their own pass, and
                                                            // ResetContext follows once the list is done.
                                                            for (int i = 0; i < listsitems.Items.Count; i++)
                                                            {
                                                                SPListItem listitem = listsitems.Items[i];
                                                                Slam.Configuration.SlamItemContext.ProcessedByContentType = false;
                                                                SynchronizeListItem(listitem);
                                                            }

                                                            for (int j = 0; j < listsitems.Folders.Count; j++)
                                                            {
                                                                SPListItem listitem = listsitems.Folders[j];
                                                                Slam.Configuration.SlamItemContext.ProcessedByContentType = false;
                                                                SynchronizeListItem(listitem);
                                                            }

                                                            Slam.Configuration.SlamItemContext.ResetContext();
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // An all-sites type is copied again below from every web, this
                                                        // one included, so only a failure there counts for it.
                                                        success = success && "true".Equals(dataMapping.GetTypeAttribute(inputType.Id, inputType.Name, "AllSites"), StringComparison.OrdinalIgnoreCase);
                                                    }

                                                    //Populate Data from GLOBAL-LIST type
                                                    if (!string.IsNullOrEmpty(dataMapping.GetTypeAttribute(inputType.Id, inputType.Name, "AllSites")) &&
                                                        dataMapping.GetTypeAttribute(inputType.Id, inputType.Name, "AllSites").ToLower() == "true")
                                                    {
                                                        // For an AllSites type every web in the collection,
                                                        // this one included, is walked again; here the first
                                                        // exception ends the walk and clears success.
                                                        try
                                                        {
                                                            for (int k = 0; k < listSite.AllWebs.Count; k++)
                                                            {
                                                                SPWeb i_web = listSite.AllWebs[k];
                                                                SPList listsitems = null;
                                                                if (!string.IsNullOrEmpty(inputType.Id))
                                                                {
                                                                    // Same null-returning lookups as in the listener
                                                                    // phase, so a web without the list is skipped and
                                                                    // the walk goes on.
                                                                    listsitems = i_web.Lists.Cast<SPList>().FirstOrDefault(l => l.ID == new Guid(inputType.Id));
                                                                }
                                                                else
                                                                {
                                                                    listsitems = i_web.Lists.TryGetList(inputType.Name);
                                                                }
                                                                if (listsitems != null)
                                                                {
                                                                    _logger.LogMessage("Information", "Updating data from List: " + listsitems.RootFolder.ServerRelativeUrl + " for " + tableName);
                                                                    int i = 0;
                                                                    while (i < listsitems.Items.Count)
                                                                    {
                                                                        SPListItem listitem = listsitems.Items[i];
                                                                        Slam.Configuration.SlamItemContext.ProcessedByContentType = false;
                                                                        SynchronizeListItem(listitem);
                                                                        i++;
                                                                    }

                                                                    int j = 0;
                                                                    while (j < listsitems.Folders.Count)
                                                                    {
                                                                        SPListItem listitem = listsitems.Folders[j];
                                                                        Slam.Configuration.SlamItemContext.ProcessedByContentType = false;
                                                                        SynchronizeListItem(listitem);
                                                                        j++;
                                                                    }
                                                                    Slam.Configuration.SlamItemContext.ResetContext();
                                                                }
                                                                i_web.Dispose();
                                                            }
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            _logger.LogMessage("Exception", ex.ToString());
                                                            success = false;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The content type is looked up by name in the
                                                    // chosen web; if that fails it is logged, nothing is
                                                    // copied and success is left as it was.
                                                    SPContentType contentType = null;
                                                    try
                                                    {
                                                        contentType = currentWeb2.ContentTypes[inputType.Name];
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        _logger.LogMessage("Exception", e.ToString());
                                                    }
                                                    if (contentType != null)
                                                    {
                                                        try
                                                        {
                                                            // Every list in every web that contains the content
                                                            // type is walked; within it only items whose content
                                                            // type equals or inherits from the configured name
                                                            // are synchronized, with ProcessedByContentType set
                                                            // true.
                                                            for (int k = 0; k < listSite.AllWebs.Count; k++)
                                                            {
                                                                // The per-web try logs a failing web and goes on
                                                                // with the next one; failures anywhere in this
                                                                // content-type path never clear success.
                                                                try
                                                                {
                                                                    SPWeb i_web = listSite.AllWebs[k];
                                                                    for (int i = 0; i < i_web.Lists.Count; i++)
                                                                    {
                                                                        SPList listsitems = i_web.Lists[i];
                                                                        if (listsitems.ContentTypes.Cast<SPContentType>().Contains(contentType))
                                                                        {
                                                                            _logger.LogMessage("Information", "Updating data of Content Type: " + contentType.Name + " from List: " + listsitems.RootFolder.ServerRelativeUrl + " for " + tableName);
                                                                            int j = 0;
                                                                            while (j < listsitems.Items.Count)
                                                                            {
                                                                                SPListItem listitem = listsitems.Items[j];
                                                                                // Items with no content type are passed over.
                                                                                if (listitem.ContentType != null && listitem.ContentType.EqualsOrInherits(inputType.Name))
                                                                                {
                                                                                    Slam.Configuration.SlamItemContext.ProcessedByContentType = true;
                                                                                    SynchronizeListItem(listitem);
                                                                                }
                                                                                j++;
                                                                            }
                                                                            // The context is reset after the items and again
                                                                            // after the folders of each matching list.
                                                                            Slam.Configuration.SlamItemContext.ResetContext();

                                                                            int ii = 0;
                                                                            // Folders go through the same content-type filter as
                                                                            // the items.
                                                                            while (ii < listsitems.Folders.Count)
                                                                            {
                                                                                SPListItem listitem = listsitems.Folders[ii];
                                                                                if (listitem.ContentType != null && listitem.ContentType.EqualsOrInherits(inputType.Name))
                                                                                {
                                                                                    Slam.Configuration.SlamItemContext.ProcessedByContentType = true;
                                                                                    SynchronizeListItem(listitem);
                                                                                }
                                                                                ii++;
                                                                            }
                                                                            Slam.Configuration.SlamItemContext.ResetContext();
                                                                        }
                                                                    }
                                                                    i_web.Dispose();
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    _logger.LogMessage("Exception", e.ToString());
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            _logger.LogMessage("Exception", e.ToString());
                                                        }
                                                    }
                                                }
                                                // The chosen web is disposed inside the delegate,
                                                // where it was opened.
                                                currentWeb2.Dispose();
                                            }
                                            else
                                            {
                                                // A web that is missing or cannot be reached counts
                                                // as a failed population for the cleanup.
                                                success = false;
                                            }
                                            #endregion
                                        }
                                    };
                                }
                                // The delegate runs synchronously, so all population is done
                                // before the next line; an exception escaping it is caught below
                                // and clears success.
                                SPSecurity.RunWithElevatedPrivileges(dataloader);
                                // This web, opened outside the elevation, only supplied the site
                                // collection ID to the delegate.
                                currentWeb.Dispose();
                            }
                        }
                    }

                    sharepointSite.Dispose();
                }
                catch (Exception e)
                {
                    _logger.LogMessage("Exception", e.ToString());
                    success = false;
                }
                finally
                {
                    #region Synch Cleanup
                    // The cleanup sits in finally, so it also runs after a failed population,
                    // handing each table the final success value, the site collection ID as text
                    // and the column that identifies its rows; each returned count is logged.
                    if (populateDataCleanup == true)
                    {
                        int totalNumberOfRowsRemoved = 0;

                        // The content table and the attachment table are both matched on
                        // ContentItemId.
                        totalNumberOfRowsRemoved = dataService.DropContentItemTableSynchronizationObjects(dataSchema, tableName, success, "ContentItemId", sharepointSite.ID.ToString());

                        _logger.LogMessage("Information", "Number of items removed from " + tableName + ": " + totalNumberOfRowsRemoved.ToString());

                        if (!string.IsNullOrEmpty(attachmentTableName))
                        {
                            totalNumberOfRowsRemoved = dataService.DropContentItemTableSynchronizationObjects(dataSchema, attachmentTableName, success, "ContentItemId", sharepointSite.ID.ToString());

                            _logger.LogMessage("Information", "Number of items removed from " + attachmentTableName + ": " + totalNumberOfRowsRemoved.ToString());
                        }

                        // Every association of the type is visited here, without the name filters
                        // used when the tables were set up.
                        foreach (Slam.Configuration.AssociationField associationField in dataMapping.GetTypeAssociations(inputType.Id, inputType.Name))
                        {
                            // Association tables are matched on their first associated id column,
                            // read through a cast to SqlMappedAssociationField, and addressed by
                            // the sanitized name used when they were created.
                            totalNumberOfRowsRemoved = dataService.DropContentItemTableSynchronizationObjects(dataSchema, GetTableName(associationField.AssociationName), success, ((Slam.Configuration.SqlMappedAssociationField)associationField).FirstAssociatedTypeIdColumn, sharepointSite.ID.ToString());

                            _logger.LogMessage("Information", "Number of items removed from " + GetTableName(associationField.AssociationName) + ": " + totalNumberOfRowsRemoved.ToString());
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Turns a type or association name into the table name used both when tables are set up
        /// and in the cleanup, so both sides agree on it.
        /// </summary>
        private string GetTableName(string typeName)
        {
            // Removes every character that is not a letter, digit or underscore, the \s class
            // being already part of \W: "Press Release-2" gives "PressRelease2".
            return Regex.Replace(typeName, "[\\W\\s]", "");
        }

        /// <summary>
        /// Makes sure the item carries a SLAM id before SlamUpdate runs: GetUniqueId(false, false)
        /// reads the current one, and an empty result (Convert.ToString turns null into an empty
        /// string) leads to a new id being stored in the SLAM ID field.
        /// </summary>
        private void SynchronizeListItem(SPListItem listItem)
        {
            string strUID = Convert.ToString(listItem.GetUniqueId(false, false));

            if (String.IsNullOrEmpty(strUID))
            {
                // Reassigns a NEW UID Value!
                listItem["SLAM ID"] = listItem.GetUniqueId(true, false);
                // SystemUpdate(false) saves the new id without creating a new version or changing
                // the modified date and editor.
                listItem.SystemUpdate(false);
            }

            // Runs for every item, whether or not an id had to be assigned first.
            listItem.SlamUpdate();
        }
    }
}
