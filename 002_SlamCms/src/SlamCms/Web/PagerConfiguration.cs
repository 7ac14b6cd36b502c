namespace SlamCms.Web
{
	/// <summary>
	/// Page size requested by the client; bound by PagerConfigurationModelBinder.
	/// </summary>
	public class PagerConfiguration
	{
		public int ItemsPerPage { get; set; }
	}
}
