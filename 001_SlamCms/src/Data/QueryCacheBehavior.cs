namespace SlamCms.Data
{
    /// <summary>
    /// Whether QueryBuilder keeps a query result in the data context cache (keys starting with
    /// "SLAMCMS_Query", cleared by DataContextCache.InvalidateQueries). Every value but Disabled
    /// caches; the default is CacheResults.
    /// </summary>
    public enum QueryCacheBehavior
    {
        /// <summary>The result is read from and saved to the cache.</summary>
        CacheResults = 0,
        UseCache = CacheResults,

        /// <summary>Used by the SharePoint pages; cached like CacheResults.</summary>
        OutputCacheByWeb = 1,

        /// <summary>Used for single-item lookups; cached like CacheResults.</summary>
        ById = 2,

        /// <summary>The query always runs and its result is not cached.</summary>
        Disabled = 3
    }
}
