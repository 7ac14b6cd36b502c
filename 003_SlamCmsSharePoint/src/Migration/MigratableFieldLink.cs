/*
 * Converts a field link's title, static name, source site and source list to and from a FieldLink
 * element, with one attribute for each.
 */
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableFieldLink : IMigratable
    {
        public string Title { get; set; }
        public string StaticName { get; set; }
        public string SourceSite { get; set; }
        public string SourceList { get; set; }

        public XElement ToXml()
        {
            // Every property must be non-null, because XAttribute rejects a null value.
            XElement x = new XElement("FieldLink");
            x.Add(new XAttribute("Title", Title));
            x.Add(new XAttribute("StaticName", StaticName));
            x.Add(new XAttribute("SourceSite", SourceSite));
            x.Add(new XAttribute("SourceList", SourceList));
            return x;
        }

        /// <summary>
        /// All four attributes must be present. Attribute returns null for a missing one, and
        /// reading Value then throws.
        /// </summary>
        public void FromXml(XElement element)
        {
            Title = element.Attribute("Title").Value;
            StaticName = element.Attribute("StaticName").Value;
            SourceSite = element.Attribute("SourceSite").Value;
            SourceList = element.Attribute("SourceList").Value;
        }
    }
}
