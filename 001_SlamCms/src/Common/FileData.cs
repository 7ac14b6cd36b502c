using System;
using System.IO;

namespace SlamCms.Common
{
    /// <summary>
    /// A file's content stream with the HTTP facts served with it; the receiver owns Content.
    /// </summary>
    public class FileData
    {
        public string Name { get; set; }
        public Stream Content { get; set; }
        public long ContentLength { get; set; }
        public string ContentType { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// The entity tag (ETag) of the content.
        /// </summary>
        public string Tag { get; set; }
    }
}
