/*
 * Replaces JsonResult's serializer with Json.NET while keeping the base class's GET check and its
 * content type and encoding handling.
 */
using System;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// A JsonResult serialized with Json.NET instead of JavaScriptSerializer.
	/// </summary>
	public class NewtonJsonResult : JsonResult
	{
		public NewtonJsonResult(object data, JsonRequestBehavior behavior)
		{
			Data = data;
			JsonRequestBehavior = behavior;
		}

		public override void ExecuteResult(ControllerContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			// As in the base JsonResult, a GET request throws here unless AllowGet was passed,
			// before anything is written.
			if (JsonRequestBehavior == JsonRequestBehavior.DenyGet
				&& string.Equals(context.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("This request has been blocked because JSON data could be disclosed through a GET request. Use JsonRequestBehavior.AllowGet to allow GET requests.");
			}

			var response = context.HttpContext.Response;
			response.ContentType = string.IsNullOrEmpty(ContentType) ? "application/json" : ContentType;
			if (ContentEncoding != null)
				response.ContentEncoding = ContentEncoding;

			// When Data is null, only the headers are set and the body stays empty; the JSON text
			// null is not written.
			if (Data != null)
				response.Write(JsonConvert.SerializeObject(Data));
		}
	}
}
