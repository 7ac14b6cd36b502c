/*
 * A titled list of display rows. Each ContentListItem pairs its source item with an icon, title,
 * description, link and featured flag.
 */
using System.Collections.Generic;

namespace SlamCmsDemo.Web.Core.Models
{
    public class ContentList
    {
        public string Title { get; set; }
        public List<ContentListItem> Items { get; set; }
    }

    public class ContentListItem
    {
        public SlamCms.Data.ContentItem ContentItem { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public bool Featured { get; set; }
    }
}
