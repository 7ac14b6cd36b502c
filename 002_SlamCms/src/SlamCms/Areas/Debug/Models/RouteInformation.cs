namespace SlamCms.Areas.Debug.Models
{
	/// <summary>
	/// One route of the route table, its dictionaries formatted as text.
	/// </summary>
	public class RouteInformation
	{
		public string Url { get; set; }
		public string Defaults { get; set; }
		public string Constraints { get; set; }
		public string DataTokens { get; set; }
	}
}
