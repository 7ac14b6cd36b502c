using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using SlamCms.Common;
namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// A helper class that generates menus from the SlamCms SitemapProvider
	/// </summary>
	public class SitemapHtmlHelper
	{
		private readonly SlamCmsHtmlHelper _slamCmsHtmlHelper;
		private readonly Sitemap _sitemap;		
		private SitemapNode _currentNode;

		public SitemapHtmlHelper(SlamCmsHtmlHelper slamCmsHtmlHelper, Sitemap sitemap)
		{
			_slamCmsHtmlHelper = slamCmsHtmlHelper;
			_sitemap = sitemap;
		}

        /// <summary>
        /// Gets the wrapping SlamCmsHtmlHelper object containing the current view context.
        /// </summary>
		public SlamCmsHtmlHelper SlamCms
		{
			get { return _slamCmsHtmlHelper; }
		}
        /// <summary>
        /// Gets the wrapping HtmlHelper object containing the current view context.
        /// </summary>
		public HtmlHelper Html
		{
			get { return _slamCmsHtmlHelper.Html; }
		}
        /// <summary>
        /// Gets the underlying Sitemap object tree that this SitemapHtmlHelper wraps.
        /// </summary>
        public Sitemap Sitemap
		{
			get { return _sitemap; }
		}			

		/// <summary>
		/// Gets the current node based upon the request's raw url.
		/// </summary>
		public SitemapNode CurrentNode
		{
			get
			{
				// A null result is not cached, so when no node matches, every access repeats the
				// search.
				if(_currentNode == null)
				{
					_currentNode = GetCurrentNode();
				}
				return _currentNode;
			}
		}
		/// <summary>
		/// Determines if the specified SitemapNode is the same one as <see cref="CurrentNode"/>
		/// </summary>
		public bool IsCurrentNode(SitemapNode node)
		{
			return node == CurrentNode;
		}
		/// <summary>
		/// Determines if the specified SitemapNode is the same or an ancestor of <see cref="CurrentNode"/>
		/// </summary>
        public bool IsSelected(SitemapNode node)
        {
            // Includes the current node itself, so the current node counts as selected. The
            // breadcrumb is rebuilt on each call.
            var currentNode = CurrentNode;
            if (currentNode == null)
                return false;
            var breadcrumb = currentNode.GetBreadcrumb(true);
            return breadcrumb.Any(n => n == node);
        }
		public BreadcrumbHtmlHelper Breadcrumb()
		{
			return new BreadcrumbHtmlHelper(this);
		}
		public MenuHtmlHelper Menu()
		{
			return new MenuHtmlHelper(this);
		}
		protected SitemapNode GetCurrentNode()
		{
			string url = Html.ViewContext.HttpContext.Request.RawUrl;			
            // Prefix match against the raw URL, case-sensitive, with the query string included.
            // Example: '/products/shoes?id=1' matches '/', '/products' and '/products/shoes'. The
            // deepest node wins, and among equal depths the longest Url wins.
            var current = 
                _sitemap.FindNodes(n => url.StartsWith(n.Url))
                        .OrderByDescending(n => n.Depth)
                        .ThenByDescending(n => n.Url.Length)
                        .FirstOrDefault();
			return current;
		}
	}
}
