using System.Web;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Model of the "Message" view. Title and Description are markup; Link is optional.
	/// </summary>
	public class MessageViewModel
	{
		public IHtmlString Title { get; set; }
		public IHtmlString Description { get; set; }
		public Link Link { get; set; }
	}
}
