/*
 * Pairs one content item id with one tag id, both held as strings.
 */
using System;

namespace SlamCms.SharePoint.Data
{
    public class ContentItemTag
    {
        public String ContentItemId { get; set; }
        public String TagId { get; set; }
    }
}
