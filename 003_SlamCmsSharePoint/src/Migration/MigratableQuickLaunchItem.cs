/*
 * Serializes a quick launch entry and its nested entries to a QuickLaunchItem element and back.
 * Children are nested under a Children wrapper element, and ToXml and FromXml recurse through it,
 * so a whole tree round-trips.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableQuickLaunchItem : IMigratable
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; set; }
        /// <summary>
        /// The constructor creates the list, so it is non-null unless it is replaced.
        /// </summary>
        public List<MigratableQuickLaunchItem> Children { get; set; }

        public MigratableQuickLaunchItem()
        {
            Children = new List<MigratableQuickLaunchItem>();
        }

        public XElement ToXml()
        {
            XElement x = new XElement("QuickLaunchItem");
            x.Add(new XAttribute("Title", Title));
            x.Add(new XAttribute("Url", Url));
            // The bool is written as "True" or "False", which bool.Parse in FromXml accepts.
            x.Add(new XAttribute("IsExternal", IsExternal));

            // An empty list writes no Children element, and ChildrenFromXml treats a missing
            // element as no children.
            if (Children.Count > 0) { x.Add(ChildrenToXml()); }

            return x;
        }

        public void FromXml(XElement element)
        {
            Title = element.Attribute("Title").Value;
            Url = element.Attribute("Url").Value;
            IsExternal = bool.Parse(element.Attribute("IsExternal").Value);
            // Children read from the XML are appended to the existing list, which is not cleared
            // first.
            ChildrenFromXml(element);
        }

        private XElement ChildrenToXml()
        {
            XElement xml = new XElement("Children");
            foreach (var c in Children) { xml.Add(c.ToXml()); }
            return xml;
        }

        private void ChildrenFromXml(XElement element)
        {
            if (element.Element("Children") != null)
            {
                // Every child element is parsed as a QuickLaunchItem, whatever its name.
                foreach (var c in element.Element("Children").Elements())
                {
                    MigratableQuickLaunchItem child = new MigratableQuickLaunchItem();
                    child.FromXml(c);

                    Children.Add(child);
                }
            }
        }
    }
}
