namespace SlamCms.Data
{
    /// <summary>
    /// Which content item statuses a query returns. SqlQueryGenerator turns each value into the
    /// first WHERE condition. Several names are aliases of one value, because the web front end
    /// (NotExpired, Published), the SharePoint side (Any, Published) and the generator (All, Live,
    /// LiveAndNotExpired) name the same filters differently. The default is LiveAndNotExpired.
    /// </summary>
    public enum FilterStatus
    {
        /// <summary>Live items whose expiration date is empty or still ahead.</summary>
        LiveAndNotExpired = 0,
        NotExpired = LiveAndNotExpired,

        /// <summary>Live items, expired ones included.</summary>
        Live = 1,
        Published = Live,

        /// <summary>Items not yet live: draft, pending, ready to publish and pending content entry.</summary>
        Draft = 2,

        /// <summary>Items that are neither live nor retired, plus items that no non-live version points to.</summary>
        PreviewMode = 3,

        /// <summary>Live and retired items.</summary>
        LiveOrRetired = 4,

        /// <summary>Live items and the items still in a draft status.</summary>
        PublishedWithPending = 5,

        /// <summary>Retired items and the items still in a draft status.</summary>
        RetiredWithPending = 6,

        /// <summary>Every item, whatever its status.</summary>
        All = 7,
        Any = All
    }
}
