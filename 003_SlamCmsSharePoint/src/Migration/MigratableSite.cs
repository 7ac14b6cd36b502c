/*
 * Models one site in a migration tree. Each node holds its own settings, its features, fields,
 * content types, lists, quick-launch items, a property bag and its child sites, and it can link
 * back to its parent. ToXml writes a Site element with the scalar settings as attributes and each
 * collection as a child element, recursing into child sites. FromXml reads the same shape back and
 * sets each rebuilt child's ParentSite, so upward searches work after loading. The lookup methods
 * first walk up from this node through ParentSite and only then down through Sites. Lists are
 * matched by comparing their Id string with the Guid's ToString form, and sites by
 * case-insensitive Url.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SlamCms.Common;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableSite : IMigratable
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public string Template { get; set; }
        public uint Language { get; set; }
        public bool UseUniquePermissions { get; set; }
        public bool UseSharedNavigation { get; set; }
        public bool LinkInTopNavigationBar { get; set; }
        /// <summary>
        /// Null at the root. It is set by the one-argument constructor or by SitesFromXml and read
        /// by the upward lookups. ToXml never writes it, so the XML holds no back-references.
        /// </summary>
        public MigratableSite ParentSite { get; set; }

        public MigratableContentTypeList ContentTypes { get; set; }
        public List<MigratableFeature> Features { get; set; }
        public MigratableFieldList Fields { get; set; }
        public List<MigratableList> Lists { get; set; }
        public List<MigratableQuickLaunchItem> QuickLaunchItems { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public List<MigratableSite> Sites { get; set; }

        /// <summary>
        /// Every collection starts empty, so ToXml and the lookups can iterate without null checks
        /// and FromXml can append to them.
        /// </summary>
        public MigratableSite()
        {
            Lists = new List<MigratableList>();
            ContentTypes = new MigratableContentTypeList();
            Fields = new MigratableFieldList();
            QuickLaunchItems = new List<MigratableQuickLaunchItem>();
            Properties = new Dictionary<string, object>();
            Sites = new List<MigratableSite>();
            Features = new List<MigratableFeature>();
        }

        /// <summary>
        /// This links only upward and does not add the new site to parentSite.Sites, so the caller
        /// must add it there for downward searches to find it.
        /// </summary>
        public MigratableSite(MigratableSite parentSite) : this()
        {
            ParentSite = parentSite;
        }

        /// <summary>
        /// Returns the site whose Lists contain the id, or null if no site does. This site and its
        /// ancestors are checked first, then this site's descendants depth-first.
        /// </summary>
        public MigratableSite GetListSite(Guid listId)
        {
            var site = GetParentListSite(listId);
            if (site == null)
                site = GetListSubSite(listId);

            return site;
        }

        /// <summary>
        /// Ancestors win over descendants. For example, with a root "/" and a child "/a", calling
        /// this on the child with "/" fails on "/a", moves to the parent and returns the root.
        /// Every visited node needs a non-null Url because Url.Equals is called on it.
        /// </summary>
        public MigratableSite GetSite(string url)
        {
            var site = GetParentSite(url);
            if (site == null)
                site = GetSubSite(url);

            return site;
        }

        public MigratableList GetList(Guid id)
        {
            var list = GetParentSiteList(id);
            if (list == null)
                list = GetSubSiteList(id);

            return list;
        }

        /// <summary>
        /// Scans all of this site's lists, then tries each child subtree in order and stops at the
        /// first subtree that returns a site.
        /// </summary>
        private MigratableSite GetListSubSite(Guid listId)
        {
            MigratableSite site = null;

            foreach (var mList in Lists)
            {
                // string.Equals is ordinal and case-sensitive, so Id must be stored in
                // Guid.ToString()'s lowercase, hyphenated form. An uppercase or braced Id never
                // matches.
                if (mList.Id.Equals(listId.ToString()))
                    site = this;
            }

            if (site == null && Sites.Count > 0)
            {
                foreach (var mySite in Sites)
                {
                    site = mySite.GetListSubSite(listId);
                    if (site != null)
                        break;
                }
            }

            return site;
        }

        /// <summary>
        /// Pre-order depth-first search: this Url first, then each child's whole subtree before the
        /// next child is tried.
        /// </summary>
        private MigratableSite GetSubSite(string url)
        {
            MigratableSite site = null;

            if (Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                site = this;
            else if (Sites.Count > 0)
            {
                foreach (var mySite in Sites)
                {
                    site = mySite.GetSubSite(url);
                    if (site != null)
                        break;
                }
            }

            return site;
        }

        /// <summary>
        /// The loop does not break, so if several lists in one site share the id, the last one is
        /// returned.
        /// </summary>
        private MigratableList GetSubSiteList(Guid id)
        {
            MigratableList mList = null;

            foreach (var list in Lists)
            {
                if (list.Id.Equals(id.ToString()))
                    mList = list;
            }

            if (mList == null)
            {
                foreach (var site in Sites)
                {
                    mList = site.GetSubSiteList(id);
                    if (mList != null)
                        break;
                }
            }

            return mList;
        }

        /// <summary>
        /// Searches upward only. Recursion ends at the root, where ParentSite is null.
        /// </summary>
        private MigratableSite GetParentListSite(Guid listId)
        {
            MigratableSite site = null;

            foreach (var mList in Lists)
            {
                if (mList.Id.Equals(listId.ToString()))
                    site = this;
            }

            if (site == null && ParentSite != null)
                site = ParentSite.GetParentListSite(listId);

            return site;
        }

        private MigratableSite GetParentSite(string url)
        {
            MigratableSite site = null;

            if (Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                site = this;
            else if (ParentSite != null)
                site = ParentSite.GetParentSite(url);

            return site;
        }

        /// <summary>
        /// Same upward walk as GetParentListSite, but it returns the matching list instead of its
        /// site.
        /// </summary>
        private MigratableList GetParentSiteList(Guid id)
        {
            MigratableList mList = null;

            foreach (var list in Lists)
            {
                if (list.Id.Equals(id.ToString()))
                    mList = list;
            }

            if (mList == null && ParentSite != null)
                mList = ParentSite.GetParentSiteList(id);

            return mList;
        }

        #region IMigratable Members

        /// <summary>
        /// Child elements are always emitted, even when empty, in a fixed order. Scalar properties
        /// must be non-null because XAttribute rejects a null value. Bools are written as "true" or
        /// "false", which bool.Parse in FromXml accepts.
        /// </summary>
        public XElement ToXml()
        {
            var element = new XElement("Site");
            element.Add(new XAttribute("Id", Id));
            element.Add(new XAttribute("Title", Title));
            element.Add(new XAttribute("Description", Description));
            element.Add(new XAttribute("Url", Url));
            element.Add(new XAttribute("Template", Template));
            element.Add(new XAttribute("Language", Language));
            element.Add(new XAttribute("UseUniquePermissions", UseUniquePermissions));
            element.Add(new XAttribute("UseSharedNavigation", UseSharedNavigation));
            element.Add(new XAttribute("LinkInTopNavigationBar", LinkInTopNavigationBar));
            element.Add(FeaturesToXml());
            element.Add(PropertiesToXml());
            element.Add(Fields.ToXml());
            element.Add(ContentTypes.ToXml());
            element.Add(ListsToXml());
            element.Add(QuickLaunchToXml());
            element.Add(SitesToXml());

            return element;
        }

        /// <summary>
        /// Every scalar attribute and the QuickLaunch child are required, because a missing one
        /// makes Attribute or Element return null and .Value then throws. Features, Lists,
        /// Properties and Sites may be absent. Collections are appended to, not cleared, so a
        /// second call on the same instance adds duplicates.
        /// </summary>
        public void FromXml(XElement element)
        {
            Id = element.Attribute("Id").Value;
            Title = element.Attribute("Title").Value;
            Description = element.Attribute("Description").Value;
            Url = element.Attribute("Url").Value;
            Template = element.Attribute("Template").Value;
            Language = uint.Parse(element.Attribute("Language").Value);
            UseUniquePermissions = bool.Parse(element.Attribute("UseUniquePermissions").Value);
            UseSharedNavigation = bool.Parse(element.Attribute("UseSharedNavigation").Value);
            LinkInTopNavigationBar = bool.Parse(element.Attribute("LinkInTopNavigationBar").Value);

            // ContentTypes and Fields receive the whole Site element, not one of its children.
            ContentTypes.FromXml(element);
            Fields.FromXml(element);
            FeaturesFromXml(element);
            ListsFromXml(element);
            PropertiesFromXml(element);
            SitesFromXml(element);

            foreach (var itemElement in element.Element("QuickLaunch").Elements())
            {
                var item = new MigratableQuickLaunchItem();
                item.FromXml(itemElement);
                QuickLaunchItems.Add(item);
            }
        }

        #endregion IMigratable Members

        #region Helpers

        private XElement FeaturesToXml()
        {
            var featuresElement = new XElement("Features");
            foreach (var feature in Features)
            {
                featuresElement.Add(feature.ToXml());
            }

            return featuresElement;
        }

        /// <summary>
        /// Every child of Features is read as a feature, whatever its element name.
        /// </summary>
        private void FeaturesFromXml(XElement element)
        {
            var featuresElement = element.Element("Features");
            if (featuresElement != null && featuresElement.HasElements)
            {
                foreach (var item in featuresElement.Elements())
                {
                    var feature = new MigratableFeature();
                    feature.FromXml(item);
                    Features.Add(feature);
                }
            }
        }

        private XElement ListsToXml()
        {
            var listsElement = new XElement("Lists");
            foreach (var list in Lists)
            {
                listsElement.Add(list.ToXml());
            }

            return listsElement;
        }

        private void ListsFromXml(XElement element)
        {
            var listsElement = element.Element("Lists");
            if (listsElement != null && listsElement.HasElements)
            {
                foreach (var item in listsElement.Elements())
                {
                    var list = new MigratableList();
                    list.FromXml(item);
                    Lists.Add(list);
                }
            }
        }

        private XElement PropertiesToXml()
        {
            var propertiesElement = new XElement("Properties");
            foreach (var property in Properties)
            {
                // A null value is written as an empty string. PropertiesFromXml reads every value
                // back as a string, so the original value type is not kept.
                propertiesElement.Add(new XElement("Property", new XAttribute("Name", property.Key), new XAttribute("Value", property.Value ?? "")));
            }

            return propertiesElement;
        }

        private void PropertiesFromXml(XElement element)
        {
            var propertiesElement = element.Element("Properties");
            if (propertiesElement != null && propertiesElement.HasElements)
            {
                foreach (var propertyElement in propertiesElement.Elements())
                {
                    // Dictionary.Add throws on a repeated Name, so duplicate Property elements, or
                    // an existing entry with the same key, stop loading here.
                    Properties.Add(
                        propertyElement.Attribute("Name").Value,
                        propertyElement.Attribute("Value").Value
                        );
                }
            }
        }

        private XElement QuickLaunchToXml()
        {
            var quickLaunchElement = new XElement("QuickLaunch");
            foreach (var item in QuickLaunchItems)
            {
                quickLaunchElement.Add(item.ToXml());
            }

            return quickLaunchElement;
        }
        
        private XElement SitesToXml()
        {
            var sitesElement = new XElement("Sites");
            foreach (var site in Sites)
            {
                sitesElement.Add(site.ToXml());
            }

            return sitesElement;
        }

        private void SitesFromXml(XElement element)
        {
            var sitesElement = element.Element("Sites");
            if (sitesElement != null && sitesElement.HasElements)
            {
                foreach (var item in sitesElement.Elements())
                {
                    // ParentSite is set only after FromXml returns. While the child's subtree is
                    // being read the child has no parent; the link exists once loading finishes.
                    var mySite = new MigratableSite();
                    mySite.FromXml(item);
                    mySite.ParentSite = this;
                    Sites.Add(mySite);
                }
            }
        }

        #endregion Helpers
    }
}
