/*
 * Describes one field as a migratable record and converts it to and from an XML Field element.
 * ToXml and FromXml are inverse steps: the schema is HTML-encoded into an attribute on the way out
 * and decoded on the way back. Equals tests whether a live SPField has the same schema, ignoring
 * identity and version attributes.
 */
namespace SlamCms.SharePoint.Migration
{
    using System.Xml.Linq;

    using Microsoft.SharePoint;
    using System.Web;

    public class MigratableField : IMigratable
    {
        #region Public Properties

        public string Title { get; set; }

        public string StaticName { get; set; }

        public string Group { get; set; }

        public string SchemaXml { get; set; }

        public string Source { get; set; }

        public string LookupList { get; set; }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Both schemas must parse as XML and carry ID and SourceID attributes, because Remove is
        /// called on those attributes without a null check. The stored ID and version are stripped,
        /// so a field recreated with a new ID still counts as equal.
        /// </summary>
        public bool Equals(SPField field)
        {
            var b = XElement.Parse(SchemaXml);
            var f = XElement.Parse(field.SchemaXml);

            b.Attribute("ID").Remove();
            b.Attribute("SourceID").Remove();
            f.Attribute("ID").Remove();
            f.Attribute("SourceID").Remove();

            // Version is optional, so it is removed only when present; an attribute left on just
            // one side would make DeepEquals fail.
            if (b.Attribute("Version") != null)
            {
                b.Attribute("Version").Remove();
            }

            if (f.Attribute("Version") != null)
            {
                f.Attribute("Version").Remove();
            }

            // DeepEquals compares element names, attributes in order, and all child nodes, so any
            // remaining attribute difference returns false.
            return XNode.DeepEquals(b, f);
        }

        public XElement ToXml()
        {
            var element = new XElement("Field");

            element.Add(new XAttribute("Title", this.Title));
            element.Add(new XAttribute("StaticName", this.StaticName));
            element.Add(new XAttribute("Group", this.Group));
            element.Add(new XAttribute("Source", this.Source));
            // Encoding keeps the schema markup as plain text inside an attribute. FromXml reverses
            // it with HtmlDecode. A null or empty schema is written as an empty string.
            element.Add(new XAttribute("SchemaXml", !string.IsNullOrEmpty(SchemaXml) ? HttpUtility.HtmlEncode(SchemaXml) : string.Empty));

            // LookupList is written only when set. FromXml leaves the property unchanged when the
            // attribute is absent.
            if (!string.IsNullOrEmpty(this.LookupList))
            {
                element.Add(new XAttribute("LookupList", this.LookupList));
            }

            return element;
        }

        public void FromXml(XElement element)
        {
            Title = element.Attribute("Title").Value;
            StaticName = element.Attribute("StaticName").Value;
            Group = element.Attribute("Group").Value;
            Source = element.Attribute("Source").Value;

            if (element.Attribute("LookupList") != null)
            {
                LookupList = element.Attribute("LookupList").Value;
            }

            SchemaXml = HttpUtility.HtmlDecode(element.Attribute("SchemaXml").Value);
        }
        #endregion
    }
}
