/*
 * Converts a content type definition to and from a single XML element for migration. ToXml writes
 * the five string properties as attributes and adds a FieldLinks child that holds one element per
 * field link. FromXml reads that same layout back. Each link's own XML shape is handled by
 * MigratableFieldLink.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableContentType : IMigratable
    {
        public string ParentName { get; set; }

        public string ParentScope { get; set; }

        public string Name { get; set; }

        public string Group { get; set; }

        public string Scope { get; set; }        

        public List<MigratableFieldLink> FieldLinks { get; set; }

        public MigratableContentType()
        {
            // Starting with an empty list lets FromXml append without a null check, and a type
            // with no links still writes an empty FieldLinks element.
            FieldLinks = new List<MigratableFieldLink>();
        }

        public XElement ToXml()
        {
            var element = new XElement("ContentType");

            // XAttribute rejects a null value, so all five string properties must be set before
            // ToXml is called.
            element.Add(new XAttribute("Name", Name));
            element.Add(new XAttribute("Group", Group));
            element.Add(new XAttribute("Scope", Scope));
            element.Add(new XAttribute("ParentName", ParentName));
            element.Add(new XAttribute("ParentScope", ParentScope));
            element.Add(FieldLinksToXml());
            
            return element;
        }

        public void FromXml(XElement element)
        {
            // Attribute returns null for a missing name, so every one of these attributes must be
            // present in the input.
            Name = element.Attribute("Name").Value;
            Group = element.Attribute("Group").Value;
            Scope = element.Attribute("Scope").Value;
            ParentName = element.Attribute("ParentName").Value;
            ParentScope = element.Attribute("ParentScope").Value;

            // Links are appended to whatever FieldLinks already holds, so FromXml expects a
            // freshly constructed object.
            FieldLinksFromXml(element);
        }

        private XElement FieldLinksToXml()
        {
            var xmlFieldLinks = new XElement("FieldLinks");

            foreach (var fieldLink in this.FieldLinks)
            {
                xmlFieldLinks.Add(fieldLink.ToXml());
            }

            return xmlFieldLinks;
        }

        private void FieldLinksFromXml(XElement node)
        {
            var xmlFieldLinks = node.Element("FieldLinks");

            // The FieldLinks child itself must exist. Every child element is read as a link,
            // whatever its name.
            if (xmlFieldLinks.HasElements)
            {
                foreach (var xmlFieldLink in xmlFieldLinks.Elements())
                {
                    var fieldLink = new MigratableFieldLink();
                    fieldLink.FromXml(xmlFieldLink);

                    FieldLinks.Add(fieldLink);
                }
            }
        }
    }
}
