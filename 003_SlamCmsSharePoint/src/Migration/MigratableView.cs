/*
 * Converts list view settings and field lists to and from XML for migration, and both types
 * implement IMigratable. MigratableView writes each setting as an attribute of a View element, and
 * FromXml reads the same attributes back. The Query is HTML-encoded on write and decoded on read.
 * MigratableFieldList writes one child per field under a Fields element. When reading, it expects
 * the element that contains Fields, not the Fields element itself.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using SPClientExtensions = Slam.SharePoint.Client.SPClientExtensions;
using Slam.SharePoint.Client;
using System.Web;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableView : IMigratable
    {
        public string Name { get; set; }
        public string UrlName { get; set; }
        public string ViewFields { get; set; }
        public string Query { get; set; }
        public uint RowLimit { get; set; }
        public bool Paged { get; set; }
        public bool Default { get; set; }
        public bool Replace { get; set; }

        /// <summary>
        /// Sets Replace from the argument; the parameterless constructor defaults Replace to true.
        /// </summary>
        public MigratableView(bool replace)
        {
            Replace = replace;
        }
        public MigratableView()
        {
            Replace = true;
        }

        public XElement ToXml()
        {
            XElement element = new XElement("View");

            element.Add(new XAttribute("Name", Name));
            element.Add(new XAttribute("UrlName", UrlName));
            element.Add(new XAttribute("ViewFields", ViewFields));
            // XAttribute rejects a null value, so a null or empty Query is written as an empty
            // string. Any other Query is HTML-encoded, and FromXml decodes it.
            element.Add(new XAttribute("Query", (!String.IsNullOrEmpty(Query) && Query.Length > 0 ? HttpUtility.HtmlEncode(Query) : String.Empty)));
            element.Add(new XAttribute("RowLimit", RowLimit));
            element.Add(new XAttribute("Paged", Paged));
            element.Add(new XAttribute("Default", Default));
            element.Add(new XAttribute("Replace", Replace));

            return element;
        }

        public void FromXml(XElement element)
        {
            // Every attribute must be present, or the .Value access throws. The Parse calls also
            // throw on text that is not a valid number or boolean.
            Name = element.Attribute("Name").Value;
            UrlName = element.Attribute("UrlName").Value;
            ViewFields = element.Attribute("ViewFields").Value;
            Query = HttpUtility.HtmlDecode(element.Attribute("Query").Value);
            RowLimit = uint.Parse(element.Attribute("RowLimit").Value);
            Paged = bool.Parse(element.Attribute("Paged").Value);
            Default = bool.Parse(element.Attribute("Default").Value);
            Replace = bool.Parse(element.Attribute("Replace").Value);
        }

    }

    public class MigratableFieldList : List<MigratableField>, IMigratable
    {
        public XElement ToXml()
        {
            XElement element = new XElement("Fields");

            foreach (MigratableField mf in this)
            {
                element.Add(mf.ToXml());
            }

            return element;
        }

        public void FromXml(XElement element)
        {
            // The given element must contain a Fields child. If it has none, element1 is null and
            // the HasElements check throws.
            XElement element1 = element.Element("Fields");

            if (element1.HasElements)
            {
                foreach (XElement e in element1.Elements())
                {
                    // Each child element becomes one MigratableField and is added in document
                    // order after any entries already in the list, because the list is not cleared
                    // first.
                    MigratableField mf = new MigratableField();
                    mf.FromXml(e);
                    this.Add(mf);
                }
            }
        }

    }
}
