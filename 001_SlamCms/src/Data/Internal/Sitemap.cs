/*
 * Internal data shape for a sitemap: an id, a title and its collection of nodes.
 */
using System;
using System.Collections.Generic;

namespace SlamCms.Data.Internal
{
    internal class Sitemap
    {
        public String SitemapId { get; set; }
        public String Title { get; set; }

        public virtual ICollection<SitemapNode> Nodes { get; set; }
    }
}
