/*
 * Plain data object for one node of a DynaTree client-side tree. The lower-case property names
 * match the JSON keys the tree reads, so a serializer can emit it as is, with children nesting
 * recursively.
 */
using System.Collections.Generic;

namespace SlamCms.SharePoint.Tagging.WebParts
{
    public class DynaTreeNode
    {
        public List<DynaTreeNode> children { get; set; }
        public bool expand { get; set; }
        public bool focus { get; set; }
        public bool hideCheckBox { get; set; }
        public string icon { get; set; }
        public bool isFolder { get; set; }
        public bool isLazy { get; set; }
        public string key { get; set; }
        public bool select { get; set; }
        public string title { get; set; }
        public string tooltip { get; set; }
        public bool unselectable { get; set; }
    }
}
