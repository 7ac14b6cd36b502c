/*
 * Writes content item changes back to the database using Dapper: it replaces an item's tag links,
 * and it sets a new expiration date together with verification details.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;

using Dapper;

namespace SlamCms.Data.Repositories
{
    public class ContentItemRepository : IContentItemRepository
    {
        private readonly IDbConnection _connection;

        public ContentItemRepository(IDbConnection connection)
        {
            _connection = connection;
        }

        public void SaveTags(ContentItem item)
        {
            var parameters = new DynamicParameters();
            parameters.Add("ContentItemId", item.ContentItemId);

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("begin");
            sql.Append("DELETE FROM [ContentItemTag] WHERE ContentItemID = @ContentItemId ");

            int index = 0;
            foreach (var tag in item.Tags)
            {
                sql.AppendFormat(@"	begin 
											if not exists(select 1 from ContentItemTag where ContentItemID = @ContentItemId and TagID = @TagId{0})
												INSERT INTO [ContentItemTag] ([ContentItemID],[TagID]) VALUES (@ContentItemId, @TagId{0}) 
										end ", index);
                parameters.Add("TagId" + index, tag.TagId);
                index++;
            }

            sql.AppendLine("end");

            _connection.Execute(sql.ToString(), parameters);
        }

        public void UpdateExpirationDate(string contentItemId, DateTime? expirationDate, int userId)
        {
            // VerifiedDate takes the database server's clock through GETDATE(), and a null
            // expirationDate writes NULL.
            string sql = "UPDATE [ContentItem] SET ExpirationDate = @ExpirationDate, VerifiedDate = GETDATE(), VerifiedByUserId = @UserId WHERE ContentItemId = @ContentItemId";

            _connection.Execute(sql, new { ExpirationDate = expirationDate, UserId = userId, ContentItemId = contentItemId });
        }
    }
}
