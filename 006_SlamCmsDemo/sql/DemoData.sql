-- SlamCms demo content (SQL Server): the demo's content type tables (Article, Download, Event,
-- Faq: 005_SlamCmsDemoData) and the content the demo site shows. Run after
-- 001_SlamCms/sql/SlamCms.sql.
--
-- Users: 1 admin (administrators group, named 9223372036854775807), 2 editor, 3 reader.
-- Tag categories: 1 Topic, 2 Type, 8 Location; tag tree "main"; feature location "home";
-- sitemap "Main". Statuses: 1 Draft, 5 Live, 6 Retired.

create table [Article] (
	[ContentItemID] nvarchar(50) not null primary key references [ContentItem] ([ContentItemID]),
	[Title] nvarchar(255) not null,
	[Description] nvarchar(max) null,
	[PageContent] nvarchar(max) null,
	[ThumbnailImageUrl] nvarchar(1000) null
)

create table [Download] (
	[ContentItemID] nvarchar(50) not null primary key references [ContentItem] ([ContentItemID]),
	[Title] nvarchar(255) not null,
	[Description] nvarchar(max) null,
	[ThumbnailImageUrl] nvarchar(1000) null
)

create table [Event] (
	[ContentItemID] nvarchar(50) not null primary key references [ContentItem] ([ContentItemID]),
	[Title] nvarchar(255) not null,
	[StartDate] datetime not null,
	[EndDate] datetime not null,
	[Description] nvarchar(max) null,
	[PageContent] nvarchar(max) null,
	[ThumbnailImageUrl] nvarchar(1000) null,
	[Location] nvarchar(255) null,
	[EventType] int not null,
	[AllDayEvent] bit not null,
	[Recurrence] bit not null,
	[RecurrenceData] nvarchar(max) null,
	[RecurrenceID] nvarchar(255) null,
	[MasterSeriesItemID] int not null
)

create table [Faq] (
	[ContentItemID] nvarchar(50) not null primary key references [ContentItem] ([ContentItemID]),
	[Question] nvarchar(max) not null,
	[Answer] nvarchar(max) null,
	[ThumbnailImageUrl] nvarchar(1000) null
)

-- SharePoint structure
insert into [SLAM].[SiteCollection] ([SiteCollectionID], [ServerRelativeUrl]) values ('5c000000-0000-4000-8000-000000000001', '/')

insert into [SLAM].[Site] ([SiteID], [SiteCollectionID], [Name], [Title], [Url]) values ('51000000-0000-4000-8000-000000000001', '5c000000-0000-4000-8000-000000000001', 'knowledge-center', 'Knowledge Center', 'knowledge-center')
insert into [SLAM].[Site] ([SiteID], [SiteCollectionID], [Name], [Title], [Url]) values ('51000000-0000-4000-8000-000000000002', '5c000000-0000-4000-8000-000000000001', 'events', 'Events', 'events')

insert into [SLAM].[List] ([ListID], [SiteID], [DefaultViewUrl], [NewFormUrl], [EditFormUrl], [DisplayFormUrl]) values ('1a000000-0000-4000-8000-000000000001', '51000000-0000-4000-8000-000000000001', '/knowledge-center/Lists/Articles/AllItems.aspx', '/knowledge-center/Lists/Articles/NewForm.aspx', '/knowledge-center/Lists/Articles/EditForm.aspx', '/knowledge-center/Lists/Articles/DispForm.aspx')
insert into [SLAM].[List] ([ListID], [SiteID], [DefaultViewUrl], [NewFormUrl], [EditFormUrl], [DisplayFormUrl]) values ('1a000000-0000-4000-8000-000000000002', '51000000-0000-4000-8000-000000000001', '/knowledge-center/Documents/Forms/AllItems.aspx', '/knowledge-center/Documents/Forms/NewForm.aspx', '/knowledge-center/Documents/Forms/EditForm.aspx', '/knowledge-center/Documents/Forms/DispForm.aspx')
insert into [SLAM].[List] ([ListID], [SiteID], [DefaultViewUrl], [NewFormUrl], [EditFormUrl], [DisplayFormUrl]) values ('1a000000-0000-4000-8000-000000000003', '51000000-0000-4000-8000-000000000001', '/knowledge-center/Lists/Faqs/AllItems.aspx', '/knowledge-center/Lists/Faqs/NewForm.aspx', '/knowledge-center/Lists/Faqs/EditForm.aspx', '/knowledge-center/Lists/Faqs/DispForm.aspx')
insert into [SLAM].[List] ([ListID], [SiteID], [DefaultViewUrl], [NewFormUrl], [EditFormUrl], [DisplayFormUrl]) values ('1a000000-0000-4000-8000-000000000004', '51000000-0000-4000-8000-000000000002', '/events/Lists/Events/AllItems.aspx', '/events/Lists/Events/NewForm.aspx', '/events/Lists/Events/EditForm.aspx', '/events/Lists/Events/DispForm.aspx')
insert into [SLAM].[List] ([ListID], [SiteID], [DefaultViewUrl], [NewFormUrl], [EditFormUrl], [DisplayFormUrl]) values ('1a000000-0000-4000-8000-000000000005', '51000000-0000-4000-8000-000000000001', '/knowledge-center/Lists/Tags/AllItems.aspx', '/knowledge-center/Lists/Tags/NewForm.aspx', '/knowledge-center/Lists/Tags/EditForm.aspx', '/knowledge-center/Lists/Tags/DispForm.aspx')
insert into [SLAM].[List] ([ListID], [SiteID], [DefaultViewUrl], [NewFormUrl], [EditFormUrl], [DisplayFormUrl]) values ('1a000000-0000-4000-8000-000000000006', '51000000-0000-4000-8000-000000000001', '/knowledge-center/Content Images/Forms/AllItems.aspx', '/knowledge-center/Content Images/Forms/NewForm.aspx', '/knowledge-center/Content Images/Forms/EditForm.aspx', '/knowledge-center/Content Images/Forms/DispForm.aspx')

-- Zones, content types, feature locations
insert into [Zone] ([ZoneID], [Title], [Icon], [TagTreeID]) values ('default', 'SlamCms Demo', 'zone.png', 'main')

insert into [ZoneSite] ([ZoneID], [SiteID]) values ('default', '51000000-0000-4000-8000-000000000001')
insert into [ZoneSite] ([ZoneID], [SiteID]) values ('default', '51000000-0000-4000-8000-000000000002')

insert into [ContentType] ([ContentTypeID], [Title], [DefaultIcon], [MatchExtension]) values ('Article', 'Article', 'icons/Article.png', null)
insert into [ContentType] ([ContentTypeID], [Title], [DefaultIcon], [MatchExtension]) values ('Download', 'Download', 'icons/Download.png', 'pdf')
insert into [ContentType] ([ContentTypeID], [Title], [DefaultIcon], [MatchExtension]) values ('Event', 'Event', 'icons/Event.png', null)
insert into [ContentType] ([ContentTypeID], [Title], [DefaultIcon], [MatchExtension]) values ('Faq', 'FAQ', 'icons/Faq.png', null)

insert into [FeatureLocation] ([FeatureLocationID], [Title]) values ('home', 'Home page')

insert into [FeatureLocationScope] ([FeatureLocationID], [ContentTypeID]) values ('home', 'Article')
insert into [FeatureLocationScope] ([FeatureLocationID], [ContentTypeID]) values ('home', 'Download')
insert into [FeatureLocationScope] ([FeatureLocationID], [ContentTypeID]) values ('home', 'Event')

insert into [SiteOrListDefault] ([SiteOrListDefaultID], [Title], [SiteListUrl]) values ('events-list', 'Events list', '/events/Lists/Events')
insert into [SiteOrListDefault] ([SiteOrListDefaultID], [Title], [SiteListUrl]) values ('documents-library', 'Documents library', '/knowledge-center/Documents')

-- Tags: categories 1 Topic, 2 Type, 8 Location
insert into [TagCategory] ([TagCategoryID], [Title], [DisplayOrder], [IsRelatable], [ListRelativeID]) values ('1', 'Topic', 1, 1, 1)
insert into [TagCategory] ([TagCategoryID], [Title], [DisplayOrder], [IsRelatable], [ListRelativeID]) values ('2', 'Type', 2, 0, 2)
insert into [TagCategory] ([TagCategoryID], [Title], [DisplayOrder], [IsRelatable], [ListRelativeID]) values ('8', 'Location', 3, 1, 3)

insert into [TagCategoryCulture] ([TagCategoryID], [Culture], [Title]) values ('1', 'es-ES', 'Tema')
insert into [TagCategoryCulture] ([TagCategoryID], [Culture], [Title]) values ('2', 'es-ES', 'Tipo')
insert into [TagCategoryCulture] ([TagCategoryID], [Culture], [Title]) values ('8', 'es-ES', 'Lugar')

insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('101', 'technology', 'Technology', '7a000000-0000-4000-8000-000000000001', 1, 0, 1, 'Software, infrastructure and the tools around them.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('102', 'cloud-computing', 'Cloud Computing', '7a000000-0000-4000-8000-000000000002', 2, 0, 0, 'Running services on rented infrastructure.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('103', 'security', 'Security', '7a000000-0000-4000-8000-000000000003', 3, 0, 0, 'Keeping systems and data safe.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('104', 'business', 'Business', '7a000000-0000-4000-8000-000000000004', 4, 0, 0, 'Strategy, sales and operations.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('105', 'marketing', 'Marketing', '7a000000-0000-4000-8000-000000000005', 5, 0, 0, 'Reaching and keeping customers.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('106', 'human-resources', 'Human Resources', '7a000000-0000-4000-8000-000000000006', 6, 0, 0, 'Hiring, training and people.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('107', 'internal', 'Internal', '7a000000-0000-4000-8000-000000000007', 7, 0, 0, 'Kept out of the tag menus.', null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 1)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('201', 'news', 'News', '7a000000-0000-4000-8000-000000000008', 8, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('202', 'guide', 'Guide', '7a000000-0000-4000-8000-000000000009', 9, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('203', 'webinar', 'Webinar', '7a000000-0000-4000-8000-000000000010', 10, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('204', 'white-paper', 'White Paper', '7a000000-0000-4000-8000-000000000011', 11, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('801', 'europe', 'Europe', '7a000000-0000-4000-8000-000000000012', 12, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('802', 'london', 'London', '7a000000-0000-4000-8000-000000000013', 13, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('803', 'madrid', 'Madrid', '7a000000-0000-4000-8000-000000000014', 14, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('804', 'north-america', 'North America', '7a000000-0000-4000-8000-000000000015', 15, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)
insert into [Tag] ([TagID], [Identifier], [DisplayName], [ListItemID], [ListRelativeID], [RestrictAccess], [Featured], [Description], [PageContent], [CreatedDate], [ModifiedDate], [HideInTagMenu]) values ('805', 'new-york', 'New York', '7a000000-0000-4000-8000-000000000016', 16, 0, 0, null, null, '2024-01-10 09:00:00', '2024-01-10 09:00:00', 0)

insert into [TagCulture] ([TagID], [Culture], [DisplayName]) values ('101', 'es-ES', N'Tecnología')
insert into [TagCulture] ([TagID], [Culture], [DisplayName]) values ('104', 'es-ES', 'Negocio')
insert into [TagCulture] ([TagID], [Culture], [DisplayName]) values ('802', 'es-ES', 'Londres')

insert into [TagScope] ([TagID], [ContentTypeID]) values ('203', 'Event')
insert into [TagScope] ([TagID], [ContentTypeID]) values ('204', 'Download')

insert into [ContentTypeTag] ([ContentTypeID], [TagID]) values ('Download', '204')
insert into [ContentTypeTag] ([ContentTypeID], [TagID]) values ('Event', '203')

insert into [DefaultTag] ([SiteOrListDefaultID], [TagID]) values ('events-list', '203')
insert into [DefaultTag] ([SiteOrListDefaultID], [TagID]) values ('documents-library', '204')

-- Tag tree "main": positions are numbered so every parent comes before its children
insert into [TagTree] ([TagTreeID], [ListID], [Title], [SortOrder]) values ('main', '1a000000-0000-4000-8000-000000000005', 'Main', 1)

insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (1, null, '101', '1', 10, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (2, 1, '102', '1', 20, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (3, 1, '103', '1', 30, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (4, null, '104', '1', 40, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (5, 4, '105', '1', 50, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (6, null, '106', '1', 60, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (7, null, '107', '1', 70, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (8, null, '201', '2', 80, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (9, null, '202', '2', 90, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (10, null, '203', '2', 100, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (11, null, '204', '2', 110, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (12, null, '801', '8', 120, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (13, 12, '802', '8', 130, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (14, 12, '803', '8', 140, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (15, null, '804', '8', 150, 'main')
insert into [TagHierarchyPosition] ([PositionID], [ParentPositionID], [TagID], [TagCategoryID], [SortOrder], [TagTreeID]) values (16, 15, '805', '8', 160, 'main')

-- Users and groups: the administrators group is named after long.MaxValue
insert into [User] ([UserID], [UserName], [Name], [Email], [Language], [MembershipID]) values (1, 'admin', 'Site Administrator', 'admin@example.com', 'en-US', '3e000000-0000-4000-8000-000000000001')
insert into [User] ([UserID], [UserName], [Name], [Email], [Language], [MembershipID]) values (2, 'editor', 'Content Editor', 'editor@example.com', 'en-US', null)
insert into [User] ([UserID], [UserName], [Name], [Email], [Language], [MembershipID]) values (3, 'reader', 'Demo Reader', 'reader@example.com', 'es-ES', null)

insert into [Group] ([GroupID], [Name], [View], [Add], [Edit], [Approve]) values (1, '9223372036854775807', 1, 1, 1, 1)
insert into [Group] ([GroupID], [Name], [View], [Add], [Edit], [Approve]) values (2, 'Editors', 1, 1, 1, 0)
insert into [Group] ([GroupID], [Name], [View], [Add], [Edit], [Approve]) values (3, 'Readers', 1, 0, 0, 0)

insert into [UserGroup] ([UserID], [GroupID]) values (1, 1)
insert into [UserGroup] ([UserID], [GroupID]) values (2, 2)
insert into [UserGroup] ([UserID], [GroupID]) values (3, 3)

insert into [GroupSite] ([GroupID], [SiteID]) values (1, '51000000-0000-4000-8000-000000000001')
insert into [GroupSite] ([GroupID], [SiteID]) values (1, '51000000-0000-4000-8000-000000000002')
insert into [GroupSite] ([GroupID], [SiteID]) values (2, '51000000-0000-4000-8000-000000000001')
insert into [GroupSite] ([GroupID], [SiteID]) values (3, '51000000-0000-4000-8000-000000000001')
insert into [GroupSite] ([GroupID], [SiteID]) values (3, '51000000-0000-4000-8000-000000000002')

insert into [TagOwner] ([UserID], [TagID]) values (2, '101')
insert into [TagOwner] ([UserID], [TagID]) values (2, '104')

-- Content: live items, a pending draft of a live article (-p), new drafts, an expired article
-- and a retired download
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('a0000000-0000-4000-8000-000000000001', 'a0000000-0000-4000-8000-000000000001', '1a000000-0000-4000-8000-000000000001', 1, 'Article', 5, 'Getting started with cloud computing', 'getting-started-with-cloud-computing', '/knowledge-center/Lists/Articles/DispForm.aspx?ID=1', '2024-03-01 09:00:00', '2024-06-10 14:30:00', 1, 1, 1, '2024-06-10 14:30:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('a0000000-0000-4000-8000-000000000001-p', 'a0000000-0000-4000-8000-000000000001', '1a000000-0000-4000-8000-000000000001', 1, 'Article', 1, 'Getting started with cloud computing', 'getting-started-with-cloud-computing', '/knowledge-center/Lists/Articles/DispForm.aspx?ID=1', '2024-03-01 09:00:00', '2024-06-12 11:00:00', 2, 2, null, null, null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('a0000000-0000-4000-8000-000000000002', 'a0000000-0000-4000-8000-000000000002', '1a000000-0000-4000-8000-000000000001', 2, 'Article', 5, 'Ten habits of secure teams', 'ten-habits-of-secure-teams', '/knowledge-center/Lists/Articles/DispForm.aspx?ID=2', '2024-04-02 10:00:00', '2024-06-05 08:15:00', 1, 1, 1, '2024-06-05 08:15:00', '2099-12-31 00:00:00')
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('a0000000-0000-4000-8000-000000000003', 'a0000000-0000-4000-8000-000000000003', '1a000000-0000-4000-8000-000000000001', 3, 'Article', 5, 'Marketing on a small budget', 'marketing-on-a-small-budget', '/knowledge-center/Lists/Articles/DispForm.aspx?ID=3', '2024-02-14 16:00:00', '2024-05-20 12:00:00', 1, 1, 1, '2024-05-20 12:00:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('a0000000-0000-4000-8000-000000000004', 'a0000000-0000-4000-8000-000000000004', '1a000000-0000-4000-8000-000000000001', 4, 'Article', 5, 'Our 2019 office move', 'our-2019-office-move', '/knowledge-center/Lists/Articles/DispForm.aspx?ID=4', '2019-05-01 09:00:00', '2019-05-02 09:00:00', 1, 1, 1, '2019-05-02 09:00:00', '2020-01-01 00:00:00')
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('a0000000-0000-4000-8000-000000000005', 'a0000000-0000-4000-8000-000000000005', '1a000000-0000-4000-8000-000000000001', 5, 'Article', 1, 'Hiring plan for next year (draft)', 'hiring-plan-for-next-year', '/knowledge-center/Lists/Articles/DispForm.aspx?ID=5', '2024-06-11 09:00:00', '2024-06-11 09:30:00', 2, 2, null, null, null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('d0000000-0000-4000-8000-000000000001', 'd0000000-0000-4000-8000-000000000001', '1a000000-0000-4000-8000-000000000002', 1, 'Download', 5, 'Cloud security checklist', 'cloud-security-checklist', 'cloud-security-checklist.pdf', '2024-03-15 09:00:00', '2024-06-08 10:00:00', 1, 1, 1, '2024-06-08 10:00:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('d0000000-0000-4000-8000-000000000002', 'd0000000-0000-4000-8000-000000000002', '1a000000-0000-4000-8000-000000000002', 2, 'Download', 5, 'Brand guidelines', 'brand-guidelines', 'brand-guidelines.pdf', '2024-01-20 09:00:00', '2024-04-18 17:45:00', 1, 1, 1, '2024-04-18 17:45:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('d0000000-0000-4000-8000-000000000003', 'd0000000-0000-4000-8000-000000000003', '1a000000-0000-4000-8000-000000000002', 3, 'Download', 6, 'Old price list', 'old-price-list', 'old-price-list.pdf', '2022-01-20 09:00:00', '2023-01-18 17:45:00', 2, 1, null, null, null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('e0000000-0000-4000-8000-000000000001', 'e0000000-0000-4000-8000-000000000001', '1a000000-0000-4000-8000-000000000004', 1, 'Event', 5, 'Cloud summit London', 'cloud-summit-london', '/events/Lists/Events/DispForm.aspx?ID=1', '2024-05-01 09:00:00', '2024-06-09 09:00:00', 1, 1, 1, '2024-06-09 09:00:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('e0000000-0000-4000-8000-000000000002', 'e0000000-0000-4000-8000-000000000002', '1a000000-0000-4000-8000-000000000004', 2, 'Event', 5, 'Security webinar', 'security-webinar', '/events/Lists/Events/DispForm.aspx?ID=2', '2024-05-03 09:00:00', '2024-06-01 13:00:00', 1, 1, 1, '2024-06-01 13:00:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('e0000000-0000-4000-8000-000000000003', 'e0000000-0000-4000-8000-000000000003', '1a000000-0000-4000-8000-000000000004', 3, 'Event', 5, 'Marketing meetup New York', 'marketing-meetup-new-york', '/events/Lists/Events/DispForm.aspx?ID=3', '2024-04-20 09:00:00', '2024-05-28 09:00:00', 1, 1, 1, '2024-05-28 09:00:00', null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('f0000000-0000-4000-8000-000000000001', 'f0000000-0000-4000-8000-000000000001', '1a000000-0000-4000-8000-000000000003', 1, 'Faq', 5, 'What is cloud computing?', 'what-is-cloud-computing', '/knowledge-center/Lists/Faqs/DispForm.aspx?ID=1', '2024-03-02 09:00:00', '2024-06-07 09:00:00', 1, 1, null, null, null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('f0000000-0000-4000-8000-000000000002', 'f0000000-0000-4000-8000-000000000002', '1a000000-0000-4000-8000-000000000003', 2, 'Faq', 5, 'How do I report a security incident?', 'how-do-i-report-a-security-incident', '/knowledge-center/Lists/Faqs/DispForm.aspx?ID=2', '2024-03-03 09:00:00', '2024-06-04 09:00:00', 1, 1, null, null, null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('f0000000-0000-4000-8000-000000000003', 'f0000000-0000-4000-8000-000000000003', '1a000000-0000-4000-8000-000000000003', 3, 'Faq', 5, 'Who approves marketing material?', 'who-approves-marketing-material', '/knowledge-center/Lists/Faqs/DispForm.aspx?ID=3', '2024-03-04 09:00:00', '2024-05-30 09:00:00', 1, 1, null, null, null)
insert into [ContentItem] ([ContentItemID], [PrimaryContentItemID], [ListID], [ListRelativeID], [ContentTypeID], [StatusID], [ReferenceTitle], [Slug], [Url], [CreatedDate], [ModifiedDate], [CreatedByUserID], [ModifiedByUserID], [VerifiedByUserID], [VerifiedDate], [ExpirationDate]) values ('f0000000-0000-4000-8000-000000000004', 'f0000000-0000-4000-8000-000000000004', '1a000000-0000-4000-8000-000000000003', 4, 'Faq', 1, 'Where are the new office keys? (draft)', 'where-are-the-new-office-keys', '/knowledge-center/Lists/Faqs/DispForm.aspx?ID=4', '2024-06-11 09:00:00', '2024-06-11 09:00:00', 2, 2, null, null, null)

insert into [Article] ([ContentItemID], [Title], [Description], [PageContent], [ThumbnailImageUrl]) values ('a0000000-0000-4000-8000-000000000001', 'Getting started with cloud computing', 'What moving a first service to the cloud involves.', '<p>Start with a service that is easy to move, measure what it costs, then plan the next one.</p>', '/knowledge-center/Content Images/cloud.jpg')
insert into [Article] ([ContentItemID], [Title], [Description], [PageContent], [ThumbnailImageUrl]) values ('a0000000-0000-4000-8000-000000000001-p', 'Getting started with cloud computing (revised)', 'What moving a first service to the cloud involves, revised.', '<p>Start small, measure, and write down what you learn.</p>', '/knowledge-center/Content Images/cloud.jpg')
insert into [Article] ([ContentItemID], [Title], [Description], [PageContent], [ThumbnailImageUrl]) values ('a0000000-0000-4000-8000-000000000002', 'Ten habits of secure teams', 'Small daily habits that keep a team''s systems safe.', '<p>Lock your screen, use a password manager, and report anything odd.</p>', '/knowledge-center/Content Images/security.jpg')
insert into [Article] ([ContentItemID], [Title], [Description], [PageContent], [ThumbnailImageUrl]) values ('a0000000-0000-4000-8000-000000000003', 'Marketing on a small budget', 'Reaching customers without a large campaign.', '<p>Write useful content, talk to your customers, and measure what works.</p>', '/knowledge-center/Content Images/marketing.jpg')
insert into [Article] ([ContentItemID], [Title], [Description], [PageContent], [ThumbnailImageUrl]) values ('a0000000-0000-4000-8000-000000000004', 'Our 2019 office move', 'Notes from the move to the new office.', '<p>The move took a weekend and everyone found their desk on Monday.</p>', null)
insert into [Article] ([ContentItemID], [Title], [Description], [PageContent], [ThumbnailImageUrl]) values ('a0000000-0000-4000-8000-000000000005', 'Hiring plan for next year', 'The roles we plan to open.', '<p>Two engineers and one designer.</p>', null)

insert into [Download] ([ContentItemID], [Title], [Description], [ThumbnailImageUrl]) values ('d0000000-0000-4000-8000-000000000001', 'Cloud security checklist', 'A one-page checklist for securing cloud services.', '/knowledge-center/Content Images/checklist.jpg')
insert into [Download] ([ContentItemID], [Title], [Description], [ThumbnailImageUrl]) values ('d0000000-0000-4000-8000-000000000002', 'Brand guidelines', 'Logos, colours and the tone of voice.', '/knowledge-center/Content Images/brand.jpg')
insert into [Download] ([ContentItemID], [Title], [Description], [ThumbnailImageUrl]) values ('d0000000-0000-4000-8000-000000000003', 'Old price list', 'Prices valid until 2023.', null)

insert into [Event] ([ContentItemID], [Title], [StartDate], [EndDate], [Description], [PageContent], [ThumbnailImageUrl], [Location], [EventType], [AllDayEvent], [Recurrence], [RecurrenceData], [RecurrenceID], [MasterSeriesItemID]) values ('e0000000-0000-4000-8000-000000000001', 'Cloud summit London', '2027-03-10 09:00:00', '2027-03-11 17:00:00', 'Two days of talks on cloud computing.', '<p>Talks, workshops and a panel on cloud security.</p>', '/knowledge-center/Content Images/summit.jpg', 'London', 0, 0, 0, null, null, 0)
insert into [Event] ([ContentItemID], [Title], [StartDate], [EndDate], [Description], [PageContent], [ThumbnailImageUrl], [Location], [EventType], [AllDayEvent], [Recurrence], [RecurrenceData], [RecurrenceID], [MasterSeriesItemID]) values ('e0000000-0000-4000-8000-000000000002', 'Security webinar', '2027-02-15 00:00:00', '2027-02-15 23:59:00', 'An online hour on everyday security.', '<p>Join from anywhere; questions at the end.</p>', null, 'Online', 0, 1, 0, null, null, 0)
insert into [Event] ([ContentItemID], [Title], [StartDate], [EndDate], [Description], [PageContent], [ThumbnailImageUrl], [Location], [EventType], [AllDayEvent], [Recurrence], [RecurrenceData], [RecurrenceID], [MasterSeriesItemID]) values ('e0000000-0000-4000-8000-000000000003', 'Marketing meetup New York', '2024-05-30 18:00:00', '2024-05-30 21:00:00', 'An evening meetup for marketers.', '<p>Short talks and drinks.</p>', null, 'New York', 0, 0, 0, null, null, 0)

insert into [Faq] ([ContentItemID], [Question], [Answer], [ThumbnailImageUrl]) values ('f0000000-0000-4000-8000-000000000001', 'What is cloud computing?', 'Running software on servers you rent and reach over the network.', null)
insert into [Faq] ([ContentItemID], [Question], [Answer], [ThumbnailImageUrl]) values ('f0000000-0000-4000-8000-000000000002', 'How do I report a security incident?', 'Write to security@example.com at once and describe what you saw.', null)
insert into [Faq] ([ContentItemID], [Question], [Answer], [ThumbnailImageUrl]) values ('f0000000-0000-4000-8000-000000000003', 'Who approves marketing material?', 'The marketing lead approves everything before it is published.', null)
insert into [Faq] ([ContentItemID], [Question], [Answer], [ThumbnailImageUrl]) values ('f0000000-0000-4000-8000-000000000004', 'Where are the new office keys?', 'At the front desk.', null)

insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001', '102')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001', '201')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001', '802')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001-p', '102')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001-p', '201')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001-p', '802')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000002', '103')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000002', '202')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000002', '801')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000003', '105')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000003', '202')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000003', '804')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000004', '107')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000004', '201')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000004', '802')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000005', '106')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000005', '201')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000001', '102')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000001', '103')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000001', '204')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000001', '802')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000002', '105')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000002', '204')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000003', '104')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000003', '204')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000001', '102')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000001', '203')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000001', '802')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000002', '103')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000002', '203')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000003', '105')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000003', '203')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000003', '805')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000001', '102')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000002', '103')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000003', '105')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000004', '107')

-- Tagging stores the ancestor tags of every chosen tag too (the tag browser's nested links
-- filter on a tag and all its ancestors; the tree counts items on the top-level tags).
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001', '801')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001-p', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000001-p', '801')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000002', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000003', '104')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('a0000000-0000-4000-8000-000000000004', '801')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000001', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000001', '801')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('d0000000-0000-4000-8000-000000000002', '104')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000001', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000001', '801')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000002', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000003', '104')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('e0000000-0000-4000-8000-000000000003', '804')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000001', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000002', '101')
insert into [ContentItemTag] ([ContentItemID], [TagID]) values ('f0000000-0000-4000-8000-000000000003', '104')

-- Feature levels: on the home page (items without a row get -10 and are left out there)
insert into [ContentItemFeatureLocation] ([ContentItemID], [FeatureLocationID], [FeatureLevel]) values ('a0000000-0000-4000-8000-000000000001', 'home', 3)
insert into [ContentItemFeatureLocation] ([ContentItemID], [FeatureLocationID], [FeatureLevel]) values ('d0000000-0000-4000-8000-000000000001', 'home', 2)
insert into [ContentItemFeatureLocation] ([ContentItemID], [FeatureLocationID], [FeatureLevel]) values ('e0000000-0000-4000-8000-000000000001', 'home', 1)
insert into [ContentItemFeatureLocation] ([ContentItemID], [FeatureLocationID], [FeatureLevel]) values ('a0000000-0000-4000-8000-000000000002', 'home', 0)
insert into [ContentItemFeatureLocation] ([ContentItemID], [FeatureLocationID], [FeatureLevel]) values ('e0000000-0000-4000-8000-000000000002', 'home', 0)

insert into [ContentItemFeatureOnTag] ([ContentItemID], [TagID], [FeatureLevel]) values ('a0000000-0000-4000-8000-000000000001', '102', 2)
insert into [ContentItemFeatureOnTag] ([ContentItemID], [TagID], [FeatureLevel]) values ('d0000000-0000-4000-8000-000000000001', '102', 1)
insert into [ContentItemFeatureOnTag] ([ContentItemID], [TagID], [FeatureLevel]) values ('f0000000-0000-4000-8000-000000000001', '102', 1)
insert into [ContentItemFeatureOnTag] ([ContentItemID], [TagID], [FeatureLevel]) values ('e0000000-0000-4000-8000-000000000002', '103', 1)

insert into [Comment] ([UserId], [CreatedDate], [PrimaryContentItemId], [Text], [CommentStatusID]) values (3, '2024-06-11 10:00:00', 'a0000000-0000-4000-8000-000000000001', 'Very useful, thanks!', 's1')
insert into [Comment] ([UserId], [CreatedDate], [PrimaryContentItemId], [Text], [CommentStatusID]) values (2, '2024-06-11 11:00:00', 'a0000000-0000-4000-8000-000000000002', 'We should add a habit about backups.', 's1')

insert into [Cache] ([Id], [LastInvalidationCalled], [MustInvalidate]) values ('tag', '2024-06-01 00:00:00', 0)
insert into [Cache] ([Id], [LastInvalidationCalled], [MustInvalidate]) values ('user', '2024-06-01 00:00:00', 0)

-- Sitemap "Main": Home with the knowledge center and the calendar below it
insert into [Sitemap] ([SitemapId], [Title]) values ('Main', 'SlamCms Demo')

insert into [SitemapNode] ([PositionId], [ParentPositionId], [SitemapId], [Title], [Url], [Properties], [Order]) values (1, null, 'Main', 'Home', '~/', null, 1)
insert into [SitemapNode] ([PositionId], [ParentPositionId], [SitemapId], [Title], [Url], [Properties], [Order]) values (2, 1, 'Main', 'Knowledge Center', '~/KnowledgeCenter', null, 2)
insert into [SitemapNode] ([PositionId], [ParentPositionId], [SitemapId], [Title], [Url], [Properties], [Order]) values (3, 1, 'Main', 'Calendar', '~/Calendar', null, 3)
insert into [SitemapNode] ([PositionId], [ParentPositionId], [SitemapId], [Title], [Url], [Properties], [Order]) values (4, 3, 'Main', 'Events by tag', '~/Calendar/List', null, 4)
