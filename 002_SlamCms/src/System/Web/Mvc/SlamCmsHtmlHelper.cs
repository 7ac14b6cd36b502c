/*
 * Gives views one entry point for CMS output: sitemap helpers built from the context's data, and
 * the page includes. RenderIncludes gathers the analytics script, the link-tracking script and
 * MiniProfiler includes into an IncludeRenderer, and it also renders the admin Bar action. The
 * generic subclass only keeps a typed copy of the helper.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using SlamCms.Caching;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Tracking;
using SlamCms.Web;
using SlamCms.Web.Mvc;
using SlamCms.Web.Sitemaps;
using StackExchange.Profiling;
using Pulsus;

namespace System.Web.Mvc
{
	public class SlamCmsHtmlHelper
	{
		private readonly HtmlHelper _htmlHelper;
		/// <summary>
		/// Resolved through the MVC dependency resolver on the first Context access, once per
		/// helper instance.
		/// </summary>
		private readonly Lazy<SlamCmsContext> _slamCmsContext = new Lazy<SlamCmsContext>(() => DependencyResolver.Current.GetService<SlamCmsContext>());

		public SlamCmsHtmlHelper(HtmlHelper htmlHelper)
		{
			_htmlHelper = htmlHelper;
		}

		public HtmlHelper Html
		{
			get { return _htmlHelper; }
		}

		public SlamCmsContext Context
		{
			get { return _slamCmsContext.Value; }
		}

		public SitemapHtmlHelper Sitemap(string sitemapId)
		{
			return new SitemapHtmlHelper(this, Context.Data.GetSitemap(sitemapId));
		}
		
		public SitemapHtmlHelper Sitemap<T>(string sitemapId = null) where T : Sitemap
		{
			return new SitemapHtmlHelper(this, Context.Data.GetSitemap<T>(sitemapId));
		}

		public IHtmlString RenderGoogleAnalytics()
		{
			// The empty default means a site without this setting gets no script, and the null
			// return renders nothing.
			string gaCode = ConfigurationHelpers.GetEnvironmentSetting("GoogleAnalyticsCode", "");
			if (gaCode.IsNullOrWhiteSpace())
				return null;

			var script =
				@"<script type=""text/javascript"">
						 var _gaq = _gaq || [];
						 _gaq.push(['_setAccount', '{code}']);
						 _gaq.push(['_trackPageview']);
						 (function() {
						   var ga = document.createElement('script'); ga.type = 'text/javascript'; ga.async = true;
						   ga.src = ('https:' == document.location.protocol ? 'https://ssl' : 'http://www') + '.google-analytics.com/ga.js';
						   var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(ga, s);
						 })();
						</script>".Replace("{code}", gaCode);
			return script.ToHtml();
		}

		public IHtmlString RenderTracking()
		{
			// Defaults to true, so tracking stays on unless the setting is explicitly false.
			if (!ConfigurationHelpers.GetEnvironmentSetting("Tracking", true)) return null;

			// Needs jQuery. On load it deletes the _tt cookie. On each link click it sets _tt to
			// 'generic', which is overridden by data-trackingtype on the nearest
			// .tracking-container ancestor and then by the link's own data-trackingtype; for
			// example, a plain link inside a container marked news yields _tt=news.
			var script =
				@"<script type=""text/javascript"">
							function setTrackingType(value) {
								document.cookie = '_tt='+escape(value)+';path=/';
							}
							$().ready(function () {
								document.cookie = '_tt=;expires=Thu, 01-Jan-70 00:00:01 GMT;path=/';
								$('a').click(function () {
									var $this = $(this);
									var how = 'generic';
									var trackingContainerType = $this.parents('.tracking-container:first').data('trackingtype');
									if (trackingContainerType != null)
										how = trackingContainerType;
									var type = $this.data('trackingtype');
									if (type != null)
										how = type;
									setTrackingType(how);
								});
							});
						</script>";
			return script.ToHtml();
		}
		
		public IHtmlString RenderIncludes()
		{
			var includeRenderer = new IncludeRenderer();
			includeRenderer.Add(RenderGoogleAnalytics());
			includeRenderer.Add(RenderTracking());
			includeRenderer.Add(MiniProfiler.RenderIncludes());
			// RenderAction writes straight to the view output at once, so the admin bar appears
			// where RenderIncludes is called, ahead of the returned includes.
			Html.RenderAction("Index", "Bar", new {area = "Admin"});

			return includeRenderer;
		}
	}

	public class SlamCmsHtmlHelper<TModel> : SlamCmsHtmlHelper
	{
		protected HtmlHelper<TModel> _htmlHelper;

		public SlamCmsHtmlHelper(HtmlHelper<TModel> htmlHelper)
			: base(htmlHelper)
		{
			_htmlHelper = htmlHelper;
		}

	}
}
