/*
 * Loads the CMS's reference data (sites, site collections, lists, zones, content types, statuses,
 * feature locations, tags, tag trees, users and groups) from the database into a cache, links
 * related objects to each other, and serves the data back through typed properties that read the
 * cache by string key. The constructor calls EnsureCache, which runs LoadCore, LoadTags and
 * LoadUsers in that order. The order matters because later loaders read earlier results through
 * the properties: tag scopes read ContentTypes, and owned tags read Tags. Each loader returns
 * early when its cache keys are already present, so only missing data is fetched again. Query
 * builders, cloned tag trees and cached sitemaps are handed out from this context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Caching;
using SlamCms.Common;
using System.Web;
using SlamCms.Collections;
using Newtonsoft.Json.Serialization;
using Microsoft.IdentityModel;
using SlamCms.Configuration;
using SlamCms.Web.Sitemaps;

namespace SlamCms.Data
{
	public class DataContext : IDisposable
	{
		public DataContext() : this(SlamCmsConfiguration.Instance)
		{

		}

		/// <summary>
		/// Database is given this context and Cache is given the configuration before EnsureCache
		/// runs, because every loader uses both. Each construction therefore checks the cache and
		/// loads whatever entries are missing.
		/// </summary>
		public DataContext(SlamCmsConfiguration configuration)
		{
			Configuration = configuration;
			Database = new Database(this);
			Cache = new DataContextCache(configuration);

			EnsureCache();
		}

		/// <summary>
		/// Callers can run this again to refill entries that have expired or been removed. Each
		/// step skips itself when its keys are already cached.
		/// </summary>
		public void EnsureCache()
		{
			LoadCore();
			LoadTags();
			LoadUsers();
		}

		public SlamCmsConfiguration Configuration { get; private set; }
		public Database Database { get; private set; }
		public DataContextCache Cache { get; private set; }

		/// <summary>
		/// Each collection property reads the cache on every access rather than keeping a
		/// reference, so it returns whatever is currently cached under its key. The key must match
		/// the one used in the matching Cache.Save call.
		/// </summary>
		public CollectionWithKey<Guid, Site> Sites
		{
			get { return Cache.Get<CollectionWithKey<Guid, Site>>("Site"); }
		}

		public CollectionWithKey<Guid, SiteCollection> SiteCollections
		{
			get { return Cache.Get<CollectionWithKey<Guid, SiteCollection>>("SiteCollection"); }
		}

		public CollectionWithKey<Guid, List> Lists
		{
			get { return Cache.Get<CollectionWithKey<Guid, List>>("List"); }
		}

		public CollectionWithKey<string, Zone> Zones
		{
			get { return Cache.Get<CollectionWithKey<string, Zone>>("Zone"); }
		}

		public CollectionWithKey<string, ContentType> ContentTypes
		{
			get { return Cache.Get<CollectionWithKey<string, ContentType>>("ContentType"); }
		}

		public CollectionWithKey<string, FeatureLocation> FeatureLocations
		{
			get { return Cache.Get<CollectionWithKey<string, FeatureLocation>>("FeatureLocation"); }
		}

		public CollectionWithKey<string, SiteOrListDefault> SiteOrListDefaults
		{
			get { return Cache.Get<CollectionWithKey<string, SiteOrListDefault>>("SiteOrListDefault"); }
		}

		public CollectionWithKey<string, Tag> Tags
		{
			get { return Cache.Get<CollectionWithKey<string, Tag>>("Tag"); }
		}

		public IDictionary<string, TagCulture> TagCultures
		{
			get { return Cache.Get<IDictionary<string, TagCulture>>("TagCulture"); }
		}

		public CollectionWithKey<string, TagCategory> TagCategories
		{
			get { return Cache.Get<CollectionWithKey<string, TagCategory>>("TagCategory"); }
		}

		public CollectionWithKey<int, ContentItemStatus> Status
		{
			get { return Cache.Get<CollectionWithKey<int, ContentItemStatus>>("Status"); }
		}

		public CollectionWithKey<int, User> Users
		{
			get { return Cache.Get<CollectionWithKey<int, User>>("User"); }
		}

		public CollectionWithKey<int, Group> Groups
		{
			get { return Cache.Get<CollectionWithKey<int, Group>>("Group"); }
		}

		public CollectionWithKey<string, TagTree> TagTrees
		{
			get { return Cache.Get<CollectionWithKey<string, TagTree>>("TagTree"); }
		}



		/// <summary>
		/// Core collections are cached before feature locations because LoadFeatureLocations
		/// resolves its scope ids through the ContentTypes property.
		/// </summary>
		protected void LoadCore()
		{
			LoadCoreCollections();
			LoadFeatureLocations();
		}
		/// <summary>
		/// LoadTagsAndTrees needs ContentTypes from LoadCore. It must also finish before default
		/// tags and content type tags, which resolve tag ids through the Tags property.
		/// </summary>
		protected void LoadTags()
		{
			LoadTagsAndTrees();

			LoadDefaultTags();
			LoadContentTypeTags();
		}
		/// <summary>
		/// This runs last because owned tags resolve through Tags and group sites through the
		/// cached Site collection.
		/// </summary>
		protected void LoadUsers()
		{
			LoadUsersAndGroups();
		}








		protected void LoadCoreCollections()
		{
			// All seven collections are reloaded together if any one key is missing, because the
			// linking steps below need sites, lists, zones and site collections as one set.
			if (Cache.Contains("SiteOrListDefault", false) && Cache.Contains("List", false) && Cache.Contains("Status", false) && Cache.Contains("Site", false) && Cache.Contains("SiteCollection", false) && Cache.Contains("Zone", false) && Cache.Contains("ContentType", false))
				return;

			// Table names are given only where they differ from the class name: ContentItemStatus
			// rows come from Status, and lists, sites and site collections come from the SLAM
			// schema. The rest default to the type name.
			var statusValues = RetrieveCollectionWithKey<int, ContentItemStatus>(x => x.StatusID, "Status");
			var lists = RetrieveCollectionWithKey<Guid, List>(x => x.ListId, "[SLAM].[List]");
			var sites = RetrieveCollectionWithKey<Guid, Site>(x => x.SiteId, "[SLAM].[Site]");
			var siteCollections = RetrieveCollectionWithKey<Guid, SiteCollection>(x => x.SiteCollectionId, "[SLAM].[SiteCollection]");
			var zones = RetrieveCollectionWithKey<string, Zone>(x => x.ZoneId);
			var contentTypes = RetrieveCollectionWithKey<string, ContentType>(x => x.ContentTypeId);
			var siteOrListDefaults = RetrieveCollectionWithKey<string, SiteOrListDefault>(x => x.SiteOrListDefaultId);


			// Links are made on the fresh objects before they are saved, so the cached objects
			// already carry their navigation properties.
			LoadSitesAndZones(sites, zones);
			LoadSitesAndSiteCollections(sites, siteCollections);
			LoadListsAndSites(lists, sites);

			// cache
			Cache.Save("Status", statusValues, doNotExpire: false);
			Cache.Save("List", lists, doNotExpire: false);
			Cache.Save("Site", sites, doNotExpire: false);
			Cache.Save("SiteCollection", siteCollections, doNotExpire: false);
			Cache.Save("Zone", zones, doNotExpire: false);
			Cache.Save("ContentType", contentTypes, doNotExpire: false);
			Cache.Save("SiteOrListDefault", siteOrListDefaults, doNotExpire: false);
		}
		protected void LoadSitesAndZones(CollectionWithKey<Guid, Site> sites, CollectionWithKey<string, Zone> zones)
		{
			// ZoneSite rows form a many-to-many join, and grouping by ZoneID gives one group per
			// zone. For example, rows (Z1,S1), (Z1,S2) and (Z2,S1) give Z1 two sites and Z2 one,
			// and S1 ends with Zones [Z1, Z2].
			var zoneSites = Database.RetrieveAll<ZoneSite>();
			var zoneSitesGroups = zoneSites.GroupBy(x => x.ZoneID);
			Zone tmpZone;
			foreach (var zoneSitesGroup in zoneSitesGroups)
			{
				tmpZone = zones.Find(zoneSitesGroup.Key);

				// A join row whose zone id has no Zone record throws before any Cache.Save below,
				// so nothing from this load is cached.
				if (tmpZone == null)
					throw new Exception("Could not find zone {0}".F(zoneSitesGroup.Key));

				var siteIds = zoneSitesGroup.Select(x => x.SiteID).ToArray();
				if (siteIds != null && siteIds.Length > 0)
				{
					var tmpSites = sites.Find(siteIds).ToList();
					tmpZone.Sites = tmpSites;

					foreach (var tmpSite in tmpSites)
					{
						// Zones is created lazily because a site can belong to several zones and
						// is appended to once per zone group.
						if (tmpSite.Zones == null)
							tmpSite.Zones = new List<Zone>();
						tmpSite.Zones.Add(tmpZone);
					}
				}
				else
				{
					tmpZone.Sites = new List<Site>();
				}
			}
		}
		protected void LoadSitesAndSiteCollections(CollectionWithKey<Guid, Site> sites, CollectionWithKey<Guid, SiteCollection> siteCollections)
		{
			// Every site is grouped by its SiteCollectionId, so a site that points to an unknown
			// collection throws. Each site gets a back reference, and collections with no sites
			// keep their Sites value unchanged.
			foreach (var siteGroup in sites.GroupBy(x => x.SiteCollectionId))
			{
				var siteCollection = siteCollections.Find(siteGroup.Key);

				if (siteCollection == null)
					throw new Exception("Could not find site collection {0}".F(siteGroup.Key));

				foreach (var site in siteGroup)
				{
					site.SiteCollection = siteCollection;
				}

				siteCollection.Sites = siteGroup.ToList();
			}
		}
		protected void LoadListsAndSites(CollectionWithKey<Guid, List> lists, CollectionWithKey<Guid, Site> sites)
		{
			// This follows the site collection pattern: each list gets its Site, and each site
			// with lists gets its group as Lists. Sites without lists are left untouched.
			foreach (var listGroup in lists.GroupBy(x => x.SiteId))
			{
				var site = sites.Find(listGroup.Key);

				if (site == null)
					throw new Exception("Could not find site {0}".F(listGroup.Key));

				foreach (var list in listGroup)
				{
					list.Site = site;
				}

				site.Lists = listGroup.ToList();
			}
		}
		protected void LoadUsersAndGroups()
		{
			// Users and groups reload together when either key is missing, since users hold
			// references to the group objects built here.
			if (Cache.Contains("Group", false) && Cache.Contains("User", false))
				return;

			var userGroups = Database.RetrieveAll<UserGroup>();
			var ownedTags = Database.RetrieveAll<TagOwner>();
			var users = RetrieveCollectionWithKey<int, User>(x => x.UserId);
			var groups = RetrieveCollectionWithKey<int, Group>(x => x.GroupId);
			var groupSites = Database.RetrieveAll<GroupSite>();
			// Sites come from the entry filled by LoadCoreCollections, so this method must run
			// after LoadCore.
			var sites = Cache.Get<CollectionWithKey<Guid, Site>>("Site");


			// groups
			foreach (var groupSite in groupSites.GroupBy(x => x.GroupId))
			{
				var tmpGroup = groups.Find(groupSite.Key);

				if (tmpGroup == null)
					throw new Exception("Could not find group {0}".F(groupSite.Key));

				var siteIds = groupSite.Select(x => x.SiteId).ToArray();

				if (siteIds != null && siteIds.Length > 0)
				{
					var tmpSites = sites.Find(siteIds).ToList();
					tmpGroup.Sites = tmpSites;
				}
				else
				{
					tmpGroup.Sites = new List<Site>();
				}
			}

			// users
			foreach (var userGroup in userGroups.GroupBy(x => x.UserId))
			{
				var tmpUser = users.Find(userGroup.Key);

				if (tmpUser == null)
					throw new Exception("Could not find user {0}".F(userGroup.Key));


				var groupIds = userGroup.Select(x => x.GroupId).ToArray();

				if (groupIds != null && groupIds.Length > 0)
				{
					var tmpGroups = groups.Find(groupIds).ToList();
					tmpUser.Groups = tmpGroups;
				}
				else
				{
					tmpUser.Groups = new List<Group>();
				}
			}

			// users (owned tags)
			foreach (var userOwnedTags in ownedTags.GroupBy(x => x.UserId))
			{
				var tmpUser = users.Find(userOwnedTags.Key);

				if (tmpUser == null)
					throw new Exception("Could not find user {0}".F(userOwnedTags.Key));


				var tagIds = userOwnedTags.Select(x => x.TagId).ToArray();


				if (tagIds != null && tagIds.Length > 0)
				{
					// Tags resolves through the cache, so owned tags depend on LoadTags having run
					// earlier in EnsureCache.
					var tmpTags = Tags.Find(tagIds).ToList();
					tmpUser.OwnedTags = tmpTags;
				}
				else
				{
					tmpUser.OwnedTags = new List<Tag>();
				}
			}


			// save the cache
			Cache.Save("User", users, doNotExpire: false);
			Cache.Save("Group", groups, doNotExpire: false);
		}
		protected void LoadFeatureLocations()
		{
			if (Cache.Contains("FeatureLocation", false))
				return;

			var featureLocations = RetrieveCollectionWithKey<string, FeatureLocation>(x => x.FeatureLocationId);
			var scopes = Database.RetrieveAll<FeatureLocationScope>();

			foreach (var scopeGroup in scopes.GroupBy(x => x.FeatureLocationId))
			{
				var featureLocation = featureLocations.Find(scopeGroup.Key);

				if (featureLocation == null)
					throw new Exception("Could not find feature location {0}".F(scopeGroup.Key));

				var contentTypeIds = scopeGroup.Select(x => x.ContentTypeId).ToArray();
				if (contentTypeIds != null && contentTypeIds.Length > 0)
				{
					var tmpContentTypes = ContentTypes.Find(contentTypeIds).ToList();
					featureLocation.Scopes = tmpContentTypes;
				}
				else
				{
					featureLocation.Scopes = new List<ContentType>();
				}
			}

			Cache.Save("FeatureLocation", featureLocations, doNotExpire: false);
		}
		protected void LoadDefaultTags()
		{
			// The raw DefaultTag rows are cached under DefaultTag as the marker that this step has
			// run. The links themselves are written onto the objects returned by the
			// SiteOrListDefaults property.
			if (Cache.Contains("DefaultTag", false))
				return;

			var defaults = Database.RetrieveAll<DefaultTag>();


			foreach (var defaultTags in defaults.GroupBy(x => x.SiteOrListDefaultId))
			{
				var parent = SiteOrListDefaults.Find(defaultTags.Key);

				if (parent == null)
					throw new Exception("Could not find site or list default {0}".F(defaultTags.Key));


				var tagIds = defaultTags.Select(x => x.TagId).ToArray();

				if (tagIds != null && tagIds.Length > 0)
				{
					var tmpTags = Tags.Find(tagIds).ToList();


					parent.DefaultTags = tmpTags;
				}
				else
				{
					parent.DefaultTags = new List<Tag>();
				}
			}

			// No doNotExpire argument is passed here, unlike the core saves, so the cache's
			// default applies.
			Cache.Save("DefaultTag", defaults);
		}
		protected void LoadContentTypeTags()
		{
			if (Cache.Contains("ContentTypeTag", false))
				return;

			// Mirrors LoadDefaultTags for content types: ContentTypeTag rows grouped by
			// ContentTypeId set each content type's DefaultTags, and the rows are cached under
			// ContentTypeTag as the done marker.
			var defaults = Database.RetrieveAll<ContentTypeTag>();


			foreach (var defaultTags in defaults.GroupBy(x => x.ContentTypeId))
			{
				var parent = ContentTypes.Find(defaultTags.Key);

				if (parent == null)
					throw new Exception("Could not find content type {0}".F(defaultTags.Key));


				var tagIds = defaultTags.Select(x => x.TagId).ToArray();

				if (tagIds != null && tagIds.Length > 0)
				{
					var tmpTags = Tags.Find(tagIds).ToList();

					parent.DefaultTags = tmpTags;
				}
				else
				{
					parent.DefaultTags = new List<Tag>();
				}
			}

			Cache.Save("ContentTypeTag", defaults);
		}
		protected void LoadTagsAndTrees()
		{
			// Five keys are checked, and if any one is missing, categories, tags, both culture
			// maps and the tag trees are all rebuilt.
			if (Cache.Contains("TagCategory", false) && Cache.Contains("Tag", false) && Cache.Contains("TagCulture", false) && Cache.Contains("TagCategoryCulture", false) && Cache.Contains("TagTree", false))
				return;



			var categories = RetrieveCollectionWithKey<string, TagCategory>(x => x.TagCategoryId, orderBy: "DisplayOrder");
			// Tags are keyed by TagId and kept in the order RetrieveTags returns, which is by
			// popularity when that setting is on.
			var tags = new CollectionWithKey<string, Tag>(x => x.TagId, RetrieveTags());
			var tagScopes = Database.RetrieveAll<TagScope>();
			// Culture lookups use a composite key of id, an underscore and the culture. For
			// example, tag t1 with culture en-US becomes t1_en-US, and ToDictionary throws on a
			// repeated pair.
			var tagCultures = Database.RetrieveAll<TagCulture>().ToDictionary(x => x.TagId + "_" + x.Culture);
			var tagCategoryCultures = Database.RetrieveAll<TagCategoryCulture>().ToDictionary(x => x.TagCategoryId + "_" + x.Culture);




			foreach (var scopeGroup in tagScopes.GroupBy(x => x.TagId))
			{
				var tag = tags.Find(scopeGroup.Key);

				if (tag == null)
					throw new Exception("Could not find tag {0}".F(scopeGroup.Key));

				var contentTypeIds = scopeGroup.Select(x => x.ContentTypeId).ToArray();
				if (contentTypeIds != null && contentTypeIds.Length > 0)
				{
					var tmpContentTypes = ContentTypes.Find(contentTypeIds).ToList();
					tag.Scopes = tmpContentTypes;
				}
				else
				{
					tag.Scopes = new List<ContentType>();
				}
			}



			// The tag tree is built only after these entries are saved. The builder receives this
			// context, so anything it reads through the context's properties is already present.
			Cache.Save("TagCategory", categories);
			Cache.Save("Tag", tags);
			Cache.Save("TagCulture", tagCultures);
			Cache.Save("TagCategoryCulture", tagCategoryCultures);

			// build the tag tree
			{
				var builder = new TagTreeBuilder(this);


				var allTags = new CollectionWithKey<string, TagTree>(x => x.TagTreeId, builder.BuildAll());

				Cache.Save("TagTree", allTags);
			}


		}

		// begin: helpers
		protected CollectionWithKey<TKey, TValue> RetrieveCollectionWithKey<TKey, TValue>(Func<TValue, TKey> keySelector, string tableName = null, string orderBy = "") where TValue : class, new()
		{
			// When tableName is null the class name is used, so Zone reads table Zone. orderBy is
			// passed through unchanged, including the empty default.
			var items = Database.RetrieveAll<TValue>(tableName ?? typeof(TValue).Name, orderBy);

			var collection = new CollectionWithKey<TKey, TValue>(keySelector, items);

			return collection;
		}
		protected IList<Tag> RetrieveTags()
		{
			// Tags are fetched sorted by DisplayName so that the later popularity sort, which is
			// stable, keeps alphabetical order among tags with equal Order.
			IList<Tag> tags = Database.RetrieveAll<Tag>(orderBy: "DisplayName").ToList();

			tags = OrderTagsByPopularity(tags);

			return tags;
		}
		protected IList<Tag> OrderTagsByPopularity(IList<Tag> tags)
		{
			// When popularity is disabled the DisplayName order is kept. The setting defaults to
			// enabled and the window defaults to 30 days.
			var popularitySettingEnabled = ConfigurationHelpers.GetEnvironmentSetting<bool>("TagPopularity.Enabled", true);
			if (!popularitySettingEnabled)
				return tags;


			var tagPopularityDays = ConfigurationHelpers.GetEnvironmentSetting<int>("TagPopularity.Days", 30);

			var popularity = this.Database.RetrieveTagPopularities(tagPopularityDays);


			TagPopularity p;
			foreach (var tag in tags)
			{
				// Only tags with a popularity entry get a new Order; the rest keep their existing
				// value. For example, A=2, B=5, C=2 sorts to B, A, C, because OrderByDescending
				// keeps A before C.
				if (popularity.TryGetValue(tag.TagId, out p))
					tag.Order = p.Popularity;
			}

			return tags.OrderByDescending(t => t.Order).ToList();
		}

		protected T GetSitemapInternal<T>(string sitemapId = null) where T : Sitemap
		{
			if (sitemapId == null)
			{
				// default to trying to find a sitemap with the Name without the Sitemap suffix

				sitemapId = typeof(T).Name;
				// For example, NewsSitemap becomes News. The match ignores case and removes
				// everything from the last occurrence of Sitemap to the end.
				if (sitemapId.EndsWith("Sitemap", StringComparison.InvariantCultureIgnoreCase))
					sitemapId = sitemapId.Remove(sitemapId.LastIndexOf("Sitemap", StringComparison.InvariantCultureIgnoreCase));
			}

			// A null result counts as a miss: the sitemap is then built for this context and
			// cached under SITEMAP_ plus the id, so later calls with the same id reuse it.
			var sitemap = Cache.Get<T>("SITEMAP_{0}".F(sitemapId));

			if (sitemap == null)
			{
				sitemap = Sitemap.Build<T>(this, sitemapId);
				Cache.Save("SITEMAP_{0}".F(sitemapId), sitemap);
			}

			return sitemap;
		}
		// end: helpers


		public QueryBuilder CreateQuery()
		{
			var builder = new QueryBuilder(this);

			// Expired content is filtered out only when expiration is enabled and showing expired
			// content is not. With the defaults (true, false) the query gets LiveAndNotExpired;
			// any other combination gets Live.
			bool expiration = ConfigurationHelpers.GetEnvironmentSetting("ContentExpiration.Enabled", true);
			bool showExpired = ConfigurationHelpers.GetEnvironmentSetting("ContentExpiration.ShowExpiredContent", false);
			if (expiration && !showExpired)
				builder.FilterStatus(FilterStatus.LiveAndNotExpired);
			else
				builder.FilterStatus(FilterStatus.Live);

			return builder;
		}
		
		public TagTree GetTagTree(string zoneId = null)
		{
			TagTree foundTagTree;
			
			// With no zone, the first tree in TagTrees is used. Otherwise the zone's TagTreeId
			// selects the tree, and an unknown zone id, or no matching tree, throws.
			if (zoneId.IsNullOrEmpty())
				foundTagTree = TagTrees.FirstOrDefault();
			else
			{
				var zone = Zones.Where(z => z.ZoneId == zoneId).FirstOrDefault();

				if (zone == null)
					throw new Exception("ZoneId {0} not found.".F(zoneId));

				foundTagTree = TagTrees.Where(t => t.TagTreeId == zone.TagTreeId).FirstOrDefault();
			}

			if (foundTagTree == null)
				throw new Exception("Could not find tag tree.");


			// The caller receives the clone, with Context set to this context.
			var tmp = (TagTree)foundTagTree.Clone();
			tmp.Context = this;
			return tmp;
		}

		public Sitemap GetSitemap(string sitemapId)
		{
			// A null sitemapId makes GetSitemapInternal derive the id from the type name.
			return GetSitemap<Sitemap>(sitemapId);
		}
		public T GetSitemap<T>(string sitemapId) where T : Sitemap
		{
			return GetSitemapInternal<T>(sitemapId);
		}


		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes a second Dispose call return at once; no other state is released
			// here.
			if (this._disposed == true)
				return;

			this._disposed = true;
		}

		private bool _disposed = false;

		#endregion

	}
}
