/*
 * Fluent builder for breadcrumb markup. The chained setters only record options. ToHtmlString,
 * called when the helper is written out as an IHtmlString, collects the current node's breadcrumb
 * and renders a Breadcrumb model through a display template.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using SlamCms.Web.Sitemaps;
namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// A helper class that generates breadcrumb menus from the SlamCms SitemapProvider
	/// </summary>
	public class BreadcrumbHtmlHelper : IHtmlString
	{
		private readonly SitemapHtmlHelper _sitemapHtmlHelper;
		private bool _includeCurrentNode;
		private string _template;
		private string _class; 
		/// <summary>
		/// Used as the separator unless UseSeparator replaces it.
		/// </summary>
		private string _separator = "<span>&gt;</span>";
		
		public BreadcrumbHtmlHelper(SitemapHtmlHelper sitemapHtmlHelper)
		{
			_sitemapHtmlHelper = sitemapHtmlHelper;
		}

		public SitemapHtmlHelper Sitemap
		{
			get { return _sitemapHtmlHelper; }
		}
		
		public BreadcrumbHtmlHelper AddClass(string @class)
		{
			_class = @class;
			return this;
		}
		public BreadcrumbHtmlHelper IncludeCurrent()
		{
			_includeCurrentNode = true;
			return this;
		}
		public BreadcrumbHtmlHelper UseTemplate(string templateName)
		{
			_template = templateName;
			return this;
		}
		public BreadcrumbHtmlHelper UseSeparator(string separator)
		{
			_separator = separator;
			return this;
		}

		public string ToHtmlString()
		{
			// The breadcrumb is recomputed on each render, so it always reflects the options set
			// so far.
			IEnumerable<SitemapNode> breadCrumb = _sitemapHtmlHelper.CurrentNode.GetBreadcrumb(_includeCurrentNode);
			// The template defaults to "Breadcrumb" when UseTemplate was not called or was given
			// null.
			return _sitemapHtmlHelper.Html.HtmlHelperForModel(new Breadcrumb(_sitemapHtmlHelper)
			{
				ClassName = _class,
				Separator = _separator,
				IncludeCurrent = _includeCurrentNode,
				Nodes = breadCrumb
			}).DisplayForModel(_template ?? "Breadcrumb").ToHtmlString();
		}
	}
}
