using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// A FileStreamResult that can send an ETag, answering 304 Not Modified when the request's
	/// If-None-Match holds it, and can forbid content type sniffing.
	/// </summary>
	public class ExtendedFileStreamResult : FileStreamResult
	{
		public ExtendedFileStreamResult(Stream fileStream, string contentType)
			: base(fileStream, contentType)
		{
		}

		/// <summary>
		/// The entity tag, quoted.
		/// </summary>
		public string ETag { get; private set; }

		public bool NoContentTypeSniffing { get; private set; }

		/// <summary>
		/// A tag without quotes is quoted; a blank tag sends no ETag.
		/// </summary>
		public ExtendedFileStreamResult SetEtag(string etag)
		{
			if (string.IsNullOrWhiteSpace(etag))
				ETag = null;
			else if (etag.StartsWith("\"") || etag.StartsWith("W/"))
				ETag = etag;
			else
				ETag = "\"" + etag + "\"";
			return this;
		}

		public ExtendedFileStreamResult SetNoContentTypeSniffing()
		{
			NoContentTypeSniffing = true;
			return this;
		}

		public override void ExecuteResult(ControllerContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			var response = context.HttpContext.Response;

			if (NoContentTypeSniffing)
				response.AppendHeader("X-Content-Type-Options", "nosniff");

			if (ETag != null)
			{
				response.AppendHeader("ETag", ETag);

				if (IsNotModified(context.HttpContext.Request))
				{
					FileStream.Dispose();
					response.StatusCode = 304;
					response.SuppressContent = true;
					return;
				}
			}

			base.ExecuteResult(context);
		}

		private bool IsNotModified(HttpRequestBase request)
		{
			var ifNoneMatch = request.Headers["If-None-Match"];
			if (string.IsNullOrEmpty(ifNoneMatch))
				return false;

			return ifNoneMatch.Split(',').Select(t => t.Trim()).Any(t => t == "*" || t == ETag);
		}
	}
}
