using System.Xml.Linq;

namespace SlamCms.SharePointServices
{
    /// <summary>
    /// An item that can be written to a SharePoint list through the Lists web service.
    /// </summary>
    public interface ISharePointServiceItem
    {
        /// <summary>
        /// The item's values as an element whose children are UpdateListItems Field elements,
        /// e.g. &lt;Field Name="Title"&gt;text&lt;/Field&gt;.
        /// </summary>
        XElement ToServiceXml();
    }
}
