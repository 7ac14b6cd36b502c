/*
 * Adds a TreeView extension that finds a node by its Value, searching depth-first with later
 * siblings tried before earlier ones.
 */
using System.Web.UI.WebControls;
using System.Linq;

namespace SlamCms.SharePoint.Tagging
{
    public static class TreeViewExtender
    {
        public static TreeNode FindChildNode(this TreeView tree, string value)
        {
            TreeNode foundNode = null;

            // Roots are tried last first, and the search stops at the first subtree that yields a
            // match; with no match the result is null.
            foreach (TreeNode rootNode in tree.Nodes.Cast<TreeNode>().Reverse())
            {
                foundNode = FindChildNodeInternal(rootNode, value);
                
                if (foundNode!=null)
                    break;
            }
            return foundNode;
        }

        private static TreeNode FindChildNodeInternal(TreeNode node, string value)
        {
            TreeNode foundNode = null;

            // A node is tested before its children, so a matching parent is returned even if a
            // child also matches.
            if (node.Value == value)
            {
                foundNode = node;
            }
            else
            {
                // For children A, B, C, the subtree of C is searched first, then B, then A.
                foreach (TreeNode childNode in node.ChildNodes.Cast<TreeNode>().Reverse())
                {
                    foundNode = FindChildNodeInternal(childNode, value);
                    
                    if (foundNode !=null)
                        break;
                }
            }
            return foundNode;
        }
    }
}
