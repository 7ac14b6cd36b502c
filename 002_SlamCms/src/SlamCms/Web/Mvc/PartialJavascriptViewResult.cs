using System.Web.Mvc;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Renders a partial view whose output is JavaScript, sent with a JavaScript content type.
	/// </summary>
	public class PartialJavascriptViewResult : PartialViewResult
	{
		public override void ExecuteResult(ControllerContext context)
		{
			context.HttpContext.Response.ContentType = "application/javascript";
			base.ExecuteResult(context);
		}
	}
}
