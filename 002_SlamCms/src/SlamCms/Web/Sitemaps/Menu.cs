/*
 * View model for the menu display template. CloneForNode lets a template descend the tree by
 * copying the model with a new starting node and depth. The copy keeps the sitemap, the limits and
 * the template name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.Mvc;
namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// Used as a viewmodel for Menu dispayTemplate
	/// </summary>
	public class Menu
	{
		public Menu(SitemapHtmlHelper sitemap, SitemapNode startingNode, int currentDepth, int maxDepth, string templateName = null)
		{
			Sitemap = sitemap;
			StartingNode = startingNode;
			CurrentDepth = currentDepth;
			MaxDepth = maxDepth;
			TemplateName = templateName;
			// By default there is no effective per-level limit.
			MaxNodesPerLevel = Int32.MaxValue;
		}

		public SitemapHtmlHelper Sitemap { get; private set; }
        public int CurrentDepth { get; set; }
        public int MaxDepth { get; set; }
        public int MaxNodesPerLevel { get; set; }
        public SitemapNode StartingNode { get; set; }
        public string TemplateName { get; set; }
        
        public Menu CloneForNode(SitemapNode sitemapNode, int currentDepth)
        {
            // MemberwiseClone is shallow, so the clone shares the same Sitemap helper reference.
            var clone = (Menu)MemberwiseClone();
            clone.StartingNode = sitemapNode;
            clone.CurrentDepth = currentDepth;
            return clone;
        }			
     }
}
