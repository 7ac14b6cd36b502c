using System.IO;
using System.Reflection;
using System.Web;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
	public partial class EmbeddedResourceFileResult
	{
		/// <summary>
		/// Embedded resources of the Default area are named SlamCms.Areas.Default.Content.{name}.
		/// </summary>
		public const string ResourceNamePrefix = "SlamCms.Areas.Default.Content.";

		/// <summary>
		/// Opens the resource from this assembly; an unknown or path-like name gives a 404.
		/// </summary>
		private static Stream GetEmbeddedResourceStream(string name)
		{
			Stream stream = null;
			if (!string.IsNullOrWhiteSpace(name) && name.IndexOfAny(new[] { '/', '\\' }) < 0)
			{
				stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceNamePrefix + name);
			}

			if (stream == null)
				throw new HttpException(404, "The static resource " + name + " does not exist");

			return stream;
		}

		private static string GenerateETag(string name)
		{
			return name.GetMD5Hash();
		}
	}
}
