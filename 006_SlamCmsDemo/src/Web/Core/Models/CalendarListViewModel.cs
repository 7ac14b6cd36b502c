/*
 * Holds the pruned tag tree and the event list for the filtered calendar page.
 */
using SlamCms.Data;

namespace SlamCmsDemo.Web.Core.Models
{
    public class CalendarListViewModel
    {
        public TagTree TagTree { get; set; }
        public ContentList Items { get; set; }
    }
}
