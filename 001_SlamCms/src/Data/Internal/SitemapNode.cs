/*
 * One entry of a sitemap, tied to it by SitemapId and to a parent node by ParentPositionId, which
 * is null when there is no parent; Properties stays a single raw string.
 */
using System;

namespace SlamCms.Data.Internal
{
    internal class SitemapNode
    {
        public Int32 PositionId { get; set; }
        public Int32? ParentPositionId { get; set; }
        public String SitemapId { get; set; }
        public String Title { get; set; }
        public String Url { get; set; }
        public String Properties { get; set; }
        public Int32 Order { get; set; }

        public virtual Sitemap Sitemap { get; set; }
    }
}
