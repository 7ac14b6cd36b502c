/*
 * Empty view model type, with no members, for the debug dashboard.
 */
namespace SlamCms.Areas.Debug.Models
{
    public class DashboardIndexViewModel
    {
    }
}
