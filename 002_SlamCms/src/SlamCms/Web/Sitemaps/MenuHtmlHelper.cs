/*
 * Fluent builder for menu markup. The setters choose a starting node and limits, then ToHtmlString
 * wraps them in a Menu model and renders it through a display template. The starting node is, in
 * turn, the current node at construction, or the root after FromRoot, or the match found by From.
 * The last call among these wins.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using SlamCms.Common;
namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// A helper class that generates menu from the SlamCms SitemapProvider
	/// </summary>
	public class MenuHtmlHelper : IHtmlString
	{
		private readonly SitemapHtmlHelper _sitemapHtmlHelper;
		private SitemapNode _startingNode;
		private string _template;
		private int _maxDepth = Int32.MaxValue;
		private int _maxNodesPerLevel = Int32.MaxValue;
		
		public MenuHtmlHelper(SitemapHtmlHelper sitemapHtmlHelper)
		{
			_sitemapHtmlHelper = sitemapHtmlHelper;
			// Defaults to the node matched from the request URL; this can be null when no sitemap
			// node matched.
			_startingNode = sitemapHtmlHelper.CurrentNode;
		}

		public SitemapHtmlHelper Sitemap
		{
			get { return _sitemapHtmlHelper; }
		}
		public MenuHtmlHelper FromRoot()
		{
			_startingNode = _sitemapHtmlHelper.Sitemap.RootNode;
			return this;
		}
		public MenuHtmlHelper From(System.Predicate<SitemapNode> predicate)
		{
			Ensure.ArgumentNotNull(predicate, "predicate");
			// The predicate is checked for null here, before the sitemap search runs.
			_startingNode = _sitemapHtmlHelper.Sitemap.FindNode(predicate);
			return this;
		}
		public MenuHtmlHelper MaxNodesPerLevel(int maxNodesPerLevel)
		{
			Ensure.ArgumentNotOutOfRangeExclusive(maxNodesPerLevel, 1, Int32.MaxValue, "maxNodesPerLevel");
			_maxNodesPerLevel = maxNodesPerLevel;
			return this;
		}
		public MenuHtmlHelper MaxDepth(int depth)
		{
			Ensure.ArgumentNotOutOfRangeExclusive(depth, 1, Int32.MaxValue, "depth");
			this._maxDepth = depth;
			return this;
		}
		public MenuHtmlHelper UseTemplate(string templateName)
		{
			_template = templateName;
			return this;
		}

		
		#region IHtmlString Members
		public string ToHtmlString()
		{
            // Rendering starts at depth 1. The template name is also stored in the Menu so nested
            // renders can reuse it. When no template is set, the template named "Menu" is used.
            return Sitemap.Html.HtmlHelperForModel(
                new Menu(Sitemap, _startingNode, 1, _maxDepth, _template)
                {                    
                    MaxNodesPerLevel = _maxNodesPerLevel
                }).DisplayForModel(_template ?? "Menu").ToHtmlString();
		}
		#endregion
	}
}
