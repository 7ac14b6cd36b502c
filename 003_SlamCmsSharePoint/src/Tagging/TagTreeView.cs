/*
 * A TreeView that builds every node it creates as a TagTreeNode.
 */
namespace SlamCms.SharePoint.Tagging
{
    using System.Web.UI.WebControls;

    public class TagTreeView : TreeView
    {
        protected override TreeNode CreateNode()
        {
            return new TagTreeNode();
        }
    }
}
