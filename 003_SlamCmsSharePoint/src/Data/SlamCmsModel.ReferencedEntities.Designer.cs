namespace SlamCms.SharePoint.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    // The entities of model SlamCmsModel that the other designer files point at: the members the
    // project's code uses, their keys and the ends of their relationships.

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="ContentItem")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ContentItem : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String ContentItemID
        {
            get { return _ContentItemID; }
            set { ReportPropertyChanging("ContentItemID"); _ContentItemID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("ContentItemID"); }
        }
        private String _ContentItemID;
    }

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="ContentItemFeatureLocation")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ContentItemFeatureLocation : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String ContentItemID
        {
            get { return _ContentItemID; }
            set { ReportPropertyChanging("ContentItemID"); _ContentItemID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("ContentItemID"); }
        }
        private String _ContentItemID;

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String FeatureLocationID
        {
            get { return _FeatureLocationID; }
            set { ReportPropertyChanging("FeatureLocationID"); _FeatureLocationID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("FeatureLocationID"); }
        }
        private String _FeatureLocationID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 FeatureLevel
        {
            get { return _FeatureLevel; }
            set { ReportPropertyChanging("FeatureLevel"); _FeatureLevel = StructuralObject.SetValidValue(value); ReportPropertyChanged("FeatureLevel"); }
        }
        private Int32 _FeatureLevel;
    }

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="Icon")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Icon : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String IconID
        {
            get { return _IconID; }
            set { ReportPropertyChanging("IconID"); _IconID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("IconID"); }
        }
        private String _IconID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public String Title
        {
            get { return _Title; }
            set { ReportPropertyChanging("Title"); _Title = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("Title"); }
        }
        private String _Title;
    }

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="TagCulture")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class TagCulture : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String TagID
        {
            get { return _TagID; }
            set { ReportPropertyChanging("TagID"); _TagID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("TagID"); }
        }
        private String _TagID;

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String Culture
        {
            get { return _Culture; }
            set { ReportPropertyChanging("Culture"); _Culture = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("Culture"); }
        }
        private String _Culture;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public String DisplayName
        {
            get { return _DisplayName; }
            set { ReportPropertyChanging("DisplayName"); _DisplayName = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("DisplayName"); }
        }
        private String _DisplayName;
    }

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="TagCategory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class TagCategory : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String TagCategoryID
        {
            get { return _TagCategoryID; }
            set { ReportPropertyChanging("TagCategoryID"); _TagCategoryID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("TagCategoryID"); }
        }
        private String _TagCategoryID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public String Title
        {
            get { return _Title; }
            set { ReportPropertyChanging("Title"); _Title = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("Title"); }
        }
        private String _Title;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 DisplayOrder
        {
            get { return _DisplayOrder; }
            set { ReportPropertyChanging("DisplayOrder"); _DisplayOrder = StructuralObject.SetValidValue(value); ReportPropertyChanged("DisplayOrder"); }
        }
        private Int32 _DisplayOrder;

        // The item id of the category in its SharePoint list ("Tag Categories").
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 ListRelativeID
        {
            get { return _ListRelativeID; }
            set { ReportPropertyChanging("ListRelativeID"); _ListRelativeID = StructuralObject.SetValidValue(value); ReportPropertyChanged("ListRelativeID"); }
        }
        private Int32 _ListRelativeID;
    }

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="TagTree")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class TagTree : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String TagTreeID
        {
            get { return _TagTreeID; }
            set { ReportPropertyChanging("TagTreeID"); _TagTreeID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("TagTreeID"); }
        }
        private String _TagTreeID;
    }

    // One place of a tag in a tag tree, under a category and optionally under a parent position.
    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="TagHierarchyPosition")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class TagHierarchyPosition : EntityObject
    {
        // Given by the database (identity) when the position is saved.
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 PositionID
        {
            get { return _PositionID; }
            set { ReportPropertyChanging("PositionID"); _PositionID = StructuralObject.SetValidValue(value); ReportPropertyChanged("PositionID"); }
        }
        private Int32 _PositionID;

        [EdmScalarPropertyAttribute(IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<Int32> ParentPositionID
        {
            get { return _ParentPositionID; }
            set { ReportPropertyChanging("ParentPositionID"); _ParentPositionID = StructuralObject.SetValidValue(value); ReportPropertyChanged("ParentPositionID"); }
        }
        private Nullable<Int32> _ParentPositionID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 SortOrder
        {
            get { return _SortOrder; }
            set { ReportPropertyChanging("SortOrder"); _SortOrder = StructuralObject.SetValidValue(value); ReportPropertyChanged("SortOrder"); }
        }
        private Int32 _SortOrder;

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagHierarchyPosition_Tag", "Tag")]
        public Tag Tag
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tag>("SlamCmsModel.FK_TagHierarchyPosition_Tag", "Tag").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tag>("SlamCmsModel.FK_TagHierarchyPosition_Tag", "Tag").Value = value; }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagHierarchyPosition_TagCategory", "TagCategory")]
        public TagCategory TagCategory
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagCategory>("SlamCmsModel.FK_TagHierarchyPosition_TagCategory", "TagCategory").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagCategory>("SlamCmsModel.FK_TagHierarchyPosition_TagCategory", "TagCategory").Value = value; }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagHierarchyPosition_TagTree", "TagTree")]
        public TagTree TagTree
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagTree>("SlamCmsModel.FK_TagHierarchyPosition_TagTree", "TagTree").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagTree>("SlamCmsModel.FK_TagHierarchyPosition_TagTree", "TagTree").Value = value; }
        }
    }

    // A SharePoint group of a site collection and its rights; SiteCollectionGroupID 0 is the
    // site administrators group.
    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="Group")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Group : EntityObject
    {
        // Given by the database (identity) when the group is saved.
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 GroupID
        {
            get { return _GroupID; }
            set { ReportPropertyChanging("GroupID"); _GroupID = StructuralObject.SetValidValue(value); ReportPropertyChanged("GroupID"); }
        }
        private Int32 _GroupID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 SiteCollectionGroupID
        {
            get { return _SiteCollectionGroupID; }
            set { ReportPropertyChanging("SiteCollectionGroupID"); _SiteCollectionGroupID = StructuralObject.SetValidValue(value); ReportPropertyChanged("SiteCollectionGroupID"); }
        }
        private Int32 _SiteCollectionGroupID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public String Name
        {
            get { return _Name; }
            set { ReportPropertyChanging("Name"); _Name = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("Name"); }
        }
        private String _Name;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Boolean View
        {
            get { return _View; }
            set { ReportPropertyChanging("View"); _View = StructuralObject.SetValidValue(value); ReportPropertyChanged("View"); }
        }
        private Boolean _View;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Boolean Add
        {
            get { return _Add; }
            set { ReportPropertyChanging("Add"); _Add = StructuralObject.SetValidValue(value); ReportPropertyChanged("Add"); }
        }
        private Boolean _Add;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Boolean Edit
        {
            get { return _Edit; }
            set { ReportPropertyChanging("Edit"); _Edit = StructuralObject.SetValidValue(value); ReportPropertyChanged("Edit"); }
        }
        private Boolean _Edit;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Boolean Approve
        {
            get { return _Approve; }
            set { ReportPropertyChanging("Approve"); _Approve = StructuralObject.SetValidValue(value); ReportPropertyChanged("Approve"); }
        }
        private Boolean _Approve;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public Boolean Delete
        {
            get { return _Delete; }
            set { ReportPropertyChanging("Delete"); _Delete = StructuralObject.SetValidValue(value); ReportPropertyChanged("Delete"); }
        }
        private Boolean _Delete;

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "GroupSite", "Site")]
        public EntityCollection<Site> Sites
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Site>("SlamCmsModel.GroupSite", "Site"); }
            set
            {
                if ((value != null))
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Site>("SlamCmsModel.GroupSite", "Site", value);
            }
        }
    }

    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="Comment")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Comment : EntityObject
    {
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 CommentID
        {
            get { return _CommentID; }
            set { ReportPropertyChanging("CommentID"); _CommentID = StructuralObject.SetValidValue(value); ReportPropertyChanged("CommentID"); }
        }
        private Int32 _CommentID;

        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public String Text
        {
            get { return _Text; }
            set { ReportPropertyChanging("Text"); _Text = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("Text"); }
        }
        private String _Text;

        // "s1" approved, "s2" deleted (table CommentStatus).
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public String CommentStatusID
        {
            get { return _CommentStatusID; }
            set { ReportPropertyChanging("CommentStatusID"); _CommentStatusID = StructuralObject.SetValidValue(value, false); ReportPropertyChanged("CommentStatusID"); }
        }
        private String _CommentStatusID;
    }
}
