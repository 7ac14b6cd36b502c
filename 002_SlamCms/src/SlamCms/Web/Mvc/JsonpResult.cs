using System;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Writes the data as JSON wrapped in a call to the function named by the request's "callback"
	/// value (default "callback"), e.g. cb({"a":1});
	/// </summary>
	public class JsonpResult : ActionResult
	{
		private static readonly Regex ValidCallback = new Regex(@"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");

		public JsonpResult(object data)
		{
			Data = data;
		}

		public object Data { get; set; }

		public override void ExecuteResult(ControllerContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			var callback = context.HttpContext.Request["callback"];
			if (string.IsNullOrEmpty(callback))
				callback = "callback";
			// Only plain (dotted) identifiers are accepted, so the callback cannot inject script.
			if (!ValidCallback.IsMatch(callback))
				throw new ArgumentException("Invalid JSONP callback name.");

			var response = context.HttpContext.Response;
			response.ContentType = "application/javascript";
			response.Write(callback + "(" + JsonConvert.SerializeObject(Data) + ");");
		}
	}
}
