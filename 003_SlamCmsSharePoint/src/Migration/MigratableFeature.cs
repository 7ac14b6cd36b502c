/*
 * Serializes a feature reference as a Feature element whose only data is the Id attribute, and
 * reads that attribute back.
 */
using System;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableFeature : IMigratable
    {

    #region Public Properties

        public string Id { get; set; }

    #endregion

        #region Implemented Methods

        public XElement ToXml()
        {
            XElement element = new XElement("Feature");            
            element.Add(new XAttribute("Id", Id));
            return element;
        }


        public void FromXml(XElement element)
        {
            // Throws if the element has no Id attribute, because Attribute returns null.
            Id = element.Attribute("Id").Value;
        }

        #endregion
    }
}
