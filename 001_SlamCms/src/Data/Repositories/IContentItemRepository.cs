/*
 * Writes to stored content items: their tags and their expiration dates.
 */
using System;

namespace SlamCms.Data.Repositories
{
    public interface IContentItemRepository
    {
        void SaveTags(ContentItem item);
        void UpdateExpirationDate(string contentItemId, DateTime? expirationDate, int userId);
    }
}
