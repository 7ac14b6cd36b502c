using System.Collections.Generic;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    /// <summary>
    /// The content types of a site or list, written and read as the element ContentTypes; the twin
    /// of MigratableFieldList.
    /// </summary>
    public class MigratableContentTypeList : List<MigratableContentType>, IMigratable
    {
        public XElement ToXml()
        {
            XElement element = new XElement("ContentTypes");

            foreach (MigratableContentType mct in this)
            {
                element.Add(mct.ToXml());
            }

            return element;
        }

        public void FromXml(XElement element)
        {
            XElement element1 = element.Element("ContentTypes");

            if (element1.HasElements)
            {
                foreach (XElement e in element1.Elements())
                {
                    MigratableContentType mct = new MigratableContentType();
                    mct.FromXml(e);
                    this.Add(mct);
                }
            }
        }
    }
}
