using System;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    /// <summary>
    /// Represents a document that can be migrated
    /// </summary>
    public class MigratableDocumentListItem : MigratableListItem, IMigratable
    {
        /// <summary>
        /// Gets/sets the list relative Id
        /// </summary>
        public int ListRelativeId { get; set; }
        /// <summary>
        /// Gets/sets the url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets/sets the file id
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// Generates the xml representation of the class
        /// </summary>
        /// <returns>The xml element </returns>
        public override System.Xml.Linq.XElement ToXml()
        {
            XElement xml = new XElement("DocumentListItem");
            xml.Add(new XAttribute("ListRelativeId", this.ListRelativeId));
            // A missing FileId is replaced by a new Guid on each call, so repeated exports of that
            // item give different ids.
            xml.Add(new XAttribute("FileId", (String.IsNullOrEmpty(this.FileId) ? Guid.NewGuid().ToString() : this.FileId)));

            if (!string.IsNullOrEmpty(this.SlamId))
            {
                xml.Add(new XAttribute("SlamId", this.SlamId));
            }
            // XAttribute throws on a null value, so Url must be set before exporting.
            xml.Add(new XAttribute("Url", this.Url));
            XElement fieldValues = new XElement("FieldValues");
            foreach (var kvp in this.FieldValues)
            {
                XElement item = new XElement("FieldValue");
                item.Add(new XAttribute("Name", kvp.Key));
                // Null field values are written as a FieldValue with only a Name, because
                // XAttribute does not accept a null value.
                if (kvp.Value != null)
                {
                    item.Add(new XAttribute("Value", kvp.Value));
                }
                fieldValues.Add(item);
            }
            xml.Add(fieldValues);
            return xml;
        }


        /// <summary>
        /// Loads the data of the item.
        /// </summary>
        /// <param name="element">The Xml element containing the configuration for this instance.</param>
        public override void FromXml(XElement element)
        {
            // ListRelativeId, FileId and Url are required; a missing attribute throws here.
            this.ListRelativeId = int.Parse(element.Attribute("ListRelativeId").Value);

            this.FileId = element.Attribute("FileId").Value;

            this.Url = element.Attribute("Url").Value;

            base.FromXml(element);
        }
    }
}
