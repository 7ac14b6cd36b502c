// Stand-in for RazorGenerator.Mvc: a view engine serving the Razor views compiled into an
// assembly (classes marked with [PageVirtualPath], deriving from WebViewPage or ViewStartPage).
// Register it with ViewEngines.Engines and with VirtualPathFactoryManager.RegisterVirtualPathFactory
// so that precompiled _ViewStart pages and layouts are found too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.WebPages;

namespace RazorGenerator.Mvc
{
	public class PrecompiledMvcEngine : VirtualPathProviderViewEngine, IVirtualPathFactory
	{
		private static readonly string[] ViewStartFileExtensions = new[] { "cshtml" };

		private readonly IDictionary<string, Type> _mappings;

		public PrecompiledMvcEngine(Assembly assembly)
		{
			AreaViewLocationFormats = new[] { "~/Areas/{2}/Views/{1}/{0}.cshtml", "~/Areas/{2}/Views/Shared/{0}.cshtml" };
			AreaMasterLocationFormats = AreaViewLocationFormats;
			AreaPartialViewLocationFormats = AreaViewLocationFormats;
			ViewLocationFormats = new[] { "~/Views/{1}/{0}.cshtml", "~/Views/Shared/{0}.cshtml" };
			MasterLocationFormats = ViewLocationFormats;
			PartialViewLocationFormats = ViewLocationFormats;
			FileExtensions = ViewStartFileExtensions;

			_mappings = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
			foreach (var type in GetLoadableTypes(assembly))
			{
				if (type.IsAbstract || !typeof(WebPageRenderingBase).IsAssignableFrom(type))
					continue;
				var attribute = type.GetCustomAttributes(typeof(PageVirtualPathAttribute), false)
					.Cast<PageVirtualPathAttribute>().FirstOrDefault();
				if (attribute != null)
					_mappings[attribute.VirtualPath] = type;
			}
		}

		protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
		{
			return Exists(virtualPath);
		}

		protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
		{
			return new PrecompiledMvcView(partialPath, _mappings[partialPath], false, ViewStartFileExtensions);
		}

		/// <summary>
		/// The layout comes from the view or its _ViewStart pages; masterPath is not applied.
		/// </summary>
		protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
		{
			return new PrecompiledMvcView(viewPath, _mappings[viewPath], true, ViewStartFileExtensions);
		}

		/// <summary>
		/// IVirtualPathFactory: whether the assembly holds a page compiled from virtualPath.
		/// </summary>
		public bool Exists(string virtualPath)
		{
			return virtualPath != null && _mappings.ContainsKey(virtualPath);
		}

		/// <summary>
		/// IVirtualPathFactory: a new instance of the page compiled from virtualPath (or null),
		/// with its VirtualPath set.
		/// </summary>
		public object CreateInstance(string virtualPath)
		{
			Type type;
			if (virtualPath == null || !_mappings.TryGetValue(virtualPath, out type))
				return null;

			var page = (WebPageRenderingBase)Activator.CreateInstance(type);
			page.VirtualPath = virtualPath;
			return page;
		}

		private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return ex.Types.Where(t => t != null);
			}
		}
	}
}
