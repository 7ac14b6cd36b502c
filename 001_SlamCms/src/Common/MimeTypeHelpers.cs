using System.Web;

namespace SlamCms.Common
{
    public static class MimeTypeHelpers
    {
        /// <summary>
        /// Content type by file extension; unknown extensions give application/octet-stream.
        /// </summary>
        public static string GetFromFileName(string fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }
    }
}
