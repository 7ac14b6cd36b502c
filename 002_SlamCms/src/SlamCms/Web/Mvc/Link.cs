namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// A link shown by the Message and Error views.
	/// </summary>
	public class Link
	{
		public string Text { get; set; }
		public string Url { get; set; }
	}
}
