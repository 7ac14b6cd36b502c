/*
 * Builds SQL text and runs it against a SQL Server database through a LINQ to SQL DataContext. It
 * creates schemas and tables, adds and removes synchronization columns and triggers, and inserts,
 * updates and deletes rows. Table definitions are assembled from Field collections, and row values
 * come from Hashtables keyed by column name. Before formatting a row, the code reads the table's
 * column names and types in order from the database, then turns each value into a SQL literal
 * according to its column type. All statements are Queries format strings filled by String.Format,
 * and most run with SlamItemContext.CommitActivity. Static lists and a static flag, shared by
 * every instance, remember tables already verified or updated and a database already found, so
 * repeat checks skip the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using Slam;
using Slam.Configuration;
using Slam.Data;
using Slam.Logging;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem.Data
{
    /// <summary>
    /// Each instance owns one DataContext over one connection, while the caches declared as static
    /// fields below are shared by all instances in the process.
    /// </summary>
    internal class DataService
    {
        // Create variables necessary for connection and communication with the database.
        private DataContext _dataContext = null;
        /// <summary>
        /// Process-wide flag, not tied to a connection string. Once any instance has seen an
        /// existing database, EnsureDatabaseExists stops querying for every instance.
        /// </summary>
        private static bool _databaseCreated = false;
        /// <summary>
        /// Kept separately so it can prefix the keys in _verifiedTableList, which keeps cached
        /// table checks apart per database.
        /// </summary>
        private string _connectionString;

        // Initialize a new instance of the DataService class with a
        // connection string to the SQL database.
        public DataService(string connectionString)
        {
            // The System.Data.SqlClient provider factory yields a SQL Server connection. The
            // DataContext wraps it and takes over the connection handling for every command issued
            // through it.
            var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
            connection.ConnectionString = connectionString;
            this._dataContext = new DataContext(connection);
            this._connectionString = connectionString;
        }

        /// <summary>
        /// The class does not implement IDisposable, so the DataContext and its connection are
        /// released only when this finalizer runs during garbage collection.
        /// </summary>
        ~DataService()
        {
            _dataContext.Dispose();
        }

        // Create a database schema on the SQL database by schemaName.
        public void CreateSchema(string schemaName)
        {
            // schemaName fills {0} of the CreateSchema template as raw text.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateSchema, schemaName));
        }

        // Create a table on the SQL database if the table does not already exist
        // using the fields collection to specify the column names, SQL data types and requirements.
        public void CreateContentTable(string tableSchema, string tableName, IEnumerable<Field> fields)
        {
            // Collects the column list and the constraint list separately, because the
            // CreateContentTable template places them in different slots: {2} for columns and {4}
            // for constraints.
            string nameField = "";
            string fieldSyntax = "";
            string constraintSyntax = "";
            int constraintCount = 0;

            foreach (Field field in fields)
            {
                SqlMappedField sqlMappedField;
                SqlMappedAssociationField sqlMappedAssociationField;

                if (field is SqlMappedField)
                {
                    sqlMappedField = (SqlMappedField)field;

                    // Only the first SqlMappedField sets nameField, which goes into slot {3}. If
                    // fields holds no SqlMappedField, slot {3} receives an empty string.
                    if (string.IsNullOrEmpty(nameField))
                        nameField = GetColumnName(sqlMappedField);

                    // Brackets the type by splitting at the first parenthesis. For example,
                    // "nvarchar(255)" becomes "nvarchar](255)", giving "[Title] [nvarchar](255)
                    // null, ", while "int" becomes "int]", giving "[Count] [int] not null, ".
                    // Every entry ends in ", ", so the list always ends with a comma and space.
                    fieldSyntax += string.Format("[{0}] [{1} {2}, ", GetColumnName(sqlMappedField), (sqlMappedField.SqlType.Contains("(") ? sqlMappedField.SqlType.Replace("(","](") : sqlMappedField.SqlType + "]"), (sqlMappedField.Required ? "not null" : "null"));
                }

                // This test is separate from the one above, not an else. A field that matches both
                // types therefore contributes both column definitions.
                if (field is SqlMappedAssociationField)
                {
                    sqlMappedAssociationField = (SqlMappedAssociationField)field;

                    // An association adds a column named after the second associated type's ID
                    // column, with its SQL type bracketed the same way as ordinary fields.
                    fieldSyntax += string.Format("[{0}] [{1} {2}, ", sqlMappedAssociationField.SecondAssociatedTypeIdColumn, (sqlMappedAssociationField.SecondAssociatedTypeIdSqlType.Contains("(") ? sqlMappedAssociationField.SecondAssociatedTypeIdSqlType.Replace("(", "](") : sqlMappedAssociationField.SecondAssociatedTypeIdSqlType + "]"), (sqlMappedAssociationField.Required ? "not null" : "null"));

                    // Only required associations get a constraint clause. Optional ones get just
                    // the nullable column.
                    if (sqlMappedAssociationField.Required)
                    {
                        // constraintCount++ passes the current value and then increments it, so
                        // the first constraint gets index 0 and the second gets 1. This keeps the
                        // indexes distinct within one statement. "on delete cascade" fills slot
                        // {6}.
                        constraintSyntax += String.Format(Queries.CreateContentTableConstraint, tableSchema, sqlMappedAssociationField.FirstAssociatedTypeTableName, sqlMappedAssociationField.SecondAssociatedTypeTableName, sqlMappedAssociationField.SecondAssociatedTypeIdColumn, sqlMappedAssociationField.SecondAssociatedTypeIdSourceColumn, constraintCount++, "on delete cascade");
                    }
                }
            }

            // The logger comes from the ComponentService lookup on each call rather than being
            // held in a field.
            ILogger logger = ComponentService.GetInstance<ILogger>();
            // The statement is formatted twice, once for the log and once for execution, so both
            // argument lists must be kept identical when either changes.
            logger.LogMessage("Information", "Create Table: " + string.Format(Queries.CreateContentTable, tableSchema, GetTableName(tableName), fieldSyntax, nameField, constraintSyntax));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, string.Format(Queries.CreateContentTable, tableSchema, GetTableName(tableName), fieldSyntax, nameField, constraintSyntax));
        }

        // Updates a table on the SQL database if the table already exist
        // using the fields collection to specify the column names, SQL data types and requirements.
        private static List<string> _updatedTableList = new List<string>();
        /// <summary>
        /// The cache key is the connection string followed by the table name and the field count.
        /// For a table "News" with 5 fields the key ends in "News5", so a repeat call with the same
        /// number of fields does nothing, while a changed count runs again.
        /// </summary>
        public void UpdateContentTable(string tableSchema, string tableName, IEnumerable<Field> fields)
        {
            if (!_updatedTableList.Contains(_dataContext.Connection.ConnectionString + tableName + fields.Count()))
            {
                // Wraps the per-column statements in begin and end so they are sent as one batch.
                string addColumnCmds = "begin" + Environment.NewLine;

                foreach (Field field in fields)
                {
                    // Only SqlMappedFields with a non-empty SqlType produce a column here.
                    // Association fields are not added by this method.
                    if (field is SqlMappedField && !string.IsNullOrEmpty(((SqlMappedField)field).SqlType))
                    {
                        SqlMappedField sqlMappedField = (SqlMappedField)field;

                        // The UpdateSingleTableColumn template receives the schema, the table name
                        // as given, the bare column name, and a full definition such as "[Title]
                        // [nvarchar](255) null". Each entry is separated by blank lines.
                        addColumnCmds += string.Format(Queries.UpdateSingleTableColumn, tableSchema, tableName, GetColumnName(sqlMappedField), "[" + GetColumnName(sqlMappedField) + "] [" + (sqlMappedField.SqlType.Contains("(") ? sqlMappedField.SqlType.Replace("(", "](") : sqlMappedField.SqlType + "]") + " " + (sqlMappedField.Required ? "not null" : "null")) + Environment.NewLine + Environment.NewLine;
                    }
                }

                addColumnCmds += "end";

                ILogger logger = ComponentService.GetInstance<ILogger>();
                logger.LogMessage("Information", "Update Table: " + addColumnCmds);
                _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, addColumnCmds);

                // The key is recorded only after ExecuteCommand returns. If the command throws,
                // nothing is cached and the next call tries again.
                _updatedTableList.Add(_dataContext.Connection.ConnectionString + tableName + fields.Count());
            }
        }


        // Verifies that the specified object / value exists in the content item table
        // on the SQL database by the configured schema name and identifier.
        public bool VerifyContentItemExists(string tableSchema, string id)
        {
            bool result = false;
            // FirstOrDefault yields 0 when the query returns no rows, so an empty result counts as
            // not existing. id fills slot {1} as raw text.
            result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifyContentItemExists, tableSchema, id)).FirstOrDefault() > 0);

            return result;
        }

        // Create the location tables.
        public void CreateLocationTables()
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            // The CreateLocationTables template takes no arguments and runs exactly as stored.
            logger.LogMessage("Information", "Create Location Tables: " + Queries.CreateLocationTables);
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, Queries.CreateLocationTables);
        }

        // Create a SQL attachment content item table to store generic attachment data from an
        // attachment definition configured in SharePoint.
        public void CreateAttachmentTable(string tableSchema, string tableName, string typeTableName, string idColumnName, string idColumnSqlType)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Create Attachment Table: " + string.Format(Queries.CreateAttachmentTable, tableSchema, tableName, typeTableName, idColumnName, idColumnSqlType));
            // Fills five slots of the CreateAttachmentTable template: schema, table, type table,
            // and the ID column name and type.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, string.Format(Queries.CreateAttachmentTable, tableSchema, tableName, typeTableName, idColumnName, idColumnSqlType));
        }
        // Create a SQL content item table to store specific content item string data from a content
        // item definition configured in SharePoint.
        public void CreateContentItemTable(string tableSchema, IEnumerable<Field> fields)
        {
            // Same assembly as CreateContentTable, but the table name comes from the template
            // itself, nothing is logged, and constraints get an empty string in slot {6} instead
            // of "on delete cascade".
            string nameField = "";
            string fieldSyntax = "";
            string constraintSyntax = "";
            int constraintCount = 0;

            foreach (Field field in fields)
            {
                SqlMappedField sqlMappedField;
                SqlMappedAssociationField sqlMappedAssociationField;

                if (field is SqlMappedField)
                {
                    sqlMappedField = (SqlMappedField)field;

                    if (string.IsNullOrEmpty(nameField))
                        nameField = GetColumnName(sqlMappedField);

                    fieldSyntax += string.Format("[{0}] [{1} {2}, ", GetColumnName(sqlMappedField), (sqlMappedField.SqlType.Contains("(") ? sqlMappedField.SqlType.Replace("(", "](") : sqlMappedField.SqlType + "]"), (sqlMappedField.Required ? "not null" : "null"));
                }

                if (field is SqlMappedAssociationField)
                {
                    sqlMappedAssociationField = (SqlMappedAssociationField)field;

                    fieldSyntax += string.Format("[{0}] [{1} {2}, ", sqlMappedAssociationField.SecondAssociatedTypeIdColumn, (sqlMappedAssociationField.SecondAssociatedTypeIdSqlType.Contains("(") ? sqlMappedAssociationField.SecondAssociatedTypeIdSqlType.Replace("(", "](") : sqlMappedAssociationField.SecondAssociatedTypeIdSqlType + "]"), (sqlMappedAssociationField.Required ? "not null" : "null"));

                    if (sqlMappedAssociationField.Required)
                    {
                        // The final argument is empty here, so constraints on this table are
                        // created without the cascade clause that CreateContentTable adds.
                        constraintSyntax += String.Format(Queries.CreateContentTableConstraint, tableSchema, sqlMappedAssociationField.FirstAssociatedTypeTableName, sqlMappedAssociationField.SecondAssociatedTypeTableName, sqlMappedAssociationField.SecondAssociatedTypeIdColumn, sqlMappedAssociationField.SecondAssociatedTypeIdSourceColumn, constraintCount++, "");
                    }
                }
            }

            // Slots are {0} schema, {1} column list, {2} name field and {3} constraints. This is
            // one fewer than the CreateContentTable template because there is no table name.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateContentItemTable, tableSchema, fieldSyntax, nameField, constraintSyntax));
        }

        // Create a SQL content item association table to store specific content item association
        // data from a named content item association definition configured in SharePoint.
        public void CreateAssociationTable(string tableSchema, string tableName, string firstTableName, string firstColumnName, string firstColumnSqlType, string firstSourceColumnName, string secondTableName, string secondColumnName, string secondColumnSqlType, string secondSourceColumnName)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Create Content Item Association Table: " + string.Format(Queries.CreateAssociationTable, tableSchema, tableName, firstTableName, firstColumnName, firstColumnSqlType, secondTableName, secondColumnName, secondColumnSqlType, firstSourceColumnName, secondSourceColumnName));
            // The argument order differs from the parameter order: the two source column names go
            // last, into {8} and {9}, after the second column's SQL type in {7}.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateAssociationTable, tableSchema, tableName, firstTableName, firstColumnName, firstColumnSqlType, secondTableName, secondColumnName, secondColumnSqlType, firstSourceColumnName, secondSourceColumnName)); 
        }

        /// <summary>
        /// Creates the feature-location association table with the same argument layout as
        /// CreateAssociationTable, but from the CreateContentItemFeatureTable template.
        /// </summary>
        public void CreateContentItemFeatureLocationTable(string tableSchema, string tableName, string firstTableName, string firstColumnName, string firstColumnSqlType, string firstSourceColumnName, string secondTableName, string secondColumnName, string secondColumnSqlType, string secondSourceColumnName)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Create Content Item Feature Location Association Table: " + string.Format(Queries.CreateContentItemFeatureTable, tableSchema, tableName, firstTableName, firstColumnName, firstColumnSqlType, secondTableName, secondColumnName, secondColumnSqlType, firstSourceColumnName, secondSourceColumnName));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateContentItemFeatureTable, tableSchema, tableName, firstTableName, firstColumnName, firstColumnSqlType, secondTableName, secondColumnName, secondColumnSqlType, firstSourceColumnName, secondSourceColumnName));
        }

        /// <summary>
        /// Uses the same CreateContentItemFeatureTable template as the feature-location method;
        /// only the log text differs, so both tables get the same shape.
        /// </summary>
        public void CreateContentItemFeatureOnTagTable(string tableSchema, string tableName, string firstTableName, string firstColumnName, string firstColumnSqlType, string firstSourceColumnName, string secondTableName, string secondColumnName, string secondColumnSqlType, string secondSourceColumnName)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Create Content Item Feature On Tag Association Table: " + string.Format(Queries.CreateContentItemFeatureTable, tableSchema, tableName, firstTableName, firstColumnName, firstColumnSqlType, secondTableName, secondColumnName, secondColumnSqlType, firstSourceColumnName, secondSourceColumnName));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateContentItemFeatureTable, tableSchema, tableName, firstTableName, firstColumnName, firstColumnSqlType, secondTableName, secondColumnName, secondColumnSqlType, firstSourceColumnName, secondSourceColumnName));
        }
        // Create a attachment content item table to store general attachment data from an
        // attachment definition configured in SharePoint.
        public void CreateAttachmentsTable(string tableSchema, string tableName)
        {
            // Uses the same CreateAttachmentTable template as CreateAttachmentTable but supplies
            // only the schema and table name.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateAttachmentTable, tableSchema, tableName));
        }

        // Create a table to store all configured status definitions in SharePoint.
        public void CreateStatusTable(string tableSchema)
        {
            // The CreateStatusTable template needs only the schema; the table name is fixed in the
            // template.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateStatusTable, tableSchema));
        }

        // Create a table to store all known content users in SharePoint

        public void CreateUserTable(string tableSchema)
        {
            // As with the status table, only the schema is supplied.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.CreateUserTable, tableSchema));
        }

        // Insert a generic attachment item in a specified
        // attachment content item table with a list of initialization values.
        public void InsertAttachment(string tableSchema, string tableName, Hashtable values)
        {
            // Builds matching column-name and value lists for one INSERT. Both lists are filled in
            // the same loop, so names and values stay in the same positions.
            string columnNames = "";
            string columnValues = "";
            string columnNameFormat = "[{0}],";
            string columnValueFormat;
            string value;

            // Iterates the table's real columns in database order. Hashtable keys that match no
            // column are ignored, and columns with no key are left out of the insert.
            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, tableName))
            {
                columnValueFormat = "{0},";

                // AttachmentID is skipped whatever case it is written in, so the insert never
                // supplies it. Hashtable.ContainsKey uses its default comparer, so the other keys
                // must match the column names exactly, including case.
                if (!tableColumn.Name.Equals("AttachmentID", StringComparison.OrdinalIgnoreCase) && values.ContainsKey(tableColumn.Name))
                {
                    columnNames += string.Format(columnNameFormat, tableColumn.Name);

                    // Every value is reduced to its ToString form, so a key mapped to null throws
                    // NullReferenceException here.
                    value = values[tableColumn.Name].ToString();

                    // char, varchar, nvarchar, text, ntext and uniqueidentifier columns are
                    // quoted, and embedded quotes are doubled: O'Neil becomes 'O''Neil'. An empty
                    // string for such a column stays '' rather than null.
                    if (tableColumn.DataType.Contains("char") || tableColumn.DataType.Contains("text") || tableColumn.DataType.Equals("uniqueidentifier", StringComparison.OrdinalIgnoreCase))
                    {
                        columnValueFormat = "'{0}',";
                        value = value.Replace("'", "''");
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        // For any other type, an empty value becomes the literal null, and a
                        // non-empty value is inserted unquoted as written.
                        value = "null";
                    }

                    columnValues += string.Format(columnValueFormat, value);
                }
            }

            // Removes the single trailing comma. If no column matched, both lists end up empty.
            columnValues = columnValues.TrimEnd(',');
            columnNames = columnNames.TrimEnd(',');

            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Insert Attachment Item: " + string.Format(Queries.InsertItem, tableSchema, tableName, columnNames, columnValues));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.InsertItem, tableSchema, tableName, columnNames, columnValues));
        }

        /// <summary>
        /// The IsSynched column command runs without CommitActivity, unlike the trigger command
        /// that follows.
        /// </summary>
        public void AddAssociationTableSynchronizationObjects(string tableSchema, string tableName, string firstTypeName, string secondTypeName)
        {
            _dataContext.ExecuteCommand(string.Format(Queries.AddIsSynchedColumn, tableSchema, tableName));

            // A count of 0 from the trigger check means no synchronization trigger yet. The
            // trigger is created only then, so repeat calls do not recreate it.
            if (_dataContext.ExecuteQuery<int>(string.Format(Queries.VerifySynchUpdateTriggerExists, tableSchema, tableName)).FirstOrDefault() == 0)
            {
                // When both sides are the same type, for example "Tag" and "Tag", the second
                // becomes "Tag2", so the two names passed to the template differ.
                if (firstTypeName == secondTypeName)
                {
                    _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.AddSynchUpdateAssociationTrigger, tableSchema, tableName, firstTypeName, secondTypeName + "2"));
                }
                else
                {
                    _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.AddSynchUpdateAssociationTrigger, tableSchema, tableName, firstTypeName, secondTypeName));
                }
            }
        }


        public void AddAttachmentTableSynchronizationObjects(string tableSchema, string tableName, string idColumnName)
        {
            _dataContext.ExecuteCommand(string.Format(Queries.AddIsSynchedColumn, tableSchema, tableName));

            // Unlike the association variant, the ID column name is also passed to the trigger
            // check, as slot {2}.
            if (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifySynchUpdateTriggerExists, tableSchema, tableName, idColumnName)).FirstOrDefault() == 0)
            {
                _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.AddSynchUpdateAttachmentTrigger, tableSchema, tableName, idColumnName));
            }
        }

        // Adds the table synchronization objects to a specified content item table in the SQL database if
        // they don't already exist - including a IsSynched column and a Synchronization update trigger.
        public void AddTableSynchronizationObjects(string tableSchema, string tableName, string idColumnName)
        {
            // Adds the IsSynched column first, then the trigger only if the check finds none. The
            // trigger therefore comes after the column it belongs with.
            _dataContext.ExecuteCommand(string.Format(Queries.AddIsSynchedColumn, tableSchema, tableName));

            if (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifySynchUpdateTriggerExists, tableSchema, tableName, idColumnName)).FirstOrDefault() == 0)
            {
                _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.AddSynchUpdateTrigger, tableSchema, tableName, idColumnName));
            }
        }

        // Removes the synchronization objects from a specified content item table on the SQL database,
        // optionally deleting the content items that were not synchronized.
        public int DropContentItemTableSynchronizationObjects(string tableSchema, string tableName, bool deleteItems, string idColumnName, string siteCollectionId)
        {
            int itemsChanged = 0;

            if (deleteItems)
            {
                // The delete runs while the IsSynched column and trigger still exist, before they
                // are removed below. Its affected-row count becomes the return value; when
                // deleteItems is false, 0 is returned.
                itemsChanged = _dataContext.ExecuteCommand(String.Format(Queries.ClearNonSynchedContentItemData, tableSchema, tableName, idColumnName, siteCollectionId));
            }

            // The trigger is removed before the column.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.RemoveSynchUpdateTrigger, tableSchema, tableName));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.RemoveIsSynchedColumn, tableSchema, tableName));
            return itemsChanged;
        }

        // Removes the synchronization objects from a specified table on the SQL database,
        // optionally deleting the items that were not synchronized.
        public int DropTableSynchronizationObjects(string tableSchema, string tableName, bool deleteItems)
        {
            int itemsChanged = 0;

            if (deleteItems)
            {
                // Same order as the content-item variant, but the delete template takes only the
                // schema and table, with no ID column or site collection.
                itemsChanged = _dataContext.ExecuteCommand(String.Format(Queries.ClearNonSynchedData, tableSchema, tableName));
            }

            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.RemoveSynchUpdateTrigger, tableSchema, tableName));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.RemoveIsSynchedColumn, tableSchema, tableName));
            return itemsChanged;
        }

        // Ensures that the database exist before attempting to confirm that tables
        // and schema exist.
        public void EnsureDatabaseExists()
        {
            // The braceless nesting means the DataException is thrown only when the flag is still
            // false and DatabaseExists returns false. Otherwise the flag is set to true, so after
            // one success the check is skipped for every later call.
            if( !_databaseCreated )
                if (!this._dataContext.DatabaseExists())
                {
                    throw new DataException("Database does not exist.");
                }

            _databaseCreated = true;
        }

        // Verifies a specified schema exist in the SQL database.
        public bool VerifySchemaExists(string schemaName)
        {
            // Every verify method calls EnsureDatabaseExists first, so a missing database surfaces
            // as a DataException rather than as a false result.
            EnsureDatabaseExists();
            bool result = false;
            result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifySchemaExists, schemaName)).FirstOrDefault() > 0);

            return result;
        }

        // Verifies the if the content item table for the content item definition
        // configured in SharePoint exist in the SQL database.
        static List<string> _verifiedTableList = new List<string>();
        /// <summary>
        /// The cache key is the connection string plus "ContentItem", without tableSchema, so once
        /// the table is found in one schema the same database counts as verified for any schema.
        /// Only positive results are cached; a missing table is queried again on each call.
        /// </summary>
        public bool VerifyContentItemTableExists(string tableSchema)
        {
            EnsureDatabaseExists();

            bool result = false;

            // This key is the same one VerifyTableExists builds for the table name "ContentItem",
            // so a success from either method satisfies the other.
            if (_verifiedTableList.Contains(_connectionString + "ContentItem"))
            {
                result = true;
            }
            else
            {
                result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifyContentItemTableExists, tableSchema)).FirstOrDefault() > 0);

                if (result)
                    _verifiedTableList.Add(_connectionString + "ContentItem");
            }

            return result;
        }

        // Verifies the if the content item tag table exist in the SQL database.
        public bool VerifyContentItemTagTableExists(string tableSchema)
        {
            EnsureDatabaseExists();

            bool result = false;

            if (_verifiedTableList.Contains(_connectionString + "ContentItemTag"))
            {
                result = true;
            }
            else
            {
                // Uses a dedicated template, while the feature tables below use the general
                // VerifyTableExists template with a fixed name.
                result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifyContentItemTagTableExists, tableSchema)).FirstOrDefault() > 0);

                if (result)
                    _verifiedTableList.Add(_connectionString + "ContentItemTag");
            }
            return result;
        }
        public bool VerifyContentItemFeatureLocationTableExists(string tableSchema)
        {
            EnsureDatabaseExists();

            bool result = false;
            if (_verifiedTableList.Contains(_connectionString + "ContentItemFeatureLocation"))
            {
                result = true;
            }
            else
            {
                // The table name is fixed, so this is equivalent to VerifyTableExists(tableSchema,
                // "ContentItemFeatureLocation"), and both share one cache key.
                result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifyTableExists, tableSchema, "ContentItemFeatureLocation")).FirstOrDefault() > 0);

                if (result)
                    _verifiedTableList.Add(_connectionString + "ContentItemFeatureLocation");
            }
            return result;
        }

        public bool VerifyContentItemFeatureOnTagTableExists(string tableSchema)
        {
            EnsureDatabaseExists();

            bool result = false;
            if (_verifiedTableList.Contains(_connectionString + "ContentItemFeatureOnTag"))
            {
                result = true;
            }
            else
            {
                // Same pattern as the feature-location check, with the fixed name
                // "ContentItemFeatureOnTag".
                result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifyTableExists, tableSchema, "ContentItemFeatureOnTag")).FirstOrDefault() > 0);

                if (result)
                    _verifiedTableList.Add(_connectionString + "ContentItemFeatureOnTag");
            }
            return result;
        }

        // Clean the column name by removing any special characters.
        private string GetColumnName(SqlMappedField field)
        {
            // An explicit Column setting wins, and the name is then used unchanged.
            if (!string.IsNullOrEmpty(field.Column))
            {
                return field.Column;
            }

            // Otherwise every non-word and whitespace character is stripped from Name, then the
            // text "_x0020_" is removed. Underscores are word characters, so "Start_x0020_Date"
            // survives the regex and becomes "StartDate"; "Start Date" also becomes "StartDate".
            return Regex.Replace(field.Name, @"[\W\s]", "").Replace("_x0020_", "");
        }

        // Clean the table name by removed any special characters.
        private string GetTableName(string typeName)
        {
            // Strips non-word characters, so "Press Release" becomes "PressRelease", while
            // underscores are kept.
            return Regex.Replace(typeName, @"[\W\s]", "");
        }

        /// <summary>
        /// Builds the column list for an association insert whose two ID values fill slots {3} and
        /// {4} of the InsertAssociation template.
        /// </summary>
        public void InsertAssociation(string tableSchema, string tableName, string firstColumnName, string firstId, string secondColumnName, string secondId)
        {
            string columnNames = "";
            string impliedColumNameFormat = "[{0}],";
            int columnIndex = 0;

            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, tableName))
            {

                // Only the first two table columns are considered; any further columns are
                // skipped. The first column is always added.
                if (columnIndex == 0)
                {
                    columnNames += string.Format(impliedColumNameFormat, tableColumn.Name);
                }
                else if (columnIndex == 1 && tableColumn.Name == firstColumnName)
                {
                    // If the second column is firstColumnName, it is moved in front. For columns
                    // PostID, TagID with firstColumnName "TagID", the list becomes
                    // "[TagID],[PostID]". Otherwise the order stays as in the table.
                    columnNames = string.Format(impliedColumNameFormat, tableColumn.Name) + columnNames;
                }
                else if (columnIndex == 1)
                {
                    columnNames += string.Format(impliedColumNameFormat, tableColumn.Name);
                }

                columnIndex++;
            }

            columnNames = columnNames.TrimEnd(',');
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.InsertAssociation, tableSchema, tableName, columnNames, firstId, secondId));
        }

        // Insert an item in any specified content item table with a list of initialization values.
        public void InsertItem(string tableSchema, string tableName, Hashtable values)
        {
            // Same construction as InsertAttachment, but with no excluded column and with extra
            // handling for sql_variant, date and bit columns.
            string columnNames = "";
            string columnValues = "";
            string columnNameFormat = "[{0}],";
            string columnValueFormat;
            string value;

            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, tableName))
            {
                columnValueFormat = "{0},";

                if (values.ContainsKey(tableColumn.Name))
                {
                    columnNames += string.Format(columnNameFormat, tableColumn.Name);

                    value = values[tableColumn.Name].ToString();

                    if (tableColumn.DataType.Contains("sql_variant"))
                    {
                        // A sql_variant value is expected as a type name, a semicolon and a
                        // one-character separator, then the value. "string; Hello" gives type
                        // "string" and value "Hello". A value with no semicolon makes index [1]
                        // throw IndexOutOfRangeException.
                        string type = value.Split(";".ToCharArray(), 2)[0];
                        value = value.Split(";".ToCharArray(), 2)[1].Remove(0, 1);

                        switch (type)
                        {
                            case "string":
                                // DataType is changed only on the TableColumn returned by this
                                // call's query, so later formatting treats the variant as that
                                // concrete type.
                                tableColumn.DataType = "text";
                                break;
                            case "datetime":
                                tableColumn.DataType = "date";
                                break;
                            // Maps "1" to "true" and any other text to "false", so the bit branch
                            // below turns it back into 1 or 0. An unrecognized type name keeps
                            // DataType "sql_variant", which matches no branch below, so the value
                            // is written unquoted.
                            case "boolean":
                                tableColumn.DataType = "bit";
                                value = value.Equals("1") ? "true" : "false";
                                break;
                        }
                    }

                    // The substring tests match char, varchar, nchar, nvarchar, text and ntext.
                    // The uniqueidentifier test here is an exact, case-sensitive comparison,
                    // unlike InsertAttachment's case-insensitive one.
                    if (tableColumn.DataType.Contains("char") || tableColumn.DataType.Contains("text") || tableColumn.DataType == "uniqueidentifier")
                    {
                        columnValueFormat = "'{0}',";
                        value = value.Replace("'", "''");
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        value = "null";
                    }
                    else if (tableColumn.DataType.Contains("date"))
                    {
                        // Any type containing "date" matches, including datetime and
                        // smalldatetime. DateTime.Parse reads the value in the current culture,
                        // then it is rewritten as month/day/year with a 24-hour time and converted
                        // by SQL Server style 101, which reads month first. An unparsable value
                        // throws FormatException.
                        columnValueFormat = "convert(datetime, '{0}', 101),";
                        DateTime date = DateTime.Parse(value);
                        value = date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (tableColumn.DataType == "bit")
                    {
                        // bool.Parse accepts "True" or "false" in any case, so a Boolean's
                        // ToString works, but "1" or "0" throws FormatException. Numeric and other
                        // types skip every branch and are written as their raw text.
                        value = bool.Parse(value) ? "1" : "0";
                    }

                    columnValues += string.Format(columnValueFormat, value);
                }
            }

            columnValues = columnValues.TrimEnd(',');
            columnNames = columnNames.TrimEnd(',');

            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Insert Item: " + string.Format(Queries.InsertItem, tableSchema, tableName, columnNames, columnValues));
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.InsertItem, tableSchema, tableName, columnNames, columnValues));
        }

        /// <summary>
        /// Formats values exactly like InsertItem against the fixed ContentItem table, but runs the
        /// statement as a query and returns its first string.
        /// </summary>
        public string InsertContentItem(string tableSchema, Hashtable values)
        {
            string columnNames = "";
            string columnValues = "";
            string columnNameFormat = "[{0}],";
            string columnValueFormat;
            string value;

            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, "ContentItem"))
            {
                columnValueFormat = "{0},";

                if (values.ContainsKey(tableColumn.Name))
                {
                    columnNames += string.Format(columnNameFormat, tableColumn.Name);

                    value = values[tableColumn.Name].ToString();

                    if (tableColumn.DataType.Contains("sql_variant"))
                    {
                        string type = value.Split(";".ToCharArray(), 2)[0];
                        value = value.Split(";".ToCharArray(), 2)[1].Remove(0, 1);

                        switch (type)
                        {
                            case "string":
                                tableColumn.DataType = "text";
                                break;
                            case "datetime":
                                tableColumn.DataType = "date";
                                break;
                            case "boolean":
                                tableColumn.DataType = "bit";
                                value = value.Equals("1") ? "true" : "false";
                                break;
                        }
                    }

                    if (tableColumn.DataType.Contains("char") || tableColumn.DataType.Contains("text") || tableColumn.DataType == "uniqueidentifier")
                    {
                        columnValueFormat = "'{0}',";
                        value = value.Replace("'", "''");
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        value = "null";
                    }
                    else if (tableColumn.DataType.Contains("date"))
                    {
                        columnValueFormat = "convert(datetime, '{0}', 101),";
                        DateTime date = DateTime.Parse(value);
                        value = date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (tableColumn.DataType == "bit")
                    {
                        value = bool.Parse(value) ? "1" : "0";
                    }

                    columnValues += string.Format(columnValueFormat, value);
                }
            }

            columnValues = columnValues.TrimEnd(',');
            columnNames = columnNames.TrimEnd(',');

            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Insert ContentItem Item: " + string.Format(Queries.InsertItem, tableSchema, "ContentItem", columnNames, columnValues));
            // DefaultIfEmpty().First() returns null when the statement yields no rows; otherwise
            // it returns whatever string the InsertItem template's first row carries.
            return _dataContext.ExecuteQuery<string>(SlamItemContext.CommitActivity, String.Format(Queries.InsertItem, tableSchema, "ContentItem", columnNames, columnValues)).DefaultIfEmpty().First();
        }

        // Update an item in any specified content item table by a known identifier
        // with a list of update values.
        public bool UpdateItem(string tableSchema, string tableName, string id, Hashtable values)
        {
            // idColumn ends up as the table's first column, which the UpdateItem template uses in
            // slot {4} as the key for id in slot {3}.
            string columnValues = "";
            string idColumn = "";
            string columnValueFormat;
            string value;

            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, tableName))
            {
                if (string.IsNullOrEmpty(idColumn))
                {
                    idColumn = tableColumn.Name;
                }

                // The format is reset for each column because the branches below replace it with
                // quoted or converted forms.
                columnValueFormat = "[{0}] = {1},";

                if (values.ContainsKey(tableColumn.Name))
                {
                    value = values[tableColumn.Name].ToString();

                    if (tableColumn.DataType.Contains("sql_variant"))
                    {
                        string type = value.Split(";".ToCharArray(), 2)[0];
                        value = value.Split(";".ToCharArray(), 2)[1].Remove(0, 1);

                        switch (type)
                        {
                            case "string":
                                tableColumn.DataType = "text";
                                break;
                            case "datetime":
                                tableColumn.DataType = "date";
                                break;
                            case "boolean":
                                tableColumn.DataType = "bit";
                                value = value.Equals("1") ? "true" : "false";
                                break;
                        }
                    }

                    if (tableColumn.DataType.Contains("char") || tableColumn.DataType.Contains("text") || tableColumn.DataType == "uniqueidentifier")
                    {
                        columnValueFormat = "[{0}] = '{1}',";
                        value = value.Replace("'", "''");
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        value = "null";
                    }
                    else if (tableColumn.DataType.Contains("date"))
                    {
                        columnValueFormat = "[{0}] = convert(datetime, '{1}', 101),";
                        DateTime date = DateTime.Parse(value);
                        value = date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (tableColumn.DataType == "bit")
                    {
                        value = bool.Parse(value) ? "1" : "0";
                    }

                    // For columns ID, Title and IsActive with values Title = "A'B" and IsActive =
                    // true, this gives "[Title] = 'A''B',[IsActive] = 1" with idColumn "ID".
                    // Columns absent from values are left unchanged.
                    columnValues += string.Format(columnValueFormat, tableColumn.Name, value);
                }
            }

            columnValues = columnValues.TrimEnd(',');

            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Update Item: " + string.Format(Queries.UpdateItem, tableSchema, tableName, columnValues, id, idColumn));
            int itemsChanged = _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.UpdateItem, tableSchema, tableName, columnValues, id, idColumn));
            // Returns true only when the update touched at least one row, so an id with no match
            // yields false rather than an exception.
            return itemsChanged > 0;
        }

        public void InsertContentItemFeatureLocationItem(string tableSchema, string id, string featureLocationId, int featureLevel)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Insert ContentItem FeatureLocation Association Item: " + string.Format(Queries.InsertContentItemFeatureItem, tableSchema, "ContentItemFeatureLocation", "FeatureLocationID", id, featureLocationId, featureLevel));
            // Shares the InsertContentItemFeatureItem template with the feature-on-tag method.
            // Only the table name and the second ID column name, FeatureLocationID, differ;
            // featureLevel fills slot {5} as an integer.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.InsertContentItemFeatureItem, tableSchema, "ContentItemFeatureLocation", "FeatureLocationID", id, featureLocationId, featureLevel));
        }

        public void InsertContentItemFeatureOnTagItem(string tableSchema, string id, string tagId, int featureLevel)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Insert ContentItem Feature On Tag Association Item: " + string.Format(Queries.InsertContentItemFeatureItem, tableSchema, "ContentItemFeatureOnTag", "TagID", id, tagId, featureLevel));
            // Same template with table ContentItemFeatureOnTag and column TagID.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.InsertContentItemFeatureItem, tableSchema, "ContentItemFeatureOnTag", "TagID", id, tagId, featureLevel));
        }
        public void InsertContentItemTagItem(string tableSchema, string id, string tagId)
        {
            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Insert ContentItem Tag Association Item: " + string.Format(Queries.InsertContentItemTagItem, tableSchema,id,tagId));
            // The tag association template takes only the schema and the two IDs; the table and
            // column names live in the template.
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.InsertContentItemTagItem, tableSchema, id, tagId));
        }

        public void DeleteContentItems(string tableSchema, string tableName, string id)
        {
            string idColumn = "";
            // The key column is always the first column of ContentItem, whatever tableName is, and
            // the delete on tableName matches id against that column name. If ContentItem returns
            // no columns, idColumn stays empty.
            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, "ContentItem"))
            {
                idColumn = tableColumn.Name;
                break;
            }
            _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.DeleteItem, tableSchema, tableName, id, idColumn));
        }

        // Update an item in the specified content item table by its
        // generated unique identifier with a list of update values.
        public bool UpdateContentItem(string tableSchema, string id, Hashtable values)
        {
            string columnValues = "";
            string idColumn = "";
            string columnValueFormat;
            string value;

            // Same SET-list construction as UpdateItem, fixed to the ContentItem table, whose
            // first column is the key.
            foreach (TableColumn tableColumn in RetrieveOrderedColumnNamesForTable(tableSchema, "ContentItem"))
            {
                if (string.IsNullOrEmpty(idColumn))
                {
                    idColumn = tableColumn.Name;
                }

                columnValueFormat = "[{0}] = {1},";
                if (values.ContainsKey(tableColumn.Name))
                {
                    value = values[tableColumn.Name].ToString();

                    if (tableColumn.DataType.Contains("sql_variant"))
                    {
                        string type = value.Split(";".ToCharArray(), 2)[0];
                        value = value.Split(";".ToCharArray(), 2)[1].Remove(0, 1);

                        switch (type)
                        {
                            case "string":
                                tableColumn.DataType = "text";
                                break;
                            case "datetime":
                                tableColumn.DataType = "date";
                                break;
                            case "boolean":
                                tableColumn.DataType = "bit";
                                value = value.Equals("1") ? "true" : "false";
                                break;
                        }
                    }

                    if (tableColumn.DataType.Contains("char") || tableColumn.DataType.Contains("text") || tableColumn.DataType == "uniqueidentifier")
                    {
                        columnValueFormat = "[{0}] = '{1}',";
                        value = value.Replace("'", "''");
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        value = "null";
                    }
                    else if (tableColumn.DataType.Contains("date"))
                    {
                        columnValueFormat = "[{0}] = convert(datetime, '{1}', 101),";
                        DateTime date = DateTime.Parse(value);
                        value = date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (tableColumn.DataType == "bit")
                    {
                        value = bool.Parse(value) ? "1" : "0";
                    }

                    columnValues += string.Format(columnValueFormat, tableColumn.Name, value);
                }
            }

            columnValues = columnValues.TrimEnd(',');

            ILogger logger = ComponentService.GetInstance<ILogger>();
            logger.LogMessage("Information", "Update Content Item: " + string.Format(Queries.UpdateItem, tableSchema, "ContentItem", columnValues, id, idColumn));
            // Returns true only when at least one ContentItem row was changed.
            int itemsChanged = _dataContext.ExecuteCommand(SlamItemContext.CommitActivity, String.Format(Queries.UpdateItem, tableSchema, "ContentItem", columnValues, id, idColumn));
            return itemsChanged > 0;
        }

        // Executes a query for obtaining ordered table column information from the database.
        private IEnumerable<TableColumn> RetrieveOrderedColumnNamesForTable(string tableSchema, string tableName)
        {
            // Callers depend on the returned order: the update and delete methods take the first
            // row as the key column, and InsertAssociation reads only the first two. Each call
            // runs a fresh query, so column changes made by the Create and Update methods are seen
            // at once.
            return _dataContext.ExecuteQuery<TableColumn>(SlamItemContext.CommitActivity, String.Format(Queries.RetreiveOrderedColumnsNamesForTable, tableSchema, tableName));
        }

        // Retrieves a specific user identifier on a content user table in the database.
        public int RetrieveUserId(string tableSchema, string username, string name)
        {
            // Single quotes in both names are doubled before formatting. FirstOrDefault returns 0
            // when no matching user row exists.
            return _dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, String.Format(Queries.RetrieveUserId, tableSchema, username.Replace("'", "''"), name.Replace("'", "''"))).FirstOrDefault();
        }

        // Verifies if a specified table name in a specified table schema exists in the SQL database.
        public bool VerifyTableExists(string tableSchema, string tableName)
        {
            // Shares _verifiedTableList with the named verify methods, keyed by connection string
            // plus table name and not by schema. Only found tables are cached, so a later check
            // for a missing table queries again.
            EnsureDatabaseExists();

            bool result = false;
            if (_verifiedTableList.Contains(_connectionString + tableName))
            {
                result = true;
            }
            else
            {
                result = (_dataContext.ExecuteQuery<int>(SlamItemContext.CommitActivity, string.Format(Queries.VerifyTableExists, tableSchema, tableName)).FirstOrDefault() > 0);

                if (result)
                    _verifiedTableList.Add(_connectionString + tableName);
            }

            return result;
        }
    }
}
