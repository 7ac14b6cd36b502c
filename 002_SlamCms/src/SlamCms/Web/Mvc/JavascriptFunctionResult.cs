using System.Web.Mvc;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Sends the given JavaScript code as the response, as a script.
	/// </summary>
	public class JavascriptFunctionResult : JavaScriptResult
	{
		public JavascriptFunctionResult(string javascriptFunction)
		{
			Script = javascriptFunction;
		}
	}
}
