namespace SlamCms.SharePoint.Data
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    #region Entities
    /// <summary>
    /// There are no comments for ContentItemFeatureOnTag in the schema.
    /// </summary>
    /// <KeyProperties>
    /// ContentItemID, TagID
    /// </KeyProperties>
    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="ContentItemFeatureOnTag")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ContentItemFeatureOnTag : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ContentItemFeatureOnTag object.
        /// </summary>
        /// <param name="contentItemID">Initial value of the ContentItemID property.</param>
        /// <param name="tagID">Initial value of the TagID property.</param>
        /// <param name="featureLevel">Initial value of the FeatureLevel property.</param>
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public static ContentItemFeatureOnTag CreateContentItemFeatureOnTag(global::System.String contentItemID, global::System.String tagID, global::System.Int32 featureLevel)
        {
            ContentItemFeatureOnTag contentItemFeatureOnTag = new ContentItemFeatureOnTag();
            contentItemFeatureOnTag.ContentItemID = contentItemID;
            contentItemFeatureOnTag.TagID = tagID;
            contentItemFeatureOnTag.FeatureLevel = featureLevel;
            return contentItemFeatureOnTag;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for Property ContentItemID in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String ContentItemID
        {
            get
            {
                return _ContentItemID;
            }
            set
            {
                ReportPropertyChanging("ContentItemID");
                _ContentItemID = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ContentItemID");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _ContentItemID;
    
        /// <summary>
        /// There are no comments for Property TagID in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String TagID
        {
            get
            {
                return _TagID;
            }
            set
            {
                ReportPropertyChanging("TagID");
                _TagID = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("TagID");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _TagID;
    
        /// <summary>
        /// There are no comments for Property FeatureLevel in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.Int32 FeatureLevel
        {
            get
            {
                return _FeatureLevel;
            }
            set
            {
                ReportPropertyChanging("FeatureLevel");
                _FeatureLevel = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FeatureLevel");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.Int32 _FeatureLevel;

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// There are no comments for ContentItem in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItemFeatureOnTag_ContentItem", "ContentItem")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public ContentItem ContentItem
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContentItem>("SlamCmsModel.FK_ContentItemFeatureOnTag_ContentItem", "ContentItem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContentItem>("SlamCmsModel.FK_ContentItemFeatureOnTag_ContentItem", "ContentItem").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for ContentItem in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityReference<ContentItem> ContentItemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContentItem>("SlamCmsModel.FK_ContentItemFeatureOnTag_ContentItem", "ContentItem");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ContentItem>("SlamCmsModel.FK_ContentItemFeatureOnTag_ContentItem", "ContentItem", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for Tag in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItemFeatureOnTag_Tag", "Tag")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public Tag Tag
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tag>("SlamCmsModel.FK_ContentItemFeatureOnTag_Tag", "Tag").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tag>("SlamCmsModel.FK_ContentItemFeatureOnTag_Tag", "Tag").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for Tag in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityReference<Tag> TagReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Tag>("SlamCmsModel.FK_ContentItemFeatureOnTag_Tag", "Tag");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Tag>("SlamCmsModel.FK_ContentItemFeatureOnTag_Tag", "Tag", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// There are no comments for ContentType in the schema.
    /// </summary>
    /// <KeyProperties>
    /// ContentTypeID
    /// </KeyProperties>
    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="ContentType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ContentType : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ContentType object.
        /// </summary>
        /// <param name="contentTypeID">Initial value of the ContentTypeID property.</param>
        /// <param name="title">Initial value of the Title property.</param>
        /// <param name="defaultIcon">Initial value of the DefaultIcon property.</param>
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public static ContentType CreateContentType(global::System.String contentTypeID, global::System.String title, global::System.String defaultIcon)
        {
            ContentType contentType = new ContentType();
            contentType.ContentTypeID = contentTypeID;
            contentType.Title = title;
            contentType.DefaultIcon = defaultIcon;
            return contentType;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for Property ContentTypeID in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String ContentTypeID
        {
            get
            {
                return _ContentTypeID;
            }
            set
            {
                ReportPropertyChanging("ContentTypeID");
                _ContentTypeID = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ContentTypeID");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _ContentTypeID;
    
        /// <summary>
        /// There are no comments for Property Title in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String Title
        {
            get
            {
                return _Title;
            }
            set
            {
                ReportPropertyChanging("Title");
                _Title = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Title");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _Title;
    
        /// <summary>
        /// There are no comments for Property DefaultIcon in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String DefaultIcon
        {
            get
            {
                return _DefaultIcon;
            }
            set
            {
                ReportPropertyChanging("DefaultIcon");
                _DefaultIcon = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("DefaultIcon");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _DefaultIcon;
    
        /// <summary>
        /// There are no comments for Property MatchExtension in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String MatchExtension
        {
            get
            {
                return _MatchExtension;
            }
            set
            {
                ReportPropertyChanging("MatchExtension");
                _MatchExtension = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MatchExtension");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _MatchExtension;

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// There are no comments for ContentItems in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItem_ContentType0", "ContentItem")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityCollection<ContentItem> ContentItems
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContentItem>("SlamCmsModel.FK_ContentItem_ContentType0", "ContentItem");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContentItem>("SlamCmsModel.FK_ContentItem_ContentType0", "ContentItem", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for List in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentType_List", "List")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public List List
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_ContentType_List", "List").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_ContentType_List", "List").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for List in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityReference<List> ListReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_ContentType_List", "List");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<List>("SlamCmsModel.FK_ContentType_List", "List", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for FeatureLocation in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FeatureLocationScope", "FeatureLocation")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityCollection<FeatureLocation> FeatureLocations
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FeatureLocation>("SlamCmsModel.FeatureLocationScope", "FeatureLocation");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FeatureLocation>("SlamCmsModel.FeatureLocationScope", "FeatureLocation", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for Tag in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "TagScope", "Tag")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityCollection<Tag> Tags
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Tag>("SlamCmsModel.TagScope", "Tag");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Tag>("SlamCmsModel.TagScope", "Tag", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// There are no comments for FeatureLocation in the schema.
    /// </summary>
    /// <KeyProperties>
    /// FeatureLocationID
    /// </KeyProperties>
    [EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="FeatureLocation")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class FeatureLocation : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FeatureLocation object.
        /// </summary>
        /// <param name="featureLocationID">Initial value of the FeatureLocationID property.</param>
        /// <param name="title">Initial value of the Title property.</param>
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public static FeatureLocation CreateFeatureLocation(global::System.String featureLocationID, global::System.String title)
        {
            FeatureLocation featureLocation = new FeatureLocation();
            featureLocation.FeatureLocationID = featureLocationID;
            featureLocation.Title = title;
            return featureLocation;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for Property FeatureLocationID in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String FeatureLocationID
        {
            get
            {
                return _FeatureLocationID;
            }
            set
            {
                ReportPropertyChanging("FeatureLocationID");
                _FeatureLocationID = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("FeatureLocationID");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _FeatureLocationID;
    
        /// <summary>
        /// There are no comments for Property Title in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable=false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public global::System.String Title
        {
            get
            {
                return _Title;
            }
            set
            {
                ReportPropertyChanging("Title");
                _Title = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Title");
            }
        }
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private global::System.String _Title;

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// There are no comments for ContentItemFeatureLocation in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItemFeatureLocation_FeatureLocation", "ContentItemFeatureLocation")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityCollection<ContentItemFeatureLocation> ContentItemFeatureLocations
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContentItemFeatureLocation>("SlamCmsModel.FK_ContentItemFeatureLocation_FeatureLocation", "ContentItemFeatureLocation");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContentItemFeatureLocation>("SlamCmsModel.FK_ContentItemFeatureLocation_FeatureLocation", "ContentItemFeatureLocation", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for List in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_FeatureLocation_List", "List")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public List List
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_FeatureLocation_List", "List").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_FeatureLocation_List", "List").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for List in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityReference<List> ListReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<List>("SlamCmsModel.FK_FeatureLocation_List", "List");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<List>("SlamCmsModel.FK_FeatureLocation_List", "List", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for ContentType in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FeatureLocationScope", "ContentType")]
        [GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public EntityCollection<ContentType> ContentTypes
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContentType>("SlamCmsModel.FeatureLocationScope", "ContentType");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContentType>("SlamCmsModel.FeatureLocationScope", "ContentType", value);
                }
            }
        }

        #endregion
    }

    #endregion

}
