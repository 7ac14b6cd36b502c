using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using ItemCollection = System.Data.Entity.Core.Metadata.Edm.ItemCollection;

namespace SlamCms.SharePoint.Data
{
    

    /// <summary>
    /// Extension methods for the ObjectContext class.
    /// </summary>
    public static class ObjectContextExtension
    {
        /// <summary>
        /// Cache of parsed SSDL and MSL documents keyed by model name, shared by every context in
        /// the process. Plain Dictionary instances, so loading and lookups are guarded by
        /// _cacheLock.
        /// </summary>
        private static Dictionary<string, XElement> _ssdlElements = new Dictionary<string, XElement>();
        private static Dictionary<string, XElement> _mslElements = new Dictionary<string, XElement>();
        private static readonly object _cacheLock = new object();

        /// <summary>
        /// Registers the discrete mapping files required to provide the container with knowledge of
        /// relational to entity mappings.
        /// </summary>
        /// <param name="context">The ObjectContext.</param>
        /// <param name="modelName">The name of the model, as configured in the Visual Studio Entity Designer.</param>
        public static void RegisterMetadataWorkspaceItemCollections(this ObjectContext context, string modelName)
        {
            XElement ssdlElement = null;
            XElement mslElement = null;

            // Cache the XML structures in static fields so we don't need to retrieve and re-read them on every start-up. Meh.
            lock (_cacheLock)
            {
                if (!_ssdlElements.ContainsKey(modelName))
                {
                    // The resource is looked up in the assembly that defines the concrete context
                    // type, so the embedded name must be exactly modelName plus ".ssdl".
                    using (XmlReader reader = XmlReader.Create(
                            context.GetType().Assembly.GetManifestResourceStream(modelName + ".ssdl")))
                        _ssdlElements.Add(modelName, XElement.Load(reader));
                }

                if (!_mslElements.ContainsKey(modelName))
                {
                    using (XmlReader reader = XmlReader.Create(
                           context.GetType().Assembly.GetManifestResourceStream(modelName + ".msl")))
                        _mslElements.Add(modelName, XElement.Load(reader));
                }

                if (_ssdlElements.ContainsKey(modelName))
                    ssdlElement = _ssdlElements[modelName];

                if (_mslElements.ContainsKey(modelName))
                    mslElement = _mslElements[modelName];
            }


            ItemCollection storeItemCollection = null;

            // Registration happens only once per workspace: if a store item collection already
            // exists it is left untouched, so schema or column edits made to the cached XML
            // afterwards do not reach an already registered workspace.
            if (ssdlElement != null && mslElement != null
                && !context.MetadataWorkspace.TryGetItemCollection(DataSpace.SSpace, out storeItemCollection))
            {
                //Fetch the store and mapping

                StoreItemCollection storeItemColl = new StoreItemCollection(
                    new XmlReader[] { ssdlElement.CreateReader() });
                // The mapping collection is built against the conceptual model already loaded in
                // the workspace, so the CSpace collection must be present before this point.
                System.Data.Entity.Core.Metadata.Edm.EdmItemCollection conceptualItemColl = context.MetadataWorkspace.GetItemCollection(DataSpace.CSpace) as System.Data.Entity.Core.Metadata.Edm.EdmItemCollection;
                StorageMappingItemCollection storageMappingItemColl = new StorageMappingItemCollection(conceptualItemColl, storeItemColl,
                    new XmlReader[] { mslElement.CreateReader() });

                // Register the reader and mapping to the metadata workspace
                context.MetadataWorkspace.RegisterItemCollection(storeItemColl);
                // The store collection is registered before the mapping collection, since the
                // mapping refers to both the conceptual and store collections.
                context.MetadataWorkspace.RegisterItemCollection(storageMappingItemColl);
            }
        }


        /// <summary>
        /// Sets the name of the store column for the specified entity set and property.
        /// </summary>
        /// <param name="context">The ObjectContext.</param>
        /// <param name="modelName">The name of the model, as configured in the Visual Studio Entity Designer.</param>
        /// <param name="entitySetName">The entity set name to update.</param>
        /// <param name="propertyName">The property name to update.</param>
        /// <param name="columnName">The table column name.</param>
        public static void SetStoreColumnNameForEntityProperty(this ObjectContext context,
            string modelName, string entitySetName, string propertyName, string columnName)
        {
            XElement mslElement;

            // Cache the XML structures in static fields so we don't need to retrieve and re-read them on every start-up. Meh.
            lock (_cacheLock)
            {
                if (!_ssdlElements.ContainsKey(modelName))
                {
                    using (XmlReader reader = XmlReader.Create(
                            context.GetType().Assembly.GetManifestResourceStream(modelName + ".ssdl")))
                        _ssdlElements.Add(modelName, XElement.Load(reader));
                }
                if (!_mslElements.ContainsKey(modelName))
                {
                    using (XmlReader reader = XmlReader.Create(
                           context.GetType().Assembly.GetManifestResourceStream(modelName + ".msl")))
                        _mslElements.Add(modelName, XElement.Load(reader));
                }

                // The cached element is edited in place, so the change affects every later
                // registration for this model, including registrations made by other contexts.
                mslElement = _mslElements[modelName];
            }

            // Get the storage mapping for the entity set
            var entitySetMappings = mslElement
                .Descendants(XName.Get("EntitySetMapping", mslElement.Name.NamespaceName))
                .Where(esm => esm.Attribute("Name").Value == entitySetName);

            // Get the mapping for the property and update its store column name
            entitySetMappings.Descendants(XName.Get("ScalarProperty", mslElement.Name.NamespaceName))
               .Where(sp => sp.Attribute("Name").Value == propertyName)
               .FirstOrDefault()
               .SetAttributeValue("ColumnName", columnName);


            // This assignment stores the same instance that was already cached and was edited in
            // place above.
            _mslElements[modelName] = mslElement;
        }


        /// <summary>
        /// Sets the name of the database sschema.
        /// </summary>
        /// <param name="context">The ObjectContext.</param>
        /// <param name="modelName">The name of the model, as configured in the Visual Studio Entity Designer.</param>
        /// <param name="schemaName">Name of the database schema.</param>
        public static void SetStoreSchema(this ObjectContext context, string modelName, string schemaName)
        {
            // Cache the XML structures in static fields so we don't need to retrieve and re-read them on every start-up. Meh.
            lock (_cacheLock)
            {
                if (!_ssdlElements.ContainsKey(modelName))
                {
                    using (XmlReader reader = XmlReader.Create(
                            context.GetType().Assembly.GetManifestResourceStream(modelName + ".ssdl")))
                        _ssdlElements.Add(modelName, XElement.Load(reader));
                }
                if (!_mslElements.ContainsKey(modelName))
                {
                    using (XmlReader reader = XmlReader.Create(
                           context.GetType().Assembly.GetManifestResourceStream(modelName + ".msl")))
                        _mslElements.Add(modelName, XElement.Load(reader));
                }
            }

            // The store collection must be registered before the SSpace entity container can be
            // read below.
            RegisterMetadataWorkspaceItemCollections(context, modelName);

            // Get the item collections and update with the new schema name
            EntityContainer ssdl = context.MetadataWorkspace.GetItems<EntityContainer>(DataSpace.SSpace).FirstOrDefault();

            // The schema is changed on the workspace's live entity sets, so it affects every query
            // built from this workspace afterwards, not the cached XML.
            foreach (var es in ssdl.BaseEntitySets)
            {
                // EntitySetBase has no public setter for its schema, so the private "_schema"
                // field is written through reflection. This depends on the Entity Framework
                // internal field name.
                FieldInfo f = typeof(EntitySetBase).GetField("_schema",
                    BindingFlags.NonPublic | BindingFlags.Instance);

                var currentValue = f.GetValue(es);

                // Entity sets with no schema, sets already on the target schema, and sets in the
                // "SLAM" schema (compared without regard to case) are left unchanged.
                if (currentValue != null
                    && !currentValue.ToString().Equals(schemaName, StringComparison.OrdinalIgnoreCase)
                    && !f.GetValue(es).ToString().Equals("SLAM", StringComparison.OrdinalIgnoreCase))
                {
                    f.SetValue(es, schemaName);
                }
            }
        }


        /// <summary>
        /// Executes the DML statement against the database.
        /// </summary>
        /// <param name="commandText">The DML Statement to execute against the database.</param>
        /// <param name="parameters">An array of System.Object that provides the parameters to apply to the ExecuteCommand operation.</param>
        /// <returns>The number of rows affected.</returns>
        public static int ExecuteStoreCommand(this ObjectContext context, string commandText, params object[] parameters)
        {
            // The entity connection string wraps the provider connection string. Only that inner
            // string is passed to LINQ to SQL.
            EntityConnectionStringBuilder c = new EntityConnectionStringBuilder(context.Connection.ConnectionString);
            var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
            connection.ConnectionString = c.ProviderConnectionString;
            System.Data.Linq.DataContext dataContext = new System.Data.Linq.DataContext(connection);

            // Placeholders such as {0} in commandText are bound to the parameters in order, so
            // values are sent as parameters rather than pasted into the SQL text.
            return dataContext.ExecuteCommand(commandText, parameters);
        }


        /// <summary>
        /// Runs the provided SQL query as a strongly typed instance of T where the results are not retained in the data context.
        /// </summary>
        /// <param name="commandText">The query to execute against the database.</param>
        /// <param name="parameters">An array of System.Object that provides the parameters to apply to the ExecuteQuery operation.</param>
        /// <typeparam name="TElement">The type of object to be returned in the query.</typeparam>
        /// <returns>An System.Collections.Generic.IEnumerable`1 that contains the query results.</returns>
        public static IEnumerable<TElement> ExecuteStoreQuery<TElement>(this ObjectContext context, string commandText, params object[] parameters)
        {
            EntityConnectionStringBuilder c = new EntityConnectionStringBuilder(context.Connection.ConnectionString);
            var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
            connection.ConnectionString = c.ProviderConnectionString;
            System.Data.Linq.DataContext dataContext = new System.Data.Linq.DataContext(connection);

            // The query runs through a separate DataContext, so its results are not tracked by
            // this ObjectContext.
            return dataContext.ExecuteQuery<TElement>(commandText, parameters);
        }
    }
}
