/*
 * Turns a list item's field values into a ListItem XML element and reads one back. ToXml writes
 * ListRelativeId, writes SlamId only when it is not empty, and writes one FieldValue child per
 * entry with a Name and, for non-null values, a Value; FromXml reverses this. Values come back as
 * strings, and entries whose value was null are dropped on reload.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableListItem : IMigratable
    {
        public Dictionary<string, object> FieldValues { get; set; }
        public string SlamId { get; set; }
        public int ListRelativeId { get; set; }

        /// <summary>
        /// FieldValues starts empty, so ToXml on a new item writes an empty FieldValues element.
        /// </summary>
        public MigratableListItem()
        {
            this.FieldValues = new Dictionary<string, object>();
        }
        
        public virtual XElement ToXml()
        {
            XElement listItemElement = new XElement("ListItem");

            listItemElement.Add(new XAttribute("ListRelativeId", ListRelativeId));

            if (!string.IsNullOrEmpty(SlamId))
            {
                listItemElement.Add(new XAttribute("SlamId", SlamId));
            }

            XElement fieldValuesElement = new XElement("FieldValues");


            foreach (KeyValuePair<string, object> kvp in FieldValues)
            {
                XElement fieldValueElement = new XElement("FieldValue");
                fieldValueElement.Add(new XAttribute("Name", kvp.Key));
                if (kvp.Value != null)
                {
                    fieldValueElement.Add(new XAttribute("Value", kvp.Value));
                }

                fieldValuesElement.Add(fieldValueElement);
            }

            listItemElement.Add(fieldValuesElement);

            return listItemElement;
        }

        public virtual void FromXml(XElement element)
        {
            // A missing ListRelativeId attribute throws NullReferenceException, and a non-integer
            // value throws FormatException.
            ListRelativeId = int.Parse(element.Attribute("ListRelativeId").Value);

            if (element.Attribute("SlamId") != null)
            {
                SlamId = element.Attribute("SlamId").Value;
            }

            if (element.Element("FieldValues") != null)
            {
                foreach (XElement fieldValueElement in element.Element("FieldValues").Elements())
                {
                    if (fieldValueElement.Attribute("Value") != null)
                    {
                        // Entries are added to the existing dictionary, so a repeated name, or a
                        // name already present, throws ArgumentException.
                        FieldValues.Add(fieldValueElement.Attribute("Name").Value, fieldValueElement.Attribute("Value").Value);
                    }
                }
            }
        }
    }
}
