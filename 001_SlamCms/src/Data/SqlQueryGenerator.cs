/*
 * Builds one T-SQL script from a QueryParameters object. The script has optional temp-table
 * statements for tag and relatedness filters, followed by a single select assembled from separate
 * select, from, where and order builders. Generate runs the temp-table steps before FirtStep,
 * because the main statement joins those #tables by name. The join methods repeat the same
 * emptiness checks as the temp-table methods, so each table is always paired with its join. The
 * time taken to build the text is kept for QueryBuildElapsedTime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using SlamCms.Common;

namespace SlamCms.Data {
	internal class SqlQueryGenerator {
		private StringBuilder _tempTablesBuilder;
		private StringBuilder _firstStepSelectBuilder;
		private StringBuilder _firstStepFromBuilder, _firstStepWhereBuilder, _firstStepOrderBuilder;
		private readonly QueryParameters _parameters;
		/// <summary>
		/// Set only at the end of Generate and zero before then.
		/// </summary>
		private TimeSpan _queryBuildElapsedTime;

		public SqlQueryGenerator(QueryParameters parameters) {
			_parameters = parameters;
		}

		/// <summary>
		/// Shortcut for callers that don't need the elapsed time, since the instance is discarded.
		/// </summary>
		public static string Generate(QueryParameters parameters) {
			return new SqlQueryGenerator(parameters).Generate();
		}

		public TimeSpan QueryBuildElapsedTime{ get { return _queryBuildElapsedTime; } }

		public string Generate() {
			var sw = Stopwatch.StartNew();
			_tempTablesBuilder = new StringBuilder();
			AddTempTableForTaggedWithAll();
			AddTempTableForTaggedWithAny();
			AddRelatedToContentItem();
			var sql = FirtStep();
			// The temp-table statements come first so the #tables exist by the time the select
			// that joins them runs.
			var fullSql = _tempTablesBuilder.ToString() + Environment.NewLine + sql;
			sw.Stop();
			_queryBuildElapsedTime = sw.Elapsed;
			return fullSql;
		}
		protected string FirtStep() {
			_firstStepSelectBuilder = new StringBuilder();
			_firstStepSelectBuilder.Append("select ");
			// In count-only mode the column list is replaced by count(1), and AddOrder adds no
			// order by.
			if(_parameters.CountOnly) {
				_firstStepSelectBuilder.AppendLine(" count(1)");
			} else {
				AddTake();
				AddSelectFields();
				AddSelectFeatureLevelForOrdering();
				AddSelectForN1();
				AddSelect();
			}
			_firstStepFromBuilder = new StringBuilder();
			_firstStepFromBuilder.AppendLine("from ContentItem with (nolock)");
			// List is joined only when a site or zone filter needs List.SiteID.
			if(_parameters.Sites.Any() || _parameters.Zones.Any())
				_firstStepFromBuilder.AppendLine("inner join [SLAM].[List] List with (nolock) on List.ListID = ContentItem.ListID");
			AddJoinForTaggedWithAll();
			AddJoinForTaggedWithAny();
			if(!_parameters.RelatedToContentItemId.IsNullOrEmpty())
				_firstStepFromBuilder.AppendLine("inner join #RelatedContentItems rci with (nolock) on rci.ContentItemId = ContentItem.ContentItemId");
			AddContentItemChildTables();
			// This join yields one row per tag, so an item repeats once for each of its tags; that
			// is why AddTake omits top when tags are included.
			if(_parameters.IncludeTags)
				_firstStepFromBuilder.AppendLine("left join ContentItemTag with (nolock) on ContentItemTag.ContentItemId = ContentItem.ContentItemId");
			_firstStepWhereBuilder = new StringBuilder();
			// FilterStatus writes the "where" keyword, and every later filter begins with "and",
			// so it must run first.
			FilterStatus();
			FilterLists();
			FilterSites();
			FilterZones();
			FilterContentTypes();
			FilterFeaturedOnTag();
			FilterFeaturedOnAnyTag();
			FilterFeaturedOnLocation();
			FilterAdditional();
			FilterContentItemsIds();
			_firstStepOrderBuilder = new StringBuilder();
			AddOrder();
			// Every select fragment ends with a comma, for example "-10 FeatureLevel,". Trailing
			// whitespace and the final comma are therefore trimmed before the from clause is
			// appended.
			var sql = _firstStepSelectBuilder.ToString().TrimEnd().TrimEnd(',') + Environment.NewLine +
					   _firstStepFromBuilder + _firstStepWhereBuilder + Environment.NewLine +
					   _firstStepOrderBuilder;
			return sql;
		}
		protected void AddTake() {
			// Only a positive Take limits rows, and only when tag rows are not multiplying the
			// items.
			if(_parameters.Take > 0 && !_parameters.IncludeTags)
				_firstStepSelectBuilder.AppendLine("top {0}".F(_parameters.Take));
		}
		protected void AddSelectFields() {
			var selectBuilder = _firstStepSelectBuilder;

			AddSelectContentTypeDiscriminator(selectBuilder);

			//content item fields
			AddSelectFields(selectBuilder, typeof (ContentItem), false);

			//content type fields
			var filteredContentTypes = GetFilteredContentTypes();

			// Every known type contributes its columns. Types outside the filtered set emit nulls
			// under the same aliases, so the column list has one fixed shape whatever the filter.
			foreach(var contentType in _parameters.KnownContentTypes) {
				var nullValues = !contentType.In(filteredContentTypes);
				AddSelectFields(selectBuilder, contentType, nullValues);
			}
		}
		/// <summary>
		/// Returns the requested ContentTypes when any are given, otherwise all known types.
		/// </summary>
		protected IList<Type> GetFilteredContentTypes() {
			//show all fields of the known types so the ContentMapper can be used with child queries
			var types = _parameters.KnownContentTypes.ToList();
			//unless there are the content types specified
			if(_parameters.ContentTypes.Any())
				types = _parameters.ContentTypes.ToList();
			return types;
		}
		protected void AddSelectContentTypeDiscriminator(StringBuilder selectBuilder) {
			//none of the content types are specified
			if(!_parameters.KnownContentTypes.Any()) {
				// With no known types there is nothing to discriminate, so the column is a
				// constant empty string.
				selectBuilder.AppendLine("'' {0},".F("ContentTypeDiscriminator"));
				return;
			}

			//specific content types
			selectBuilder.Append("case ");
			// The case picks the first filtered type whose left-joined table matched. An item with
			// a row only in the Article table gets 'Article'; with no match, the case yields null.
			foreach(var ct in GetFilteredContentTypes())
				selectBuilder.AppendLine("when {0}.ContentItemId is not null then '{0}' ".F(ct.Name));
			selectBuilder.AppendLine("end {0},".F("ContentTypeDiscriminator"));
		}
		protected void AddSelectFields(StringBuilder selectBuilder, Type type, bool nullValues = false) {
			var prefix = type.Name;
			// Columns are aliased 'TypeName.Property'; AddOrder relies on this when it orders by
			// 'ContentItem.ModifiedDate'.
			var properties = ContentTypeCollection.GetProperties(type, "FeatureLevel");
			foreach(var property in properties)
				if(nullValues)
					selectBuilder.AppendLine("null '{0}.{1}',".F(prefix, property));
				else
					selectBuilder.AppendLine("[{0}].[{1}] '{0}.{1}',".F(prefix, property));
		}
		protected void AddTempTableForTaggedWithAll() {
			if(!_parameters.TaggedWithAll.Any())
				return;
			var taggedWithAll = _parameters.TaggedWithAll.ToSqlIn();
			// The drop lets the script rerun on a connection where the #table still exists. The
			// having clause keeps only items with at least as many matching tag rows as
			// identifiers requested, so three identifiers require three matching tags.
			var sql = @"if OBJECT_ID('tempdb..#ContentItemsTaggedWithAll') is not null
							drop table #ContentItemsTaggedWithAll

						select cit.ContentItemId, count(cit.TagID) SharedTags
						into #ContentItemsTaggedWithAll
						from ContentItemTag cit with (nolock)
						inner join Tag t with (nolock) on t.TagID = cit.TagID
						where t.Identifier in ({0})
						group by cit.ContentItemID
						having COUNT(1) >= {1}".F(taggedWithAll, _parameters.TaggedWithAll.Count);
			_tempTablesBuilder.AppendLine(sql);
		}
		protected void AddJoinForTaggedWithAll() {
			if(!_parameters.TaggedWithAll.Any())
				return;
			_firstStepFromBuilder.AppendLine("inner join #ContentItemsTaggedWithAll ContentItemsTaggedWithAll on ContentItem.ContentItemId = ContentItemsTaggedWithAll.ContentItemId");
		}
		protected void AddTempTableForTaggedWithAny() {
			if(!_parameters.TaggedWithAny.Any())
				return;
			var taggedWithAll = _parameters.TaggedWithAny.ToSqlIn();
			// Unlike the tagged-with-all table, there is no having clause, so a single matching
			// tag is enough.
			var sql = @"if OBJECT_ID('tempdb..#ContentItemsTaggedWithAny') is not null
							drop table #ContentItemsTaggedWithAny

						select cit.ContentItemId, count(cit.TagID) SharedTags
						into #ContentItemsTaggedWithAny
						from ContentItemTag cit with (nolock)
						inner join Tag t with (nolock) on t.TagID = cit.TagID
						where t.Identifier in ({0})
						group by cit.ContentItemID".F(taggedWithAll);
			_tempTablesBuilder.AppendLine(sql);
		}
		protected void AddJoinForTaggedWithAny() {
			if(!_parameters.TaggedWithAny.Any())
				return;
			_firstStepFromBuilder.AppendLine("inner join #ContentItemsTaggedWithAny ContentItemsTaggedWithAny on ContentItem.ContentItemId = ContentItemsTaggedWithAny.ContentItemId");
		}
		protected void AddSelectFeatureLevelForOrdering() {
			//order by
			if(!_parameters.OrderByFeatureOnTagLevel.IsNullOrEmpty()) {
				// When the item has no feature entry for that tag, -10 is used. A tag level takes
				// precedence over a location level because of the return.
				_firstStepSelectBuilder.AppendLine(@"isnull((select FeatureLevel 
														from ContentItemFeatureOnTag cift with (nolock)
														inner join Tag t with (nolock) on t.TagID = cift.TagID
														where cift.ContentItemId = ContentItem.ContentItemId 
														and t.Identifier = '{0}'), -10) FeatureLevel,"
														.F(EscapeSqlLiteral(_parameters.OrderByFeatureOnTagLevel)));
				return;
			}

			if(!_parameters.OrderByFeatureOnLocationLevel.IsNullOrEmpty()) {
				_firstStepSelectBuilder.AppendLine(@"isnull((select FeatureLevel
														from ContentItemFeatureLocation cifl with (nolock)
														where cifl.ContentItemId = ContentItem.ContentItemId
														and cifl.FeatureLocationId = '{0}'), -10) FeatureLevel,"
														.F(EscapeSqlLiteral(_parameters.OrderByFeatureOnLocationLevel)));
				return;
			}
			// The constant keeps the FeatureLevel column present in every row shape.
			_firstStepSelectBuilder.AppendLine("-10 FeatureLevel,");
		}
		/// <summary>
		/// TagId is always selected, holding null when ContentItemTag is not joined.
		/// </summary>
		void AddSelectForN1() {
			if(_parameters.IncludeTags)
				_firstStepSelectBuilder.AppendLine("ContentItemTag.TagId TagId, ");
			else
				_firstStepSelectBuilder.AppendLine("null TagId,");
		}
		/// <summary>
		/// SharedTags comes from #RelatedContentItems when relating, and is otherwise 0.
		/// </summary>
		protected void AddSelect() {
			if(_parameters.RelatedToContentItemId.IsNullOrEmpty())
				_firstStepSelectBuilder.AppendLine("0 SharedTags,");
			else
				_firstStepSelectBuilder.AppendLine("rci.SharedTags,");
		}
		protected void AddContentItemChildTables() {
			//don't use the filtered content types here because every child
			//table will have methods to access and we need to show null values
			//in the select when it doesn't apply to the object being pulled
			//using the ContentMapper
			var contentTypes = _parameters.KnownContentTypes;
			//unless there are the content types specified
			if(_parameters.ContentTypes.Any())
				contentTypes = _parameters.ContentTypes;

			// Each type's table is named after the type, matching the prefixes used in
			// AddSelectFields and the discriminator case. Left joins keep items that have no row
			// in a given type table.
			foreach(var type in contentTypes) {
				var tableName = type.Name;
				_firstStepFromBuilder.AppendLine("left join {0} with (nolock) on {0}.ContentItemId = ContentItem.ContentItemId".F(tableName));
			}
		}
		protected void AddOrder() {
			if(_parameters.CountOnly)
				return;

			// OrderBy is inserted as given and wins outright. Otherwise relatedness ordering
			// applies, then feature level, then modified date alone.
			if(!_parameters.OrderBy.IsNullOrEmpty()) {
				_firstStepOrderBuilder.AppendLine("order by {0}".F(_parameters.OrderBy));
				return;
			}
			if(!_parameters.RelatedToContentItemId.IsNullOrEmpty()) {
				_firstStepOrderBuilder.AppendLine("order by rci.SharedTags desc, 'ContentItem.ModifiedDate' desc");
				return;
			}
			if(!_parameters.OrderByFeatureOnTagLevel.IsNullOrEmpty() || !_parameters.OrderByFeatureOnLocationLevel.IsNullOrEmpty()) {
				_firstStepOrderBuilder.AppendLine("order by FeatureLevel desc, 'ContentItem.ModifiedDate' desc");
				return;
			}
			_firstStepOrderBuilder.AppendLine("order by 'ContentItem.ModifiedDate' desc");
		}
		protected void FilterStatus() {
			//the status filter is custom where as the rest of the statuses match up to the content 
			//item status id for the joins

			//ALL ITEMS
			if(_parameters.Status == SlamCms.Data.FilterStatus.All) {
				_firstStepWhereBuilder.AppendLine("where 1 = 1");
			}
			//DRAFT ITEMS
			else if(_parameters.Status == SlamCms.Data.FilterStatus.Draft) {
				// Draft covers all four statuses that come before publishing.
				var statusIds = (new[] { 
					(int)ContentItemStatus.Draft, 
					(int)ContentItemStatus.Pending, 
					(int)ContentItemStatus.ReadyToPublish,
					(int)ContentItemStatus.PendingContentEntry 
				}).ToSqlIn();
				_firstStepWhereBuilder.AppendLine("where ContentItem.StatusID in ({0})".F(statusIds));
			}
			//LIVE AND NOT EXPIRED
			else if(_parameters.Status == SlamCms.Data.FilterStatus.LiveAndNotExpired) {
				_firstStepWhereBuilder.AppendLine("where ContentItem.StatusID = {0} and (ContentItem.ExpirationDate is null or ContentItem.ExpirationDate > GETDATE())"
						.F((int)ContentItemStatus.Live));
			}
			//LIVE ITEMS INCLUDING EXPIRED
			else if(_parameters.Status == SlamCms.Data.FilterStatus.Live) {
				_firstStepWhereBuilder.AppendLine("where ContentItem.StatusID = {0}".F((int)ContentItemStatus.Live));
			}
			//PREVIEW MODE ITEMS
			else if(_parameters.Status == SlamCms.Data.FilterStatus.PreviewMode) {
				// Keeps an item when it is neither live nor retired, or when no other row naming
				// it as PrimaryContentItemId has a status other than live.
				_firstStepWhereBuilder.AppendLine("where (ContentItem.StatusID not in ({0},{1}) or not exists (select 1 from ContentItem c1 with (nolock) where c1.PrimaryContentItemId = ContentItem.ContentItemId and c1.StatusID != {0}))"
					.F((int)ContentItemStatus.Live, (int)ContentItemStatus.Retired));
			}
			//LIVE AND RETIRED ITEM
			else if(_parameters.Status == SlamCms.Data.FilterStatus.LiveOrRetired) {
				var statusIds = (new[] { 
					(int)ContentItemStatus.Live, 
					(int)ContentItemStatus.Retired 
				}).ToSqlIn();
				_firstStepWhereBuilder.AppendLine("where ContentItem.StatusID in ({0})".F(statusIds));
			}
			//LIVE OR RETIRED, EACH WITH THE ITEMS STILL PENDING
			else if(_parameters.Status == SlamCms.Data.FilterStatus.PublishedWithPending || _parameters.Status == SlamCms.Data.FilterStatus.RetiredWithPending) {
				// Only the first status differs between the two modes: live for published, retired
				// for retired.
				var statusIds = (new[] { 
					_parameters.Status == SlamCms.Data.FilterStatus.PublishedWithPending ? (int)ContentItemStatus.Live : (int)ContentItemStatus.Retired,
					(int)ContentItemStatus.Draft, 
					(int)ContentItemStatus.Pending, 
					(int)ContentItemStatus.ReadyToPublish,
					(int)ContentItemStatus.PendingContentEntry 
				}).ToSqlIn();
				_firstStepWhereBuilder.AppendLine("where ContentItem.StatusID in ({0})".F(statusIds));
			}
			//a value with no filter above would leave the later "and" conditions without a where
			else {
				throw new NotSupportedException("Unknown content status filter {0}.".F(_parameters.Status));
			}
		}
		protected void FilterLists() {
			if(!_parameters.Lists.Any())
				return;
			//native filter
			var lists = _parameters.Lists.ToSqlIn();
			_firstStepWhereBuilder.AppendLine("and ContentItem.ListID in ({0})".F(lists));
		}
		protected void FilterSites() {
			if(!_parameters.Sites.Any())
				return;
			//native filter
			var sites = _parameters.Sites.ToSqlIn();
			_firstStepWhereBuilder.AppendLine("and List.SiteID in ({0})".F(sites));
		}
		protected void FilterZones() {
			if(!_parameters.Zones.Any())
				return;
			var zones = _parameters.Zones.ToSqlIn();
			_firstStepWhereBuilder.AppendLine(@"and exists (select 1 from ZoneSite where SiteID = List.SiteID and ZoneID in ({0}))".F(zones));
		}
		protected void FilterContentTypes() {
			if(!_parameters.ContentTypes.Any())
				return;
			//has some rows in the result set. This specified a specific content item type has been selected
			var selects = _parameters.ContentTypes.Select(i => "{0}.ContentItemId".F(i.Name));
			var wheres = selects.ToSqlIn(false);
			// coalesce returns the first non-null ContentItemId among the selected type tables. An
			// item with no row in any of them falls back to '' and is excluded.
			_firstStepWhereBuilder.AppendLine("and coalesce({0}, '') <> ''".F(wheres));
		}
		protected void FilterFeaturedOnTag() {
			if(_parameters.FeaturedOnAllTags.Count == 0)
				return;
			// Each tag adds its own exists clause joined by "and", so the item must satisfy every
			// tag condition.
			foreach(var ft in _parameters.FeaturedOnAllTags) {
				_firstStepWhereBuilder.AppendLine(@"and exists (select 1 
													from ContentItemFeatureOnTag cift with (nolock) 
													inner join Tag t with (nolock) on t.TagID = cift.TagID
													where cift.ContentItemId = ContentItem.ContentItemId 
													and t.Identifier = '{0}' and cift.FeatureLevel {1} {2})"
													.F(EscapeSqlLiteral(ft.TagIdentifier), ft.FilterOperator.ToString(), ft.FeatureLevel));
			}
		}
		protected void FilterFeaturedOnAnyTag() {
			if(_parameters.FeaturedOnAnyTags.Count == 0)
				return;
			// The any-tag conditions are or-ed inside one parenthesised group, so they combine
			// with the surrounding "and" filters as a single term.
			_firstStepWhereBuilder.AppendLine("and (");
			foreach(var ft in _parameters.FeaturedOnAnyTags) {
				_firstStepWhereBuilder.AppendLine(@"exists (select 1 
													from ContentItemFeatureOnTag cift with (nolock) 
													inner join Tag t with (nolock) on t.TagID = cift.TagID
													where cift.ContentItemId = ContentItem.ContentItemId 
													and t.Identifier = '{0}' and cift.FeatureLevel {1} {2})"
													.F(EscapeSqlLiteral(ft.TagIdentifier), ft.FilterOperator.ToString(), ft.FeatureLevel));
				// The "or" separator is left out after the last entry so the group closes cleanly.
				if(ft != _parameters.FeaturedOnAnyTags.LastOrDefault())
					_firstStepWhereBuilder.AppendLine("or");
			}
			_firstStepWhereBuilder.AppendLine(")");
		}
		protected void FilterFeaturedOnLocation() {
			var ft = _parameters.FeaturedOnLocation;
			if(ft == null)
				return;
			_firstStepWhereBuilder.AppendLine(@"and exists (select 1 
												from ContentItemFeatureLocation cifl with (nolock) 
												where cifl.ContentItemId = ContentItem.ContentItemId 
												and cifl.FeatureLocationId = '{0}' and cifl.FeatureLevel {1} {2})"
													.F(EscapeSqlLiteral(ft.Location), ft.FilterOperator.ToString(), ft.FeatureLevel));
		}
		protected void FilterAdditional() {
			// Each entry is appended as raw SQL after "and".
			foreach(var item in _parameters.AdditionalFilters)
				_firstStepWhereBuilder.AppendLine("and {0}".F(item));
		}
		protected void FilterContentItemsIds() {
			if(_parameters.ContentItemIds.Count == 0)
				return;
			var statusIds = _parameters.ContentItemIds.ToSqlIn();
			// The given ids are matched against PrimaryContentItemId rather than ContentItemId.
			_firstStepWhereBuilder.AppendLine("and ContentItem.PrimaryContentItemId in ({0})".F(statusIds));
		}
		protected void AddTempTable(string sql) {
			_tempTablesBuilder.Append(sql);
		}
		protected void AddTempTable<T>(StringBuilder sb, string name, T[] values) {
			sb.AppendLine("create table #{0} ( Value {1} not null )".F(name, ""));
			foreach(var value in values)
				sb.AppendLine("insert into #{0} values ({1})".F(name, value));
		}
		protected void AddRelatedToContentItem() {
			if(_parameters.RelatedToContentItemId.IsNullOrEmpty())
				return;

			// Collects items that share at least one relatable tag with the given item, excluding
			// the item itself. SharedTags counts those shared tags and is later used for ordering.
			var sql = @"if OBJECT_ID('tempdb..#RelatedContentItems') is not null
							drop table #RelatedContentItems

						select cit.ContentItemId, count(cit.TagID) SharedTags
						into #RelatedContentItems
						from ContentItemTag cit with (nolock)
						inner join ContentItemTag citr with (nolock) on citr.TagID = cit.TagID and citr.ContentItemID = '{0}' 
						inner join (select distinct TagId
									from TagHierarchyPosition thp with (nolock) 
									inner join TagCategory tc with (nolock) on tc.TagCategoryId = thp.TagCategoryId
									where tc.IsRelatable = 1) X on X.TagID = citr.TagId
						where cit.ContentItemID != '{0}'
						group by cit.ContentItemID".F(EscapeSqlLiteral(_parameters.RelatedToContentItemId));
			_tempTablesBuilder.Append(sql);
		}
		private static string EscapeSqlLiteral(object value) {
			// Doubles single quotes so that a value placed between quotes stays a single literal;
			// for example, O'Neil becomes O''Neil.
			return Convert.ToString(value).Replace("'", "''");
		}
	}
}
