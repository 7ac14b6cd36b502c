/*
 * Holds one autocomplete suggestion as string id, value and info.
 */
using System;

namespace SlamCms.SharePoint.Tagging
{
    public class AutoCompleteItem
    {
        public String id { get; set; }
        public String value { get; set; }
        public String info { get; set; }
    }
}
