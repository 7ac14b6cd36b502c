using System.Web.UI;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    /// <summary>
    /// The publisher manager's user control: its markup lists the publishers of the groups whose
    /// names contain one of the keywords, a page of PageSize at a time.
    /// </summary>
    public class PublisherManagerControl : UserControl
    {
        public string Keywords { get; set; }

        public int PageSize { get; set; }
    }
}
