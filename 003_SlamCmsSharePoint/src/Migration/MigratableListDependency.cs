/*
 * Records that a list depends on another list, identified by site and list ID, and serializes it
 * as a ListDependency element with SiteId and ListId attributes.
 */
using System;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableListDependency : IMigratable
    {

        #region Public Properties

        public string ListId { get; set; }
        public string SiteId { get; set; }

        #endregion


        public MigratableListDependency()
        {

        }
        public XElement ToXml()
        {
            return new XElement("ListDependency",
                                            new XAttribute("SiteId", SiteId),
                                            new XAttribute("ListId", ListId));
        }

        public void FromXml(XElement element)
        {
            // Both attributes are required; a missing one throws when .Value is read.
            this.ListId = element.Attribute("ListId").Value;
            this.SiteId = element.Attribute("SiteId").Value;
        }
    }
}
