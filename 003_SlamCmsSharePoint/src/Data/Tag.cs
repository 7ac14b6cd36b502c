/*
 * Maps one record of the SlamCmsModel Tag entity onto an Entity Framework EntityObject so an
 * ObjectContext can track, query and save it. Each scalar property keeps its value in a private
 * field and sends every assignment through the same five steps: a partial Changing hook, a
 * change-tracking notice, validation, a changed notice and a partial Changed hook. Navigation
 * properties keep no state of their own; they read and write through the entity's
 * RelationshipManager, keyed by the association and end names in their attributes. CreateTag fills
 * the non-nullable columns in one call. Warning 1591, for public members without XML comments, is
 * turned off here and restored at the end of the file.
 */
#pragma warning disable 1591

namespace SlamCms.SharePoint.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="Tag")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Tag : EntityObject
    {
        /// <summary>
        /// Create a new Tag object.
        /// </summary>
        /// <param name="tagID">Initial value of the TagID property.</param>
        /// <param name="listItemID">Initial value of the ListItemID property.</param>
        /// <param name="listRelativeID">Initial value of the ListRelativeID property.</param>
        /// <param name="identifier">Initial value of the Identifier property.</param>
        /// <param name="createdDate">Initial value of the CreatedDate property.</param>
        /// <param name="modifiedDate">Initial value of the ModifiedDate property.</param>
        public static Tag CreateTag(global::System.String tagID, global::System.Guid listItemID, global::System.Int32 listRelativeID, global::System.String identifier, global::System.DateTime createdDate, global::System.DateTime modifiedDate)
        {
            // Each initializer goes through its property setter rather than the field, so the same
            // validation applies: a null tagID or identifier makes those string setters throw.
            // Properties not listed here stay null: DisplayName, Description, PageContent,
            // RestrictAccess, Featured and HideInTagMenu.
            return new Tag() { TagID = tagID, ListItemID = listItemID, ListRelativeID = listRelativeID, Identifier = identifier, CreatedDate = createdDate, ModifiedDate = modifiedDate };
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String TagID
        {
            get
            {
                return _TagID;
            }
            set
            {
                // A call to a partial method that no other part of the class implements is dropped
                // at build time, along with the evaluation of its argument, so the hook calls cost
                // nothing unless a hook body is written.
                OnTagIDChanging(value);
                // This has to run before the field changes, because the change tracker takes the
                // current value here as the original. TagID is marked as the entity key, so the
                // tracker may refuse a change to it once the entity's key is set.
                ReportPropertyChanging("TagID");
                // Passing false marks the column as non-nullable, so a null value throws here
                // instead of being stored.
                _TagID = StructuralObject.SetValidValue(value, false);
                // This is raised only after the field holds the new value, so listeners and the
                // state manager see the updated value and the entity can be marked as modified.
                ReportPropertyChanged("TagID");
                OnTagIDChanged();
            }
        }
        /// <summary>
        /// Null until a value is assigned, even though the setter never accepts null.
        /// </summary>
        private global::System.String _TagID;
        partial void OnTagIDChanging(global::System.String value);
        partial void OnTagIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ListItemID
        {
            get
            {
                return _ListItemID;
            }
            set
            {
                OnListItemIDChanging(value);
                ReportPropertyChanging("ListItemID");
                // Guid is a value type, so this overload has no null to reject and returns the
                // value as given. The same holds for the Int32, DateTime and nullable Boolean
                // setters below.
                _ListItemID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ListItemID");
                OnListItemIDChanged();
            }
        }
        /// <summary>
        /// Holds Guid.Empty when the entity is built without CreateTag and the property is never
        /// set.
        /// </summary>
        private global::System.Guid _ListItemID;
        partial void OnListItemIDChanging(global::System.Guid value);
        partial void OnListItemIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ListRelativeID
        {
            get
            {
                return _ListRelativeID;
            }
            set
            {
                OnListRelativeIDChanging(value);
                ReportPropertyChanging("ListRelativeID");
                _ListRelativeID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ListRelativeID");
                OnListRelativeIDChanged();
            }
        }
        /// <summary>
        /// Holds 0 until it is assigned.
        /// </summary>
        private global::System.Int32 _ListRelativeID;
        partial void OnListRelativeIDChanging(global::System.Int32 value);
        partial void OnListRelativeIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Identifier
        {
            get
            {
                return _Identifier;
            }
            set
            {
                OnIdentifierChanging(value);
                ReportPropertyChanging("Identifier");
                // Like TagID, this column rejects null. Unlike TagID, it is not part of the key,
                // so it can change on an entity the context already tracks.
                _Identifier = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Identifier");
                OnIdentifierChanged();
            }
        }
        private global::System.String _Identifier;
        partial void OnIdentifierChanging(global::System.String value);
        partial void OnIdentifierChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute()]
        [DataMemberAttribute()]
        public global::System.String DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                OnDisplayNameChanging(value);
                ReportPropertyChanging("DisplayName");
                // Passing true lets null through. DisplayName, Description and PageContent all
                // accept null this way.
                _DisplayName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("DisplayName");
                OnDisplayNameChanged();
            }
        }
        private global::System.String _DisplayName;
        partial void OnDisplayNameChanging(global::System.String value);
        partial void OnDisplayNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute()]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> RestrictAccess
        {
            get
            {
                return _RestrictAccess;
            }
            set
            {
                OnRestrictAccessChanging(value);
                ReportPropertyChanging("RestrictAccess");
                // Null, true and false are each stored as given, so code that reads this value
                // must handle the unset case separately from false.
                _RestrictAccess = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RestrictAccess");
                OnRestrictAccessChanged();
            }
        }
        private Nullable<global::System.Boolean> _RestrictAccess;
        partial void OnRestrictAccessChanging(Nullable<global::System.Boolean> value);
        partial void OnRestrictAccessChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute()]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Featured
        {
            get
            {
                return _Featured;
            }
            set
            {
                OnFeaturedChanging(value);
                ReportPropertyChanging("Featured");
                // Uses the same three-state storage as RestrictAccess, with null kept apart from
                // false.
                _Featured = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Featured");
                OnFeaturedChanged();
            }
        }
        private Nullable<global::System.Boolean> _Featured;
        partial void OnFeaturedChanging(Nullable<global::System.Boolean> value);
        partial void OnFeaturedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute()]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute()]
        [DataMemberAttribute()]
        public global::System.String PageContent
        {
            get
            {
                return _PageContent;
            }
            set
            {
                OnPageContentChanging(value);
                ReportPropertyChanging("PageContent");
                _PageContent = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("PageContent");
                OnPageContentChanged();
            }
        }
        private global::System.String _PageContent;
        partial void OnPageContentChanging(global::System.String value);
        partial void OnPageContentChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime CreatedDate
        {
            get
            {
                return _CreatedDate;
            }
            set
            {
                OnCreatedDateChanging(value);
                ReportPropertyChanging("CreatedDate");
                // No setter fills in the current time. The value is whatever the caller passes,
                // and an instance built without CreateTag holds DateTime.MinValue.
                _CreatedDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CreatedDate");
                OnCreatedDateChanged();
            }
        }
        private global::System.DateTime _CreatedDate;
        partial void OnCreatedDateChanging(global::System.DateTime value);
        partial void OnCreatedDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime ModifiedDate
        {
            get
            {
                return _ModifiedDate;
            }
            set
            {
                OnModifiedDateChanging(value);
                ReportPropertyChanging("ModifiedDate");
                // None of the other setters touch this value, so it changes only when it is
                // assigned directly.
                _ModifiedDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ModifiedDate");
                OnModifiedDateChanged();
            }
        }
        private global::System.DateTime _ModifiedDate;
        partial void OnModifiedDateChanging(global::System.DateTime value);
        partial void OnModifiedDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute()]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> HideInTagMenu
        {
            get
            {
                return _HideInTagMenu;
            }
            set
            {
                OnHideInTagMenuChanging(value);
                ReportPropertyChanging("HideInTagMenu");
                // Another three-state flag; a new Tag starts with null here, not false.
                _HideInTagMenu = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("HideInTagMenu");
                OnHideInTagMenuChanged();
            }
        }
        private Nullable<global::System.Boolean> _HideInTagMenu;
        partial void OnHideInTagMenuChanging(Nullable<global::System.Boolean> value);
        partial void OnHideInTagMenuChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItemFeatureOnTag_Tag", "ContentItemFeatureOnTag")]
        public EntityCollection<ContentItemFeatureOnTag> ContentItemFeatureOnTags
        {
            get
            {
                // The RelationshipManager owns this collection, not the Tag. It is created on
                // first access and tied to the FK_ContentItemFeatureOnTag_Tag association, so
                // adding an item to it links that ContentItemFeatureOnTag to this tag.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContentItemFeatureOnTag>("SlamCmsModel.FK_ContentItemFeatureOnTag_Tag", "ContentItemFeatureOnTag");
            }
            set
            {
                // A null assignment is ignored and the current collection stays in place. A
                // non-null collection becomes the related end for this association, which lets a
                // DataContract deserializer supply the collection it has read.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContentItemFeatureOnTag>("SlamCmsModel.FK_ContentItemFeatureOnTag_Tag", "ContentItemFeatureOnTag", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_Tag_List", "List")]
        public List List
        {
            get
            {
                // Returns the single related List through the FK_Tag_List reference, the same end
                // that ListReference exposes. The result is null when no List is linked or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_Tag_List", "List").Value;
            }
            // Unlike the collection setters, this passes null straight through, which clears the
            // link to the List.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_Tag_List", "List").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<List> ListReference
        {
            get
            {
                // Gives access to the reference end itself, so callers can load the List or
                // inspect the link without going through the List property.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_Tag_List", "List");
            }
            set
            {
                // Null is ignored, so the reference end can only be replaced by another one and
                // never removed.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<List>("SlamCmsModel.FK_Tag_List", "List", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagCulture_TagCulture", "TagCulture")]
        public EntityCollection<TagCulture> TagCultures
        {
            get
            {
                // Works like ContentItemFeatureOnTags, using the FK_TagCulture_TagCulture
                // association with TagCulture at the far end.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TagCulture>("SlamCmsModel.FK_TagCulture_TagCulture", "TagCulture");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TagCulture>("SlamCmsModel.FK_TagCulture_TagCulture", "TagCulture", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagHierarchyPosition_Tag", "TagHierarchyPosition")]
        public EntityCollection<TagHierarchyPosition> TagHierarchyPositions
        {
            get
            {
                // XML and SOAP serializers skip navigation properties like this one, but
                // DataContractSerializer includes them. Because IsReference=true is set on the
                // class, that serializer writes each entity once, so links that run from a related
                // entity back to this tag do not recurse.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TagHierarchyPosition>("SlamCmsModel.FK_TagHierarchyPosition_Tag", "TagHierarchyPosition");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TagHierarchyPosition>("SlamCmsModel.FK_TagHierarchyPosition_Tag", "TagHierarchyPosition", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "ContentItemTag", "ContentItem")]
        public EntityCollection<ContentItem> ContentItems
        {
            get
            {
                // Holds every ContentItem that the ContentItemTag association ties to this tag.
                // Adding or removing an item here changes the association, not the ContentItem's
                // own columns.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContentItem>("SlamCmsModel.ContentItemTag", "ContentItem");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContentItem>("SlamCmsModel.ContentItemTag", "ContentItem", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "DefaultTag", "SiteOrListDefault")]
        public EntityCollection<SiteOrListDefault> SiteOrListDefaults
        {
            get
            {
                // Uses the SiteOrListDefault end of the DefaultTag association, with the same
                // lazily created collection and the same setter that ignores null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SiteOrListDefault>("SlamCmsModel.DefaultTag", "SiteOrListDefault");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SiteOrListDefault>("SlamCmsModel.DefaultTag", "SiteOrListDefault", value);
                }
            }
        }

        /// <summary>
        /// Reads and writes the User end of the TagOwner association, in the same way as the other
        /// collections, and ignores a null assignment.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "TagOwner", "User")]
        public EntityCollection<User> Users
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<User>("SlamCmsModel.TagOwner", "User");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<User>("SlamCmsModel.TagOwner", "User", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "TagScope", "ContentType")]
        public EntityCollection<ContentType> ContentTypes
        {
            get
            {
                // Covers the ContentType end of the TagScope association, and like the other
                // collection setters this one ignores null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContentType>("SlamCmsModel.TagScope", "ContentType");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContentType>("SlamCmsModel.TagScope", "ContentType", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "TagTagTree", "TagTree")]
        public EntityCollection<TagTree> TagTrees
        {
            get
            {
                // Covers the TagTree end of the TagTagTree association, again with a setter that
                // leaves the current collection in place when given null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TagTree>("SlamCmsModel.TagTagTree", "TagTree");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TagTree>("SlamCmsModel.TagTagTree", "TagTree", value);
                }
            }
        }
    }
}

#pragma warning restore 1591
