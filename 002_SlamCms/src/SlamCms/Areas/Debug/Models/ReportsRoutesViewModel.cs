/*
 * Route table report: one RouteInformation per route.
 */
using System.Collections.Generic;

namespace SlamCms.Areas.Debug.Models
{
	public class ReportsRoutesViewModel
	{
		public IEnumerable<RouteInformation> Routes { get; set; }
	}
}
