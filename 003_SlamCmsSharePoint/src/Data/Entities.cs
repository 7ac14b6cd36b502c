/*
 * Declares the Entity Framework model SlamCmsModel by attributes and opens a context over it.
 * EdmSchema marks the assembly as holding the attribute-mapped entity classes. Each
 * EdmRelationship names an association, its two ends, their classes and their multiplicities, so
 * the RelationshipManager calls in the entity classes resolve by name. The Entities context below
 * binds these types to the container "Entities" and hands out one cached ObjectSet per entity set.
 * The AddTo methods queue new rows for SaveChanges.
 */
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using SlamCms.SharePoint.Data;

[assembly: EdmSchema]
[assembly: EdmRelationship("SlamCmsModel", "FK_List_Site", "Site", RelationshipMultiplicity.One, typeof(Site), "List", RelationshipMultiplicity.Many, typeof(List))]
[assembly: EdmRelationship("SlamCmsModel", "FK_Site_SiteCollection", "SiteCollection", RelationshipMultiplicity.One, typeof(SiteCollection), "Site", RelationshipMultiplicity.Many, typeof(Site))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItem_List", "List", RelationshipMultiplicity.One, typeof(List), "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItem_ContentType0", "ContentType", RelationshipMultiplicity.One, typeof(ContentType), "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItem_Status1", "Status", RelationshipMultiplicity.One, typeof(Status), "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItem_User2", "User", RelationshipMultiplicity.One, typeof(User), "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItem_User3", "User", RelationshipMultiplicity.One, typeof(User), "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItem_User4", "User", RelationshipMultiplicity.ZeroOrOne, typeof(User), "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentType_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "ContentType", RelationshipMultiplicity.Many, typeof(ContentType))]
[assembly: EdmRelationship("SlamCmsModel", "FK_FeatureLocation_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "FeatureLocation", RelationshipMultiplicity.Many, typeof(FeatureLocation))]
[assembly: EdmRelationship("SlamCmsModel", "FK_Icon_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "Icon", RelationshipMultiplicity.Many, typeof(Icon))]
[assembly: EdmRelationship("SlamCmsModel", "FK_SiteOrListDefault_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "SiteOrListDefault", RelationshipMultiplicity.Many, typeof(SiteOrListDefault))]
[assembly: EdmRelationship("SlamCmsModel", "FK_TagCategory_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "TagCategory", RelationshipMultiplicity.Many, typeof(TagCategory))]
[assembly: EdmRelationship("SlamCmsModel", "FK_TagTree_List", "List", RelationshipMultiplicity.One, typeof(List), "TagTree", RelationshipMultiplicity.Many, typeof(TagTree))]
[assembly: EdmRelationship("SlamCmsModel", "FK_Tag_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "Tag", RelationshipMultiplicity.Many, typeof(Tag))]
[assembly: EdmRelationship("SlamCmsModel", "FK_Zone_List", "List", RelationshipMultiplicity.ZeroOrOne, typeof(List), "Zone", RelationshipMultiplicity.Many, typeof(Zone))]
[assembly: EdmRelationship("SlamCmsModel", "FK_Zone_TagTree", "TagTree", RelationshipMultiplicity.ZeroOrOne, typeof(TagTree), "Zone", RelationshipMultiplicity.Many, typeof(Zone))]
[assembly: EdmRelationship("SlamCmsModel", "FK_TagHierarchyPosition_Tag", "Tag", RelationshipMultiplicity.One, typeof(Tag), "TagHierarchyPosition", RelationshipMultiplicity.Many, typeof(TagHierarchyPosition))]
[assembly: EdmRelationship("SlamCmsModel", "FK_TagHierarchyPosition_TagCategory", "TagCategory", RelationshipMultiplicity.One, typeof(TagCategory), "TagHierarchyPosition", RelationshipMultiplicity.Many, typeof(TagHierarchyPosition))]
[assembly: EdmRelationship("SlamCmsModel", "FK_TagHierarchyPosition_TagTree", "TagTree", RelationshipMultiplicity.One, typeof(TagTree), "TagHierarchyPosition", RelationshipMultiplicity.Many, typeof(TagHierarchyPosition))]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItemFeatureOnTag_ContentItem", "ContentItem", RelationshipMultiplicity.One, typeof(ContentItem), "ContentItemFeatureOnTag", RelationshipMultiplicity.Many, typeof(ContentItemFeatureOnTag), true)]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItemFeatureOnTag_Tag", "Tag", RelationshipMultiplicity.One, typeof(Tag), "ContentItemFeatureOnTag", RelationshipMultiplicity.Many, typeof(ContentItemFeatureOnTag), true)]
[assembly: EdmRelationship("SlamCmsModel", "FK_ContentItemFeatureLocation_FeatureLocation", "FeatureLocation", RelationshipMultiplicity.One, typeof(FeatureLocation), "ContentItemFeatureLocation", RelationshipMultiplicity.Many, typeof(ContentItemFeatureLocation), true)]
[assembly: EdmRelationship("SlamCmsModel", "FK_TagCulture_TagCulture", "Tag", RelationshipMultiplicity.One, typeof(Tag), "TagCulture", RelationshipMultiplicity.Many, typeof(TagCulture), true)]
[assembly: EdmRelationship("SlamCmsModel", "ContentItemTag", "ContentItem", RelationshipMultiplicity.Many, typeof(ContentItem), "Tag", RelationshipMultiplicity.Many, typeof(Tag))]
[assembly: EdmRelationship("SlamCmsModel", "DefaultTag", "SiteOrListDefault", RelationshipMultiplicity.Many, typeof(SiteOrListDefault), "Tag", RelationshipMultiplicity.Many, typeof(Tag))]
[assembly: EdmRelationship("SlamCmsModel", "FeatureLocationScope", "FeatureLocation", RelationshipMultiplicity.Many, typeof(FeatureLocation), "ContentType", RelationshipMultiplicity.Many, typeof(ContentType))]
[assembly: EdmRelationship("SlamCmsModel", "GroupSite", "Group", RelationshipMultiplicity.Many, typeof(Group), "Site", RelationshipMultiplicity.Many, typeof(Site))]
[assembly: EdmRelationship("SlamCmsModel", "TagOwner", "User", RelationshipMultiplicity.Many, typeof(User), "Tag", RelationshipMultiplicity.Many, typeof(Tag))]
[assembly: EdmRelationship("SlamCmsModel", "TagScope", "Tag", RelationshipMultiplicity.Many, typeof(Tag), "ContentType", RelationshipMultiplicity.Many, typeof(ContentType))]
[assembly: EdmRelationship("SlamCmsModel", "TagTagTree", "Tag", RelationshipMultiplicity.Many, typeof(Tag), "TagTree", RelationshipMultiplicity.Many, typeof(TagTree))]
[assembly: EdmRelationship("SlamCmsModel", "UserGroup", "User", RelationshipMultiplicity.Many, typeof(User), "Group", RelationshipMultiplicity.Many, typeof(Group))]
[assembly: EdmRelationship("SlamCmsModel", "ZoneSite", "Zone", RelationshipMultiplicity.Many, typeof(Zone), "Site", RelationshipMultiplicity.Many, typeof(Site))]

namespace SlamCms.SharePoint.Data
{
    /// <summary>
    /// The ObjectContext over the SlamCms content database (model Data.SlamCms, container Entities).
    /// </summary>
    public partial class Entities : ObjectContext
    {
        /// <summary>
        /// "Entities" is the default container, so the bare set names passed to CreateObjectSet and
        /// AddObject below resolve against it. The connection string must be one Entity Framework
        /// accepts, either an EntityClient string carrying the metadata or a "name=" reference to
        /// one.
        /// </summary>
        public Entities(string connectionString) : base(connectionString, "Entities")
        {
            // With lazy loading on, reading a navigation property that is not loaded yet, such as
            // TagHierarchyPosition.Tag or Group.Sites, queries the database on first access. Code
            // that walks many items can therefore cost one round trip per item.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Each set is created on first read and cached in its field, so later reads return the
        /// same ObjectSet. The string must equal the entity set name in the "Entities" container,
        /// or CreateObjectSet throws.
        /// </summary>
        public ObjectSet<SiteCollection> SiteCollections { get { return _SiteCollections ?? (_SiteCollections = CreateObjectSet<SiteCollection>("SiteCollections")); } }
        /// <summary>
        /// Starts as null and is filled by the getter above; every set below follows the same
        /// pattern.
        /// </summary>
        private ObjectSet<SiteCollection> _SiteCollections;

        public ObjectSet<Site> Sites { get { return _Sites ?? (_Sites = CreateObjectSet<Site>("Sites")); } }
        private ObjectSet<Site> _Sites;

        public ObjectSet<Zone> Zones { get { return _Zones ?? (_Zones = CreateObjectSet<Zone>("Zones")); } }
        private ObjectSet<Zone> _Zones;

        public ObjectSet<User> Users { get { return _Users ?? (_Users = CreateObjectSet<User>("Users")); } }
        private ObjectSet<User> _Users;

        public ObjectSet<Group> Groups { get { return _Groups ?? (_Groups = CreateObjectSet<Group>("Groups")); } }
        private ObjectSet<Group> _Groups;

        public ObjectSet<Tag> Tags { get { return _Tags ?? (_Tags = CreateObjectSet<Tag>("Tags")); } }
        private ObjectSet<Tag> _Tags;

        /// <summary>
        /// Positions also carry ParentPositionID as a plain nullable integer rather than a
        /// navigation property. Linking a child to its parent therefore needs the parent's saved
        /// PositionID.
        /// </summary>
        public ObjectSet<TagHierarchyPosition> TagHierarchyPositions { get { return _TagHierarchyPositions ?? (_TagHierarchyPositions = CreateObjectSet<TagHierarchyPosition>("TagHierarchyPositions")); } }
        private ObjectSet<TagHierarchyPosition> _TagHierarchyPositions;

        public ObjectSet<TagCategory> TagCategories { get { return _TagCategories ?? (_TagCategories = CreateObjectSet<TagCategory>("TagCategories")); } }
        private ObjectSet<TagCategory> _TagCategories;

        public ObjectSet<TagTree> TagTrees { get { return _TagTrees ?? (_TagTrees = CreateObjectSet<TagTree>("TagTrees")); } }
        private ObjectSet<TagTree> _TagTrees;

        public ObjectSet<Comment> Comments { get { return _Comments ?? (_Comments = CreateObjectSet<Comment>("Comments")); } }
        private ObjectSet<Comment> _Comments;

        /// <summary>
        /// AddObject puts the entity in the Added state, and the INSERT happens only on
        /// SaveChanges. The set name string must match the container, just as with CreateObjectSet.
        /// </summary>
        public void AddToSiteCollections(SiteCollection siteCollection) { base.AddObject("SiteCollections", siteCollection); }

        public void AddToSites(Site site) { base.AddObject("Sites", site); }

        public void AddToUsers(User user) { base.AddObject("Users", user); }

        /// <summary>
        /// GroupID is an identity column, so a new group's GroupID keeps its default value until
        /// SaveChanges writes it back.
        /// </summary>
        public void AddToGroups(Group group) { base.AddObject("Groups", group); }

        /// <summary>
        /// PositionID is assigned by the database, so it is only known after SaveChanges. A child
        /// position whose ParentPositionID should point at a newly added parent must be added after
        /// the parent has been saved.
        /// </summary>
        public void AddToTagHierarchyPositions(TagHierarchyPosition tagHierarchyPosition) { base.AddObject("TagHierarchyPositions", tagHierarchyPosition); }
    }
}
