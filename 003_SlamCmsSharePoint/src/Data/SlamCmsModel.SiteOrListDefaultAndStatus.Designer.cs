namespace SlamCms.SharePoint.Data {
    [
    global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0"),
    global::System.Runtime.Serialization.DataContractAttribute(IsReference=true),
    global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="SiteOrListDefault")]
    public partial class SiteOrListDefault : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject {
        /// <summary>
        /// Create a new SiteOrListDefault object.
        /// </summary>
        /// <param name="siteOrListDefaultID">Initial value of the SiteOrListDefaultID property.</param>
        /// <param name="title">Initial value of the Title property.</param>
        /// <param name="siteListUrl">Initial value of the SiteListUrl property.</param>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public static SiteOrListDefault CreateSiteOrListDefault(string siteOrListDefaultID, global::System.String title, global::System.String siteListUrl) {
            SiteOrListDefault siteOrListDefault = new SiteOrListDefault() {
                SiteOrListDefaultID = siteOrListDefaultID,
                Title = title,
                SiteListUrl = siteListUrl
            };
            return siteOrListDefault;
        }
        /// <summary>
        /// Gets or sets the Site or List url value for this default item.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public string SiteOrListDefaultID {
            get {
                return _SiteOrListDefaultID;
            }
            set {
                this.ReportPropertyChanging("SiteOrListDefaultID");
                _SiteOrListDefaultID = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SiteOrListDefaultID");
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private string _SiteOrListDefaultID;
        
        /// <summary>
        /// Gets or sets the title for the default item.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public string Title {
            get {
                return _Title;
            }
            set {
                this.ReportPropertyChanging("Title");
                _Title = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Title");
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private string _Title;
        
        /// <summary>
        /// Gets or sets the url value for the default item.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public string SiteListUrl {
            get {
                return _SiteListUrl;
            }
            set {
                this.ReportPropertyChanging("SiteListUrl");
                _SiteListUrl = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SiteListUrl");
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private string _SiteListUrl;
        /// <summary>
        /// There are no comments for List in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_SiteOrListDefault_List", "List")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::SlamCms.SharePoint.Data.List List {
            get {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.List>("SlamCmsModel.FK_SiteOrListDefault_List", "List").Value;
            }
            set {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.List>("SlamCmsModel.FK_SiteOrListDefault_List", "List").Value = value;
            }
        }
        /// <summary>
        /// Deprecated Method for adding a new object to the List EntityReference. Use the List property instead.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::SlamCms.SharePoint.Data.List> ListReference {
            get {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::SlamCms.SharePoint.Data.List>("SlamCmsModel.FK_SiteOrListDefault_List", "List");
            }
            set {
                if ((value != null)) {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::SlamCms.SharePoint.Data.List>("SlamCmsModel.FK_SiteOrListDefault_List", "List", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for Tag in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "DefaultTag", "Tag")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::SlamCms.SharePoint.Data.Tag> Tags {
            get {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.Tag>("SlamCmsModel.DefaultTag", "Tag");
            }
            set {
                if ((value != null)) {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.Tag>("SlamCmsModel.DefaultTag", "Tag", value);
                }
            }
        }
    }
}
namespace SlamCms.SharePoint.Data {
    [
    global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0"),
    global::System.Runtime.Serialization.DataContractAttribute(IsReference=true),
    global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SlamCmsModel", Name="Status")]
    public partial class Status : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject {
        /// <summary>
        /// Create a new Status object.
        /// </summary>
        /// <param name="statusID">Initial value of the StatusID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public static Status CreateStatus(global::System.Int32 statusID, global::System.String name) {
            Status status = new Status() {
                StatusID = statusID,
                Name = name
            };
            return status;
        }
        /// <summary>
        /// Gets or sets the unique identifier key for this status
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public int StatusID {
            get {
                return _StatusID;
            }
            set {
                this.ReportPropertyChanging("StatusID");
                _StatusID = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("StatusID");
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private int _StatusID;
        
        /// <summary>
        /// Gets or sets the name or title of the status.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        public string Name {
            get {
                return _Name;
            }
            set {
                this.ReportPropertyChanging("Name");
                _Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        private string _Name;
        /// <summary>
        /// There are no comments for ContentItem in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Entity.Design.EntityClassGenerator", "4.0.0.0")]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SlamCmsModel", "FK_ContentItem_Status1", "ContentItem")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::SlamCms.SharePoint.Data.ContentItem> ContentItems {
            get {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::SlamCms.SharePoint.Data.ContentItem>("SlamCmsModel.FK_ContentItem_Status1", "ContentItem");
            }
            set {
                if ((value != null)) {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::SlamCms.SharePoint.Data.ContentItem>("SlamCmsModel.FK_ContentItem_Status1", "ContentItem", value);
                }
            }
        }
    }
}
