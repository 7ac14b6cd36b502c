/*
 * Model carrying only the title used by the layout's top bar.
 */
namespace SlamCms.Areas.Default.Models
{
	public class LayoutTopBarViewModel
	{
		public string Title { get; set; }
	}
}
