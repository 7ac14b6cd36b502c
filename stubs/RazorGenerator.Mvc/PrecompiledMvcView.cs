// Stand-in for RazorGenerator.Mvc: renders one precompiled Razor view class the way MVC's
// RazorView renders a compiled .cshtml (helpers, view data, _ViewStart pages, layout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using System.Web.WebPages;

namespace RazorGenerator.Mvc
{
	public class PrecompiledMvcView : IView
	{
		private readonly Type _type;
		private readonly string _virtualPath;
		private readonly bool _runViewStartPages;
		private readonly IEnumerable<string> _viewStartFileExtensions;

		public PrecompiledMvcView(string virtualPath, Type type, bool runViewStartPages, IEnumerable<string> viewStartFileExtensions)
		{
			_type = type;
			_virtualPath = virtualPath;
			_runViewStartPages = runViewStartPages;
			_viewStartFileExtensions = viewStartFileExtensions;
		}

		public void Render(ViewContext viewContext, TextWriter writer)
		{
			var webViewPage = Activator.CreateInstance(_type) as WebViewPage;
			if (webViewPage == null)
			{
				throw new InvalidOperationException(string.Format("The precompiled view '{0}' ({1}) is not a WebViewPage.", _virtualPath, _type.FullName));
			}

			webViewPage.VirtualPath = _virtualPath;
			webViewPage.ViewContext = viewContext;
			webViewPage.ViewData = viewContext.ViewData;
			webViewPage.InitHelpers();

			WebPageRenderingBase startPage = null;
			if (_runViewStartPages)
			{
				startPage = StartPage.GetStartPage(webViewPage, "_ViewStart", _viewStartFileExtensions);
			}

			webViewPage.ExecutePageHierarchy(new WebPageContext(viewContext.HttpContext, null, null), writer, startPage);
		}
	}
}
