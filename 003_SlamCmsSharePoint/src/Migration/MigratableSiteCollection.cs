using SlamCms.SharePoint.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    /// <summary>
    /// Represents all the data about the SiteCollection that must be migrated 
    /// </summary>
    public class MigratableSiteCollection : IMigratable
    {
        /// <summary>
        /// The url of the SiteCollection
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// A generic list of MigratableSite objects that have been collected from this SiteCollection 
        /// </summary>
        public List<MigratableSite> Sites { get; set; }

        /// <summary>
        /// Initializes a new instance of the MigratableSiteCollection class
        /// </summary>
        public MigratableSiteCollection()
        {
            // Starts empty, so ToXml writes an empty Sites element when nothing has been
            // collected.
            Sites = new List<MigratableSite>();
        }

        /// <summary>
        /// Returns a MigratableList based on the specified ListId
        /// </summary>
        /// <param name="id">The ID of the MigratableList to retrieve</param>
        public MigratableList GetList(string id)
        {
            MigratableList list = null;
            // The first site in Sites order that holds a list with this ID wins; later sites are
            // skipped once one is found. Returns null when there is no match.
            Sites.ForEach(delegate (MigratableSite s)
            {
                if (list == null)
                {
                    list = s.Lists.Where(l => l.Id.Equals(id)).FirstOrDefault();
                }
            });

            return list;
        }

        /// <summary>
        /// Returns a MigratableSite based on the specified site URL
        /// </summary>
        /// <param name="url">The URL of the MigratableSite to retrieve</param>
        /// <returns></returns>
        public MigratableSite GetSite(string url)
        {
            // The first site whose Url equals url, or null when none does.
            return Sites.Where(o => o.Url.Equals(url)).FirstOrDefault();
        }

        /// <summary>
        /// Returns a well formed xml representation of the MigratableSiteCollection
        /// </summary>
        public XElement ToXml()
        {
            XElement node = new XElement("SiteCollection");
            // Url must be set; XAttribute rejects a null value.
            node.Add(new XAttribute("Url", Url));
            node.Add(SitesToXml());
            return node;
        }

        /// <summary>
        /// Populates the XML of the MigratableSiteCollection
        /// </summary>
        /// <param name="node">The XML to populate the object with</param>
        public void FromXml(XElement node)
        {
            // Requires a Url attribute and a Sites child element; if either is missing, a
            // NullReferenceException follows.
            Url = node.Attribute("Url").Value;
            SitesFromXml(node);
        }

        XElement SitesToXml()
        {
            XElement node = new XElement("Sites");
            foreach (MigratableSite site in Sites) 
            {
                node.Add(site.ToXml());
            }

            return node;
        }

        void SitesFromXml(XElement node)
        {
            XElement sNode = node.Element("Sites");
            if (sNode.HasElements)
            {
                // Each child element becomes one MigratableSite, appended to any sites already
                // held.
                foreach (XElement lNode in sNode.Elements())
                {
                    MigratableSite site = new MigratableSite();
                    site.FromXml(lNode);
                    Sites.Add(site);
                }
            }
        }
    }
}
