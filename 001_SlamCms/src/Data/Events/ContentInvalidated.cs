/*
 * Domain event carrying a content item id, set at construction and read-only afterwards.
 */
using System;

using SlamCms.DomainEvents;

namespace SlamCms.Data.Events
{
    public class ContentInvalidated : IDomainEvent
    {
        public ContentInvalidated(String primaryContentItemId)
        {
            PrimaryContentItemId = primaryContentItemId;
        }

        public String PrimaryContentItemId { get; private set; }
    }
}
