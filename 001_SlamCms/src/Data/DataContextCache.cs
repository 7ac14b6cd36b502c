/*
 * Wraps whatever ICacheManager the configuration's service registry supplies and adds "SLAMCMS_"
 * to each key passed to Contains, Get, Save and Invalidate, so its entries share one key namespace
 * in the store. The manager is looked up again on every call. When no manager is registered, reads
 * return false or null and writes and removals do nothing. The grouped invalidators remove fixed
 * entries by exact key, while sitemap and query entries are cleared by a prefix scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlamCms.Caching;
using SlamCms.Common;
using SlamCms.Services;

namespace SlamCms.Data
{
    public class DataContextCache
    {
        private readonly SlamCmsConfiguration _configuration;

        internal DataContextCache(SlamCmsConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Because the lookup runs on every call, a manager registered after construction is still
        /// found.
        /// </summary>
        private ICacheManager GetCacheManager()
        {
            return _configuration.Services.GetService<ICacheManager>();
        }

        public bool Contains(string key, bool allowDirty = true)
        {
            var manager = GetCacheManager();
            if (manager == null)
                return false;

            return manager.Contains("SLAMCMS_{0}".F(key), allowDirty);
        }

        public T Get<T>(string key, bool allowDirty = true) where T : class
        {
            var manager = GetCacheManager();
            if (manager == null)
                return null;

            return manager.Get<T>("SLAMCMS_{0}".F(key), allowDirty);
        }

        public void Save<T>(string key, T instance, TimeSpan? timeout = null, bool sliding = false) where T : class
        {
            var manager = GetCacheManager();
            if (manager == null)
                return;

            manager.Save("SLAMCMS_{0}".F(key), instance, timeout, sliding);
        }

        /// <summary>
        /// doNotExpire false gives the entry DefaultExpiration; true keeps it until invalidated.
        /// </summary>
        public void Save<T>(string key, T instance, bool doNotExpire) where T : class
        {
            // The cast gives both branches of the conditional the type TimeSpan?; without it, null
            // and TimeSpan have no common type.
            Save(key, instance, doNotExpire ? (TimeSpan?)null : DefaultExpiration);
        }

        public static readonly TimeSpan DefaultExpiration = TimeSpan.FromHours(1);

        public void Invalidate(string key)
        {
            var manager = GetCacheManager();
            if (manager == null)
                return;

            manager.Remove("SLAMCMS_{0}".F(key));
        }

        public void InvalidateTags()
        {
            // These are exact-key removals, so only an entry saved under exactly "Tag" is removed;
            // a key such as "Tag_5" stays.
            Invalidate("TagTree");
            Invalidate("Tag");
            Invalidate("TagCategory");
            Invalidate("TagCulture");
            Invalidate("TagCategoryCulture");
            Invalidate("DefaultTag");
            Invalidate("ContentTypeTag");
        }

        public void InvalidateUsers()
        {
            Invalidate("User");
            Invalidate("Group");
        }

        public void InvalidateCore()
        {
            Invalidate("SiteOrListDefault");
            Invalidate("ContentType");
            Invalidate("Status");
            Invalidate("List");
            Invalidate("Site");
            Invalidate("SiteCollection");
            Invalidate("Zone");
            Invalidate("FeatureLocation");
        }

        public void InvalidateSitemaps()
        {
            // The prefix is built here because InvalidateKeys adds nothing to it;
            // "SLAMCMS_Sitemap" matches "SLAMCMS_Sitemap_1", whereas a bare "Sitemap" would match
            // no key this class writes.
            InvalidateKeys("SLAMCMS_{0}".F("Sitemap"));
        }

        public void InvalidateQueries()
        {
            InvalidateKeys("SLAMCMS_{0}".F("Query"));
        }

        /// <summary>
        /// The prefix is matched against raw store keys, ignoring case, so it can also remove
        /// entries that were not saved through this class.
        /// </summary>
        public void InvalidateKeys(string startingWith)
        {
            var manager = GetCacheManager();
            if (manager == null)
                return;

            var keys = manager.Keys.Where(x => x.StartsWith(startingWith, StringComparison.InvariantCultureIgnoreCase));

            foreach (var k in keys)
            {
                manager.Remove(k);
            }
        }
    }
}
