/*
 * Holds the knowledge center tag tree, the current page of results and its pager.
 */
using SlamCms.Data;
using SlamCms.Web;

namespace SlamCmsDemo.Web.Core.Models
{
    public class KnowledgeCenterIndexViewModel
    {
        public TagTree TagTree { get; set; }
        public ContentList Items { get; set; }
        public Pager Pager { get; set; }
    }
}
