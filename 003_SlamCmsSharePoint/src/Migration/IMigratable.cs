using System.Linq;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    /// <summary>
    /// Implementations will be able to migrate through SharePoint sites
    /// </summary>
    public interface IMigratable
    {
        /// <summary>
        /// Generates the XML output of the current object
        /// </summary>
        /// <returns>The object to be migrated as XML</returns>
        XElement ToXml();
        /// <summary>
        /// Initializes the current object from an existing XML representation
        /// </summary>
        /// <param name="element">The XML representation of the object</param>
        void FromXml(XElement element);
    }
}
