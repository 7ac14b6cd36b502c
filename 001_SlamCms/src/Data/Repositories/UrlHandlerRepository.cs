/*
 * Reads and writes UrlHandler rows through Dapper over an injected connection, which the
 * repository stores but never opens, closes or disposes itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;

namespace SlamCms.Data.Repositories
{
    public class UrlHandlerRepository : IUrlHandlerRepository
    {
        private readonly IDbConnection _dbConnection;

        public UrlHandlerRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public IEnumerable<UrlHandler> GetAll()
        {
            // The nolock hint reads without shared locks, so uncommitted rows may appear in the
            // result.
            String sql = @"select * from [dbo].[UrlHandler] with (nolock)";

            return _dbConnection.Query<UrlHandler>(sql, new { });
        }

        public UrlHandler Get(Int32 urlHandlerId)
        {
            // Looks the row up by the property UrlHandler marks with [Key].
            return _dbConnection.Get<UrlHandler>(urlHandlerId);
        }

        public void Save(UrlHandler urlHandler)
        {
            // Always inserts; an existing row is never updated through this method.
            _dbConnection.Insert(urlHandler);
        }

        public void Remove(Int32 urlHandlerId)
        {
            // An id with no matching row deletes nothing and raises no error, as the affected
            // count is ignored.
            _dbConnection.Execute("delete from [dbo].[UrlHandler] where UrlHandlerId = @UrlHandlerId", new
            {
                UrlHandlerId = urlHandlerId
            });
        }
    }
}
