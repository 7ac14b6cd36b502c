using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Slam.Configuration;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// The "ContentItem" section of slam.config:
    /// Field elements are the columns of table ContentItem, the first one its key (Name is the value the
    /// column takes, see ContentItemServices.GetContentItemFieldValues);
    /// TagAssociation, FeatureOnTagAssociation and FeatureLocationAssociation may rename the association
    /// tables and their second side (AssociationName, SecondTable, SecondColumn, SecondSqlType);
    /// ClearCacheUrl elements (Url, Uri, AuthType, UserName, Password, Domain) are called with the item's id;
    /// Type elements (Name or TableName, Id, SiteCollection) hold the type's FrontEndUrl, SlugFormat,
    /// AllowFrontEndUrlCharacters, ContentItemType, ContentItemOnly and PreventDelete, and as Field elements
    /// (Name, ContentItemName) the type fields that go to ContentItem columns instead of the type's table.
    /// </summary>
    public class ContentItemProfileSection
    {
        readonly XElement section;

        public ContentItemProfileSection(XDocument config)
        {
            section = config.Root;
        }

        public ContentItemConfiguredType GetContentItemConfiguredType(string path, string listId, string typeName)
        {
            var type = FindType(path, listId, typeName) ?? new XElement("Type");
            return new ContentItemConfiguredType
            {
                Id = (string)type.Attribute("Id") ?? listId,
                Name = (string)type.Attribute("Name") ?? typeName,
                FrontEndUrl = (string)type.Attribute("FrontEndUrl") ?? "",
                SlugFormat = (string)type.Attribute("SlugFormat") ?? "",
                AllowFrontEndUrlCharacters = (string)type.Attribute("AllowFrontEndUrlCharacters") ?? "",
                ContentItemType = (string)type.Attribute("ContentItemType"),
                ContentItemOnly = (bool?)type.Attribute("ContentItemOnly") ?? false,
                TableName = (string)type.Attribute("TableName"),
                PreventDelete = (bool?)type.Attribute("PreventDelete") ?? false
            };
        }

        public IEnumerable<Field> GetContentItemFields()
        {
            return section.Elements("Field").Select(f => (Field)new SqlMappedField
            {
                Name = (string)f.Attribute("Name"),
                Column = (string)f.Attribute("Column") ?? (string)f.Attribute("Name"),
                SqlType = (string)f.Attribute("SqlType") ?? "nvarchar(max)",
                Required = (bool?)f.Attribute("Required") ?? false
            }).ToList();
        }

        /// <summary>
        /// The ContentItem columns are the same for every data mapping.
        /// </summary>
        public IEnumerable<Field> GetContentItemFields(XmlSqlDataMapping mapping)
        {
            return GetContentItemFields();
        }

        public IEnumerable<ContentItemField> GetTypeContentItemFields(string path, string listId, string typeName)
        {
            var type = FindType(path, listId, typeName);
            if (type == null)
                return new List<ContentItemField>();
            return type.Elements("Field").Select(f => new ContentItemField
            {
                Name = (string)f.Attribute("Name"),
                ContentItemName = (string)f.Attribute("ContentItemName") ?? (string)f.Attribute("Name"),
                Column = (string)f.Attribute("ContentItemName") ?? (string)f.Attribute("Name"),
                SqlType = (string)f.Attribute("SqlType") ?? "nvarchar(max)"
            }).ToList();
        }

        public SqlMappedAssociationField GetContentItemTagAssociationField(XmlSqlDataMapping mapping)
        {
            return Association("TagAssociation", "ContentItemTag", "Tag", "TagID", "varchar(25)");
        }

        public SqlMappedAssociationField GetContentItemFeatureOnTagAssociationField()
        {
            return Association("FeatureOnTagAssociation", "ContentItemFeatureOnTag", "Tag", "TagID", "varchar(25)");
        }

        public SqlMappedAssociationField GetContentItemFeatureOnTagAssociationField(XmlSqlDataMapping mapping)
        {
            return GetContentItemFeatureOnTagAssociationField();
        }

        public SqlMappedAssociationField GetContentItemFeatureLocationAssociationField()
        {
            return Association("FeatureLocationAssociation", "ContentItemFeatureLocation", "FeatureLocation", "FeatureLocationID", "nvarchar(50)");
        }

        public SqlMappedAssociationField GetContentItemFeatureLocationAssociationField(XmlSqlDataMapping mapping)
        {
            return GetContentItemFeatureLocationAssociationField();
        }

        public IEnumerable<ClearCacheUrl> GetClearCacheUrls()
        {
            return section.Elements("ClearCacheUrl").Select(e => new ClearCacheUrl
            {
                Url = (string)e.Attribute("Url"),
                Uri = (string)e.Attribute("Uri"),
                AuthType = (string)e.Attribute("AuthType"),
                UserName = (string)e.Attribute("UserName"),
                Password = (string)e.Attribute("Password"),
                Domain = (string)e.Attribute("Domain")
            }).ToList();
        }

        /// <summary>
        /// The first side is table ContentItem and its key column; the second side defaults to the given
        /// table and key.
        /// </summary>
        private SqlMappedAssociationField Association(string element, string name, string table, string column, string sqlType)
        {
            var e = section.Element(element) ?? new XElement(element);
            var key = GetContentItemFields().OfType<SqlMappedField>().First();
            var secondTable = (string)e.Attribute("SecondTable") ?? table;
            var secondColumn = (string)e.Attribute("SecondColumn") ?? column;
            return new SqlMappedAssociationField
            {
                Name = name,
                AssociationName = (string)e.Attribute("AssociationName") ?? name,
                AssociatedTypeName = secondTable,
                FirstAssociatedTypeTableName = "ContentItem",
                FirstAssociatedTypeIdColumn = key.Column,
                FirstAssociatedTypeIdSqlType = key.SqlType,
                FirstAssociatedTypeIdSourceColumn = key.Column,
                SecondAssociatedTypeTableName = secondTable,
                SecondAssociatedTypeIdColumn = secondColumn,
                SecondAssociatedTypeIdSqlType = (string)e.Attribute("SecondSqlType") ?? sqlType,
                SecondAssociatedTypeIdSourceColumn = secondColumn
            };
        }

        /// <summary>
        /// The type of the site collection (no SiteCollection attribute: any) with that list id, else with
        /// that name or table name.
        /// </summary>
        private XElement FindType(string path, string listId, string typeName)
        {
            var types = section.Elements("Type").Where(t => t.Attribute("SiteCollection") == null || ((string)t.Attribute("SiteCollection")).Trim('/').Equals(path ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
            Guid id, typeId;
            return types.FirstOrDefault(t => Guid.TryParse(listId, out id) && Guid.TryParse((string)t.Attribute("Id"), out typeId) && id == typeId)
                ?? types.FirstOrDefault(t => typeName.Equals((string)t.Attribute("Name"), StringComparison.OrdinalIgnoreCase) || typeName.Equals((string)t.Attribute("TableName"), StringComparison.OrdinalIgnoreCase));
        }
    }
}
