using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Dapper;
using SlamCms.Common;

namespace SlamCms.Data
{
    /// <summary>
    /// Runs SQL against the content database. Each call opens its own connection through the
    /// DbProviderFactory named by the connection's provider, so pooling and temp tables follow
    /// the provider's rules. Rows are mapped to objects by column name with Dapper.
    /// </summary>
    public class Database
    {
        public const string DefaultProviderName = "System.Data.SqlClient";

        private readonly SlamCmsConfiguration _configuration;

        public Database(DataContext dataContext)
        {
            Ensure.ArgumentNotNull(dataContext, "dataContext");
            _configuration = dataContext.Configuration;
        }

        /// <summary>
        /// How long the last command took to execute, up to its first row for ExecuteReader with a
        /// callback, or with all rows read for the other members.
        /// </summary>
        public TimeSpan LastCommandExecutionTime { get; private set; }

        /// <summary>
        /// A new, closed connection to the content database. The repositories take it; Dapper
        /// opens and closes it around each call.
        /// </summary>
        public IDbConnection CreateConnection()
        {
            return CreateConnection(_configuration);
        }

        /// <summary>
        /// Every row of a table, mapped by column name. The table defaults to the type name; a
        /// plain name is bracketed ("User" becomes [User]), a schema-qualified one such as
        /// [SLAM].[List] is used as written. orderBy is an SQL order list such as "DisplayOrder".
        /// </summary>
        public IEnumerable<T> RetrieveAll<T>(string table = null, string orderBy = "")
        {
            if (table.IsNullOrEmpty())
                table = typeof(T).Name;

            if (table.IndexOf('[') < 0 && table.IndexOf('.') < 0)
                table = "[{0}]".F(table);

            var sql = "select * from {0}".F(table);
            if (!orderBy.IsNullOrEmpty())
                sql += " order by {0}".F(orderBy);

            return Query<T>(sql);
        }

        /// <summary>
        /// Runs the SQL and maps every row; a single-column result maps to simple types such as
        /// string or int. param supplies @-parameters by property name.
        /// </summary>
        public IEnumerable<T> Query<T>(string sql, object param = null)
        {
            using (var connection = CreateConnection())
            {
                var stopwatch = Stopwatch.StartNew();
                var items = connection.Query<T>(sql, param, buffered: true).ToList();
                stopwatch.Stop();
                LastCommandExecutionTime = stopwatch.Elapsed;
                return items;
            }
        }

        public IEnumerable<T> ExecuteReader<T>(string sql, object param = null)
        {
            return Query<T>(sql, param);
        }

        /// <summary>
        /// Runs the SQL and hands the open reader to read. Connection and reader are closed when
        /// read returns.
        /// </summary>
        public void ExecuteReader(string sql, Action<IDataReader> read)
        {
            Ensure.ArgumentNotNull(read, "read");

            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;

                    var stopwatch = Stopwatch.StartNew();
                    using (var reader = command.ExecuteReader())
                    {
                        stopwatch.Stop();
                        LastCommandExecutionTime = stopwatch.Elapsed;
                        read(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the SQL and returns the number of rows affected.
        /// </summary>
        public int ExecuteNonQuery(string sql, object param = null)
        {
            using (var connection = CreateConnection())
            {
                var stopwatch = Stopwatch.StartNew();
                var affected = connection.Execute(sql, param);
                stopwatch.Stop();
                LastCommandExecutionTime = stopwatch.Elapsed;
                return affected;
            }
        }

        /// <summary>
        /// The first column of the first row, converted to T; null when there is no row or the
        /// value is NULL.
        /// </summary>
        public T? ExecuteScalar<T>(string sql, object param = null) where T : struct
        {
            using (var connection = CreateConnection())
            {
                var stopwatch = Stopwatch.StartNew();
                var value = connection.ExecuteScalar<T?>(sql, param);
                stopwatch.Stop();
                LastCommandExecutionTime = stopwatch.Elapsed;
                return value;
            }
        }

        /// <summary>
        /// Tag hits tracked over the last days, counted per tag id. Tags with no hits in that
        /// period are absent from the dictionary.
        /// </summary>
        public IDictionary<string, TagPopularity> RetrieveTagPopularities(int days)
        {
            const string sql = @"select TagId, count(1) Popularity
								from TrackTagHit with (nolock)
								where Date >= @FromDate
								group by TagId";

            var popularities = Query<TagPopularity>(sql, new { FromDate = DateTime.Now.AddDays(-days) });

            return popularities
                .Where(x => x.TagId != null)
                .ToDictionary(x => x.TagId, StringComparer.OrdinalIgnoreCase);
        }

        internal static IDbConnection CreateConnection(SlamCmsConfiguration configuration)
        {
            string connectionString, providerName;
            GetConnectionSettings(configuration, out connectionString, out providerName);

            var connection = DbProviderFactories.GetFactory(providerName).CreateConnection();
            if (connection == null)
                throw new InvalidOperationException("Provider {0} did not create a connection.".F(providerName));

            connection.ConnectionString = connectionString;
            return connection;
        }

        private static void GetConnectionSettings(SlamCmsConfiguration configuration, out string connectionString, out string providerName)
        {
            // A connection string set in code wins and is used with the SQL Server provider;
            // Environment.config is then not read at all.
            if (configuration != null && !configuration.ConnectionString.IsNullOrEmpty())
            {
                connectionString = configuration.ConnectionString;
                providerName = DefaultProviderName;
                return;
            }

            var environmentConnectionString = SlamCms.Configuration.ConfigurationManager.Environment.DefaultConnectionString;
            if (environmentConnectionString == null || environmentConnectionString.ConnectionString.IsNullOrEmpty())
                throw new InvalidOperationException("No connection string found. Set SlamCmsConfiguration.ConnectionString or add a connection string to Environment.config.");

            connectionString = environmentConnectionString.ConnectionString;
            providerName = environmentConnectionString.ProviderName.IsNullOrEmpty() ? DefaultProviderName : environmentConnectionString.ProviderName;
        }
    }
}
