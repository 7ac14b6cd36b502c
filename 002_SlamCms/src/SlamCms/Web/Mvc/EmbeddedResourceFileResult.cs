/*
 * Returns an embedded resource as a file stream, taking its content type from the file name unless
 * one is passed, with an ETag derived from the name alone.
 */
using System.Web;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
    public partial class EmbeddedResourceFileResult : ExtendedFileStreamResult
    {
        public EmbeddedResourceFileResult(string name, string contentType = null)
            : base(GetEmbeddedResourceStream(name), contentType ?? MimeTypeHelpers.GetFromFileName(name))
        {
            SetEtag(GenerateETag(name));
            SetNoContentTypeSniffing();
        }
    }
}
