using System.Collections.Generic;

namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// Used as the view model of the Breadcrumb display template.
	/// </summary>
	public class Breadcrumb
	{
		public Breadcrumb(SitemapHtmlHelper sitemap)
		{
			Sitemap = sitemap;
		}

		public SitemapHtmlHelper Sitemap { get; private set; }
		public string ClassName { get; set; }
		/// <summary>
		/// Markup written between two nodes.
		/// </summary>
		public string Separator { get; set; }
		public bool IncludeCurrent { get; set; }
		public IEnumerable<SitemapNode> Nodes { get; set; }
	}
}
