-- SlamCms content database (SQL Server): the tables and columns the SlamCms library reads and
-- writes. The content types' own tables (one per ContentItem subclass, named after the class,
-- keyed by ContentItemID) belong to each solution's script.

create schema [SLAM]
GO

-- SharePoint structure, copied by SLAM

create table [SLAM].[SiteCollection] (
	[SiteCollectionID] uniqueidentifier not null primary key,
	[ServerRelativeUrl] nvarchar(255) not null
)

create table [SLAM].[Site] (
	[SiteID] uniqueidentifier not null primary key,
	[SiteCollectionID] uniqueidentifier not null references [SLAM].[SiteCollection] ([SiteCollectionID]),
	[Name] nvarchar(255) not null,
	[Title] nvarchar(255) not null,
	[Url] nvarchar(1000) not null
)

create table [SLAM].[List] (
	[ListID] uniqueidentifier not null primary key,
	[SiteID] uniqueidentifier not null references [SLAM].[Site] ([SiteID]),
	[DefaultViewUrl] nvarchar(1000) null,
	[NewFormUrl] nvarchar(1000) null,
	[EditFormUrl] nvarchar(1000) null,
	[DisplayFormUrl] nvarchar(1000) null
)

-- Core

create table [Status] (
	[StatusID] int not null primary key,
	[Name] nvarchar(50) not null
)

create table [Zone] (
	[ZoneID] nvarchar(50) not null primary key,
	[Title] nvarchar(255) not null,
	[Icon] nvarchar(255) null,
	[TagTreeID] nvarchar(50) null,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

create table [ZoneSite] (
	[ZoneID] nvarchar(50) not null references [Zone] ([ZoneID]),
	[SiteID] uniqueidentifier not null references [SLAM].[Site] ([SiteID]),
	primary key ([ZoneID], [SiteID])
)

create table [ContentType] (
	[ContentTypeID] nvarchar(50) not null primary key,
	[Title] nvarchar(255) not null,
	[DefaultIcon] nvarchar(255) null,
	[MatchExtension] nvarchar(50) null,
	[ExpirationPeriod] int null,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

create table [FeatureLocation] (
	[FeatureLocationID] nvarchar(50) not null primary key,
	[Title] nvarchar(255) not null,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

create table [FeatureLocationScope] (
	[FeatureLocationID] nvarchar(50) not null references [FeatureLocation] ([FeatureLocationID]),
	[ContentTypeID] nvarchar(50) not null references [ContentType] ([ContentTypeID]),
	primary key ([FeatureLocationID], [ContentTypeID])
)

create table [SiteOrListDefault] (
	[SiteOrListDefaultID] nvarchar(50) not null primary key,
	[Title] nvarchar(255) not null,
	[SiteListUrl] nvarchar(1000) null,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

-- Icons (a SharePoint list, copied by SLAM)

create table [Icon] (
	[IconID] nvarchar(50) not null primary key,
	[Title] nvarchar(255) not null,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

-- Tags

create table [TagCategory] (
	[TagCategoryID] nvarchar(25) not null primary key,
	[Title] nvarchar(255) not null,
	[DisplayOrder] int not null,
	[IsRelatable] bit not null,
	[ListRelativeID] int not null default 0,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

create table [TagCategoryCulture] (
	[TagCategoryID] nvarchar(25) not null references [TagCategory] ([TagCategoryID]),
	[Culture] nvarchar(10) not null,
	[Title] nvarchar(255) not null,
	primary key ([TagCategoryID], [Culture])
)

create table [Tag] (
	[TagID] varchar(25) not null primary key,
	[Identifier] nvarchar(255) not null,
	[DisplayName] nvarchar(255) not null,
	[ListItemID] uniqueidentifier not null,
	[ListRelativeID] int not null,
	[RestrictAccess] bit null,
	[Featured] bit null,
	[Description] nvarchar(max) null,
	[PageContent] nvarchar(max) null,
	[CreatedDate] datetime not null,
	[ModifiedDate] datetime not null,
	[HideInTagMenu] bit not null,
	[ListID] uniqueidentifier null references [SLAM].[List] ([ListID])
)

create table [TagScope] (
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	[ContentTypeID] nvarchar(50) not null references [ContentType] ([ContentTypeID]),
	primary key ([TagID], [ContentTypeID])
)

create table [TagCulture] (
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	[Culture] nvarchar(10) not null,
	[DisplayName] nvarchar(255) not null,
	primary key ([TagID], [Culture])
)

create table [TagTree] (
	[TagTreeID] nvarchar(50) not null primary key,
	[ListID] uniqueidentifier not null,
	[Title] nvarchar(255) not null,
	[SortOrder] int not null
)

-- Positions are read ordered by TagTreeID and SortOrder; SortOrder orders the siblings of a
-- parent (the tree is built parents first).
create table [TagHierarchyPosition] (
	[PositionID] int identity(1,1) not null primary key,
	[ParentPositionID] int null references [TagHierarchyPosition] ([PositionID]),
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	[TagCategoryID] nvarchar(25) not null references [TagCategory] ([TagCategoryID]),
	[SortOrder] int not null,
	[TagTreeID] nvarchar(50) not null references [TagTree] ([TagTreeID])
)

create table [TagTagTree] (
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	[TagTreeID] nvarchar(50) not null references [TagTree] ([TagTreeID]),
	primary key ([TagID], [TagTreeID])
)

create table [ContentTypeTag] (
	[ContentTypeID] nvarchar(50) not null references [ContentType] ([ContentTypeID]),
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	primary key ([ContentTypeID], [TagID])
)

create table [DefaultTag] (
	[SiteOrListDefaultID] nvarchar(50) not null references [SiteOrListDefault] ([SiteOrListDefaultID]),
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	primary key ([SiteOrListDefaultID], [TagID])
)

-- Users

create table [User] (
	[UserID] int identity(1,1) not null primary key,
	[UserName] nvarchar(255) not null,
	[Name] nvarchar(255) null,
	[Email] nvarchar(255) null,
	[Language] nvarchar(10) null,
	[MembershipID] uniqueidentifier null
)

-- The site administrators group is named 9223372036854775807 (long.MaxValue); its
-- SiteCollectionGroupID is 0, the others' are their SharePoint group ids.
create table [Group] (
	[GroupID] int identity(1,1) not null primary key,
	[SiteCollectionGroupID] int not null default 0,
	[Name] varchar(255) not null,
	[View] bit not null,
	[Add] bit not null,
	[Edit] bit not null,
	[Approve] bit not null,
	[Delete] bit not null default 0
)

create table [UserGroup] (
	[UserID] int not null references [User] ([UserID]),
	[GroupID] int not null references [Group] ([GroupID]),
	primary key ([UserID], [GroupID])
)

create table [GroupSite] (
	[GroupID] int not null references [Group] ([GroupID]),
	[SiteID] uniqueidentifier not null references [SLAM].[Site] ([SiteID]),
	primary key ([GroupID], [SiteID])
)

create table [TagOwner] (
	[UserID] int not null references [User] ([UserID]),
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	primary key ([UserID], [TagID])
)

-- Content: one row per item and state; the draft and the live row of an item share
-- PrimaryContentItemID.

create table [ContentItem] (
	[ContentItemID] nvarchar(50) not null primary key,
	[PrimaryContentItemID] nvarchar(50) not null,
	[ListID] uniqueidentifier not null references [SLAM].[List] ([ListID]),
	[ListRelativeID] int not null,
	[ContentTypeID] nvarchar(50) not null references [ContentType] ([ContentTypeID]),
	[StatusID] int not null references [Status] ([StatusID]),
	[ReferenceTitle] nvarchar(255) null,
	[Slug] nvarchar(255) null,
	[Url] nvarchar(1000) null,
	[FrontEndUrl] nvarchar(1000) null,
	[CreatedDate] datetime not null,
	[ModifiedDate] datetime not null,
	[CreatedByUserID] int not null,
	[ModifiedByUserID] int not null,
	[VerifiedByUserID] int null,
	[VerifiedDate] datetime null,
	[ExpirationDate] datetime null
)

create table [ContentItemTag] (
	[ContentItemID] nvarchar(50) not null references [ContentItem] ([ContentItemID]),
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	primary key ([ContentItemID], [TagID])
)

create table [ContentItemFeatureOnTag] (
	[ContentItemID] nvarchar(50) not null references [ContentItem] ([ContentItemID]),
	[TagID] varchar(25) not null references [Tag] ([TagID]),
	[FeatureLevel] int not null,
	primary key ([ContentItemID], [TagID])
)

create table [ContentItemFeatureLocation] (
	[ContentItemID] nvarchar(50) not null references [ContentItem] ([ContentItemID]),
	[FeatureLocationID] nvarchar(50) not null references [FeatureLocation] ([FeatureLocationID]),
	[FeatureLevel] int not null,
	primary key ([ContentItemID], [FeatureLocationID])
)

-- Comments

-- Comment statuses have text ids; the SharePoint side marks a deleted comment "s2".
create table [CommentStatus] (
	[CommentStatusID] nvarchar(10) not null primary key,
	[Name] nvarchar(50) not null
)

create table [Comment] (
	[CommentID] int identity(1,1) not null primary key,
	[UserId] int not null,
	[CreatedDate] datetime not null,
	[PrimaryContentItemId] nvarchar(50) not null,
	[Text] nvarchar(max) not null,
	[CommentStatusID] nvarchar(10) not null references [CommentStatus] ([CommentStatusID])
)

-- Cache invalidation requests (Id "tag" or "user"), polled by CacheInvalidatorFilterAttribute

create table [Cache] (
	[Id] nvarchar(50) not null primary key,
	[LastInvalidationCalled] datetime not null,
	[MustInvalidate] bit not null
)

-- Tracking

create table [TrackVisit] (
	[TrackVisitId] uniqueidentifier not null primary key,
	[UserId] int null,
	[CreatedDate] datetime not null,
	[Referrer] nvarchar(2000) null
)

create table [TrackPage] (
	[TrackPageId] uniqueidentifier not null primary key,
	[TrackVisitId] uniqueidentifier not null references [TrackVisit] ([TrackVisitId]),
	[What] nvarchar(1000) null,
	[Date] datetime not null,
	[How] nvarchar(255) null,
	[Referrer] nvarchar(2000) null,
	[ContentItemId] nvarchar(50) null
)

create table [TrackTagHit] (
	[TrackTagHitId] uniqueidentifier not null primary key,
	[TrackVisitId] uniqueidentifier not null references [TrackVisit] ([TrackVisitId]),
	[TagId] varchar(25) not null,
	[Date] datetime not null
)

create table [dbo].[TrackNotFound] (
	[TrackNotFoundId] int identity(1,1) not null primary key,
	[Url] nvarchar(2000) not null,
	[Referrer] nvarchar(2000) null,
	[UserId] int null,
	[Count] int not null,
	[Date] datetime not null
)

-- Url handlers (redirects and status codes for given urls)

create table [dbo].[UrlHandler] (
	[UrlHandlerId] int identity(1,1) not null primary key,
	[Url] nvarchar(2000) not null,
	[StatusCode] int not null,
	[RedirectUrl] nvarchar(2000) null,
	[CreatedDate] datetime not null,
	[CreatedByUserId] int not null,
	[ModifiedDate] datetime not null,
	[ModifiedByUserId] int not null
)

-- Sitemaps: nodes without parent are the roots; Properties is free text.

create table [Sitemap] (
	[SitemapId] nvarchar(50) not null primary key,
	[Title] nvarchar(255) not null
)

create table [SitemapNode] (
	[PositionId] int not null primary key,
	[ParentPositionId] int null references [SitemapNode] ([PositionId]),
	[SitemapId] nvarchar(50) not null references [Sitemap] ([SitemapId]),
	[Title] nvarchar(255) not null,
	[Url] nvarchar(1000) null,
	[Properties] nvarchar(max) null,
	[Order] int not null
)

insert into [Status] ([StatusID], [Name]) values (1, 'Draft')
insert into [Status] ([StatusID], [Name]) values (2, 'Pending')
insert into [Status] ([StatusID], [Name]) values (3, 'ReadyToPublish')
insert into [Status] ([StatusID], [Name]) values (4, 'PendingContentEntry')
insert into [Status] ([StatusID], [Name]) values (5, 'Live')
insert into [Status] ([StatusID], [Name]) values (6, 'Retired')

insert into [CommentStatus] ([CommentStatusID], [Name]) values ('s1', 'Approved')
insert into [CommentStatus] ([CommentStatusID], [Name]) values ('s2', 'Deleted')
