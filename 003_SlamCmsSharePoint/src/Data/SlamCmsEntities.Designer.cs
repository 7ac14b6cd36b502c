using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Core.EntityClient;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace SlamCms.SharePoint.Data
{
	#region Entities

	#region List

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="List")]
	public partial class List : EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new List object.
		/// </summary>
		/// <param name="listID">Initial value of the ListID property.</param>
		/// <param name="defaultViewUrl">Initial value of the DefaultViewUrl property.</param>
		/// <param name="newFormUrl">Initial value of the NewFormUrl property.</param>
		/// <param name="editFormUrl">Initial value of the EditFormUrl property.</param>
		/// <param name="displayFormUrl">Initial value of the DisplayFormUrl property.</param>
		public static List CreateList(global::System.Guid listID, global::System.String defaultViewUrl, global::System.String newFormUrl, global::System.String editFormUrl, global::System.String displayFormUrl)
		{
			List list = new List();
			list.ListID = listID;
			list.DefaultViewUrl = defaultViewUrl;
			list.NewFormUrl = newFormUrl;
			list.EditFormUrl = editFormUrl;
			list.DisplayFormUrl = displayFormUrl;
			return list;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[DataMemberAttribute()]
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		public global::System.Guid ListID
		{
			get
			{
				return _ListID;
			}
			set
			{
				ListIDChanging(value);
				ReportPropertyChanging("ListID");
				_ListID = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("ListID");
				ListIDChanged();
			}
		}
		private global::System.Guid _ListID;
		partial void ListIDChanging(global::System.Guid value);
		partial void ListIDChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[DataMemberAttribute()]
		[EdmScalarPropertyAttribute(IsNullable=false)]
		public global::System.String DefaultViewUrl
		{
			get
			{
				return _DefaultViewUrl;
			}
			set
			{
				OnDefaultViewUrlChanging(value);
				ReportPropertyChanging("DefaultViewUrl");
				_DefaultViewUrl = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("DefaultViewUrl");
				OnDefaultViewUrlChanged();
			}
		}
		private global::System.String _DefaultViewUrl;
		partial void OnDefaultViewUrlChanging(global::System.String value);
		partial void OnDefaultViewUrlChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[DataMemberAttribute()]
		[EdmScalarPropertyAttribute(IsNullable=false)]
		public global::System.String NewFormUrl
		{
			get
			{
				return _NewFormUrl;
			}
			set
			{
				OnNewFormUrlChanging(value);
				ReportPropertyChanging("NewFormUrl");
				_NewFormUrl = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("NewFormUrl");
				OnNewFormUrlChanged();
			}
		}
		private global::System.String _NewFormUrl;
		partial void OnNewFormUrlChanging(global::System.String value);
		partial void OnNewFormUrlChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[DataMemberAttribute()]
		[EdmScalarPropertyAttribute(IsNullable=false)]
		public global::System.String EditFormUrl
		{
			get
			{
				return _EditFormUrl;
			}
			set
			{
				OnEditFormUrlChanging(value);
				ReportPropertyChanging("EditFormUrl");
				_EditFormUrl = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("EditFormUrl");
				OnEditFormUrlChanged();
			}
		}
		private global::System.String _EditFormUrl;
		partial void OnEditFormUrlChanging(global::System.String value);
		partial void OnEditFormUrlChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[DataMemberAttribute()]
		[EdmScalarPropertyAttribute(IsNullable=false)]
		public global::System.String DisplayFormUrl
		{
			get
			{
				return _DisplayFormUrl;
			}
			set
			{
				OnDisplayFormUrlChanging(value);
				ReportPropertyChanging("DisplayFormUrl");
				_DisplayFormUrl = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("DisplayFormUrl");
				OnDisplayFormUrlChanged();
			}
		}
		private global::System.String _DisplayFormUrl;
		partial void OnDisplayFormUrlChanging(global::System.String value);
		partial void OnDisplayFormUrlChanged();

		#endregion

	
		#region Navigation Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItem_List", "ContentItem")]
		public EntityCollection<global::SlamCms.SharePoint.Data.ContentItem> ContentItems
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.ContentItem>("SlamCmsModel.FK_ContentItem_List", "ContentItem");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.ContentItem>("SlamCmsModel.FK_ContentItem_List", "ContentItem", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentType_List", "ContentType")]
		public EntityCollection<global::SlamCms.SharePoint.Data.ContentType> ContentTypes
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.ContentType>("SlamCmsModel.FK_ContentType_List", "ContentType");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.ContentType>("SlamCmsModel.FK_ContentType_List", "ContentType", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_FeatureLocation_List", "FeatureLocation")]
		public EntityCollection<global::SlamCms.SharePoint.Data.FeatureLocation> FeatureLocations
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.FeatureLocation>("SlamCmsModel.FK_FeatureLocation_List", "FeatureLocation");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.FeatureLocation>("SlamCmsModel.FK_FeatureLocation_List", "FeatureLocation", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_Icon_List", "Icon")]
		public EntityCollection<global::SlamCms.SharePoint.Data.Icon> Icons
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Icon>("SlamCmsModel.FK_Icon_List", "Icon");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Icon>("SlamCmsModel.FK_Icon_List", "Icon", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_SiteOrListDefault_List", "SiteOrListDefault")]
		public EntityCollection<global::SlamCms.SharePoint.Data.SiteOrListDefault> SiteOrListDefaults
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.SiteOrListDefault>("SlamCmsModel.FK_SiteOrListDefault_List", "SiteOrListDefault");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.SiteOrListDefault>("SlamCmsModel.FK_SiteOrListDefault_List", "SiteOrListDefault", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagCategory_List", "TagCategory")]
		public EntityCollection<global::SlamCms.SharePoint.Data.TagCategory> TagCategories
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.TagCategory>("SlamCmsModel.FK_TagCategory_List", "TagCategory");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.TagCategory>("SlamCmsModel.FK_TagCategory_List", "TagCategory", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_TagTree_List", "TagTree")]
		public EntityCollection<global::SlamCms.SharePoint.Data.TagTree> TagTrees
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.TagTree>("SlamCmsModel.FK_TagTree_List", "TagTree");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.TagTree>("SlamCmsModel.FK_TagTree_List", "TagTree", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_Zone_List", "Zone")]
		public EntityCollection<global::SlamCms.SharePoint.Data.Zone> Zones
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Zone>("SlamCmsModel.FK_Zone_List", "Zone");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Zone>("SlamCmsModel.FK_Zone_List", "Zone", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_List_Site", "Site")]
		public global::SlamCms.SharePoint.Data.Site Site
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.Site>("SlamCmsModel.FK_List_Site", "Site").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.Site>("SlamCmsModel.FK_List_Site", "Site").Value = value;
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<global::SlamCms.SharePoint.Data.Site> SiteReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.Site>("SlamCmsModel.FK_List_Site", "Site");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::SlamCms.SharePoint.Data.Site>("SlamCmsModel.FK_List_Site", "Site", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_Tag_List", "Tag")]
		public EntityCollection<global::SlamCms.SharePoint.Data.Tag> Tags
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Tag>("SlamCmsModel.FK_Tag_List", "Tag");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Tag>("SlamCmsModel.FK_Tag_List", "Tag", value);
				}
			}
		}

		#endregion

	}
	
	#endregion
	
    #region Site
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName = "SlamCmsModel", Name = "Site")]
    public partial class Site : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new Site object.
        /// </summary>
        /// <param name="siteID">Initial value of the SiteID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="title">Initial value of the Title property.</param>
        /// <param name="url">Initial value of the Url property.</param>
        public static Site CreateSite(System.Guid siteID, global::System.String name, global::System.String title, global::System.String url)
        {
            Site site = new Site();
            site.SiteID = siteID;
            site.Name = name;
            site.Title = title;
            site.Url = url;
            return site;
        }
        #endregion

        #region Primitive Properties
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
        public global::System.Guid SiteID
        {
            get
            {
                return _SiteID;
            }
            set
            {
                SiteIDChanging(value);
                ReportPropertyChanging("SiteID");
                _SiteID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SiteID");
                SiteIDChanged();
            }
        }
        private global::System.Guid _SiteID;
        partial void SiteIDChanging(global::System.Guid value);
        partial void SiteIDChanged();
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
		[DataMember()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
		[DataMember()]
        public global::System.String Title
        {
            get
            {
                return _Title;
            }
            set
            {
                OnTitleChanging(value);
                ReportPropertyChanging("Title");
                _Title = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Title");
                OnTitleChanged();
            }
        }
        private global::System.String _Title;
        partial void OnTitleChanging(global::System.String value);
        partial void OnTitleChanged();
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
		[DataMember()]
        public global::System.String Url
        {
            get
            {
                return _Url;
            }
            set
            {
                OnUrlChanging(value);
                ReportPropertyChanging("Url");
                _Url = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Url");
                OnUrlChanged();
            }
        }
        private global::System.String _Url;
        partial void OnUrlChanging(global::System.String value);
        partial void OnUrlChanged();

        #endregion

    
        #region Navigation Properties
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
		[SoapIgnore()]
		[XmlIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("SlamCmsModel", "FK_List_Site", "List")]
        public EntityCollection<global::SlamCms.SharePoint.Data.List> Lists
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.List>("SlamCmsModel.FK_List_Site", "List");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.List>("SlamCmsModel.FK_List_Site", "List", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
		[SoapIgnore()]
        [DataMember()]
		[XmlIgnore()]
        [EdmRelationshipNavigationProperty("SlamCmsModel", "FK_Site_SiteCollection", "SiteCollection")]
        public global::SlamCms.SharePoint.Data.SiteCollection SiteCollection
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.SiteCollection>("SlamCmsModel.FK_Site_SiteCollection", "SiteCollection").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.SiteCollection>("SlamCmsModel.FK_Site_SiteCollection", "SiteCollection").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
		[BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::SlamCms.SharePoint.Data.SiteCollection> SiteCollectionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.SiteCollection>("SlamCmsModel.FK_Site_SiteCollection", "SiteCollection");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::SlamCms.SharePoint.Data.SiteCollection>("SlamCmsModel.FK_Site_SiteCollection", "SiteCollection", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("SlamCmsModel", "GroupSite", "Group")]
        public EntityCollection<global::SlamCms.SharePoint.Data.Group> Groups
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Group>("SlamCmsModel.GroupSite", "Group");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Group>("SlamCmsModel.GroupSite", "Group", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("SlamCmsModel", "ZoneSite", "Zone")]
        public EntityCollection<global::SlamCms.SharePoint.Data.Zone> Zones
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Zone>("SlamCmsModel.ZoneSite", "Zone");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Zone>("SlamCmsModel.ZoneSite", "Zone", value);
                }
            }
        }
    
		#endregion

    }
    #endregion
	
    #region SiteCollection
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
	[Serializable()]
	[DataContract(IsReference = true)]
	[EdmEntityType(NamespaceName = "SlamCmsModel", Name = "SiteCollection")]
    public partial class SiteCollection : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new SiteCollection object.
        /// </summary>
        /// <param name="siteCollectionID">Initial value of the SiteCollectionID property.</param>
        /// <param name="serverRelativeUrl">Initial value of the ServerRelativeUrl property.</param>
        public static SiteCollection CreateSiteCollection(System.Guid siteCollectionID, global::System.String serverRelativeUrl)
        {
            SiteCollection siteCollection = new SiteCollection();
            siteCollection.SiteCollectionID = siteCollectionID;
            siteCollection.ServerRelativeUrl = serverRelativeUrl;
            return siteCollection;
        }
        #endregion

        #region Primitive Properties
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
        public global::System.Guid SiteCollectionID
        {
            get
            {
                return _SiteCollectionID;
            }
            set
            {
                SiteCollectionIDChanging(value);
                ReportPropertyChanging("SiteCollectionID");
                _SiteCollectionID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SiteCollectionID");
                SiteCollectionIDChanged();
            }
        }
        private global::System.Guid _SiteCollectionID;
        partial void SiteCollectionIDChanging(global::System.Guid value);
        partial void SiteCollectionIDChanged();
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
		[DataMember()]
        public global::System.String ServerRelativeUrl
        {
            get
            {
                return _ServerRelativeUrl;
            }
            set
            {
                OnServerRelativeUrlChanging(value);
                ReportPropertyChanging("ServerRelativeUrl");
                _ServerRelativeUrl = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ServerRelativeUrl");
                OnServerRelativeUrlChanged();
            }
        }
        private global::System.String _ServerRelativeUrl;
        partial void OnServerRelativeUrlChanging(global::System.String value);
        partial void OnServerRelativeUrlChanged();

        #endregion

    
        #region Navigation Properties
		
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [XmlIgnore()]
		[SoapIgnore()]
        [EdmRelationshipNavigationProperty("SlamCmsModel", "FK_Site_SiteCollection", "Site")]
        public EntityCollection<global::SlamCms.SharePoint.Data.Site> Sites
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Site>("SlamCmsModel.FK_Site_SiteCollection", "Site");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Site>("SlamCmsModel.FK_Site_SiteCollection", "Site", value);
                }
            }
        }

        #endregion

    }
    #endregion
    #endregion
    
}
