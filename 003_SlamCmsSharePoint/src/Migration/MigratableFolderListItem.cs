/*
 * Folder variant of a migratable list item that adds a Url to the serialized form. ToXml writes a
 * FolderListItem element with ListRelativeId, an optional SlamId, Url and a FieldValues child.
 * FromXml reads Url itself and leaves the remaining attributes and field values to the base class.
 */
using SlamCms.SharePoint.Core;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml.Linq;
using SlamCms.SharePoint.Migration;
using SlamCms.SharePoint;
using System;
using SlamCms.SharePoint.Data;
using Microsoft.SharePoint.Utilities;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableFolderListItem : MigratableListItem, IMigratable
    {
        #region Public Properties

        public string Url { get; set; }

        #endregion

        #region Constructors
        
        public MigratableFolderListItem()
            : base()
        {

        }
                      
        #endregion

        #region Overides
        
        public override XElement ToXml()
        {
            var element = new XElement("FolderListItem", new XAttribute("ListRelativeId", ListRelativeId));

            if (!string.IsNullOrEmpty(SlamId))
            {
                element.Add(new XAttribute("SlamId", SlamId));
            }

            // Url is written in every case, and XAttribute throws on a null value, so Url must be
            // set before ToXml is called.
            element.Add(new XAttribute("Url", Url));

            XElement fieldValuesElement = new XElement("FieldValues");

            XElement valueElement;
            foreach (var value in FieldValues)
            {
                valueElement = new XElement("FieldValue");
                valueElement.Add(new XAttribute("Name", value.Key));

                // A null field value produces a FieldValue element with only a Name, so the field
                // is still listed but carries no Value attribute.
                if (value.Value != null)
                {                    
                    valueElement.Add(new XAttribute("Value", value.Value));
                }
                
                fieldValuesElement.Add(valueElement);
            }

            element.Add(fieldValuesElement);
            
            return element;
        }

        public override void FromXml(XElement element)
        {
            this.Url = element.Attribute("Url").Value;

            // Url is read first; the base class then restores the shared parts from the same
            // element.
            base.FromXml(element);
        }

        #endregion
    }
}
