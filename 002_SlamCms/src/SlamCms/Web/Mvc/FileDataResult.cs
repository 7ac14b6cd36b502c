using System;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Sends a FileData: its content with its content type (guessed from the name when missing),
	/// its tag as ETag and its modification time as Last-Modified.
	/// </summary>
	public class FileDataResult : ExtendedFileStreamResult
	{
		public FileDataResult(FileData fileData)
			: base(fileData.Content, fileData.ContentType.IsNullOrWhiteSpace() ? MimeTypeHelpers.GetFromFileName(fileData.Name) : fileData.ContentType)
		{
			FileData = fileData;
			SetEtag(fileData.Tag);
		}

		public FileData FileData { get; private set; }

		/// <summary>
		/// Sends the file as an attachment saved under this name.
		/// </summary>
		public FileDataResult SetFileDownloadName(string fileDownloadName)
		{
			FileDownloadName = fileDownloadName;
			return this;
		}

		public override void ExecuteResult(System.Web.Mvc.ControllerContext context)
		{
			// Last-Modified cannot lie in the future, so such dates are not sent.
			var lastModified = FileData.LastModified;
			if (lastModified > DateTime.MinValue && lastModified.ToUniversalTime() <= DateTime.UtcNow)
				context.HttpContext.Response.Cache.SetLastModified(lastModified);

			base.ExecuteResult(context);
		}
	}
}
