using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using Autofac;
using Autofac.Integration.Mvc;
using RazorGenerator.Mvc;
using SlamCms.Caching;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Data.Repositories;
using SlamCms.DomainEvents;
using SlamCms.Logging;
using SlamCms.Profiling;
using SlamCms.Services;
using SlamCms.SharePointServices;
using SlamCms.Tracking;
using SlamCms.Web.Mvc;

namespace SlamCms.Web
{
	/// <summary>
	/// The library's own bootstrapper. It runs before the site's bootstrappers (High priority):
	/// it registers the services that controllers and resolver calls ask for, then hands the
	/// container to MVC and to SlamCmsConfiguration and sets up areas, views, binders and filters.
	/// </summary>
	public class CoreBootstrapper : Bootstrapper
	{
		/// <summary>
		/// Where the Default area keeps the display templates (TagTree, TagTreeNode, Pager, Menu,
		/// Breadcrumb) that views outside the area use too.
		/// </summary>
		private const string DefaultAreaSharedViewsLocation = "~/Areas/Default/Views/Shared/{0}.cshtml";

		public CoreBootstrapper()
			: base(BootstrapperPriority.High)
		{
		}

		public override void PreApplicationStart(PreApplicationStartContext context)
		{
			var builder = context.ContainerBuilder;

			// HttpContextBase, HttpRequestBase, RequestContext, UrlHelper... of the current request.
			builder.RegisterModule(new AutofacWebTypesModule());

			// The controllers of every application assembly (this one and the site's).
			var controllerAssemblies = TypeHelpers.GetFilteredTypesFromAssemblies(t => typeof(IController).IsAssignableFrom(t))
				.Select(t => t.Assembly)
				.Distinct()
				.ToArray();
			builder.RegisterControllers(controllerAssemblies);
			builder.RegisterModelBinders(typeof(CoreBootstrapper).Assembly);
			builder.RegisterModelBinderProvider();

			// Application-wide services.
			builder.RegisterInstance(SlamCmsConfiguration.Instance).AsSelf().ExternallyOwned();
			builder.RegisterType<HttpRuntimeCacheManager>().AsSelf().As<ICacheManager>().SingleInstance();
			builder.RegisterType<PulsusLogManager>().As<ILogManager>().SingleInstance();
			builder.RegisterType<MiniProfilerWrapper>().As<IProfiler>().SingleInstance();
			builder.Register(c => DomainEventsManager.Dispatcher).As<IEventDispatcher>().ExternallyOwned();

			// Per request: the data and request contexts and what is built on them.
			builder.Register(c => new DataContext(c.Resolve<SlamCmsConfiguration>())).AsSelf().InstancePerRequest();
			builder.RegisterType<SlamCmsContext>().AsSelf().InstancePerRequest();
			builder.Register(c => new CookieManager(c.Resolve<HttpContextBase>())).As<ICookieManager>().InstancePerRequest();
			builder.RegisterType<BaseUriResolver>().As<IBaseUriResolver>().InstancePerRequest();
			builder.RegisterType<SharePointDocumentService>().AsSelf().InstancePerRequest();
			builder.RegisterType<SharePointImageService>().AsSelf().InstancePerRequest();

			// Repositories share one connection per request; Dapper opens and closes it per call.
			builder.Register(c => new DefaultDbConnectionResolver(c.Resolve<SlamCmsConfiguration>()).GetConnection()).As<IDbConnection>().InstancePerRequest();
			builder.RegisterType<TrackingRepository>().As<ITrackingRepository>().InstancePerRequest();
			builder.RegisterType<ContentItemRepository>().As<IContentItemRepository>().InstancePerRequest();
			builder.RegisterType<UrlHandlerRepository>().As<IUrlHandlerRepository>().InstancePerRequest();
			builder.RegisterType<CommentRepository>().AsSelf().InstancePerRequest();
			builder.RegisterType<TrackingService>().As<ITrackingService>().InstancePerRequest();
		}

		public override void PostApplicationStart(PostApplicationStartContext context)
		{
			// One resolver serves MVC and the library (SlamCmsConfiguration.Services).
			var resolver = new AutofacSlamCmsDependencyResolver(context.Container);
			DependencyResolver.SetResolver(resolver);
			SlamCmsConfiguration.Instance.DependencyResolver = resolver;

			AreaRegistration.RegisterAllAreas();

			RegisterViewEngines();

			ModelBinderProviders.BinderProviders.Add(new SlamModelBinderProvider());
			ValueProviderFactories.Factories.Add(new CookieValueProviderFactory());

			GlobalFilters.Filters.Add(new HandleExceptionAttribute());
			GlobalFilters.Filters.Add(new CacheInvalidatorFilterAttribute());
			GlobalFilters.Filters.Add(new TrackingAttribute());
		}

		/// <summary>
		/// The views compiled into this assembly come first; views outside the Default area find
		/// its shared display templates, compiled or not, as partial views.
		/// </summary>
		private static void RegisterViewEngines()
		{
			var precompiledEngine = new PrecompiledMvcEngine(typeof(CoreBootstrapper).Assembly);
			precompiledEngine.PartialViewLocationFormats = precompiledEngine.PartialViewLocationFormats
				.Concat(new[] { DefaultAreaSharedViewsLocation })
				.ToArray();
			ViewEngines.Engines.Insert(0, precompiledEngine);
			VirtualPathFactoryManager.RegisterVirtualPathFactory(precompiledEngine);

			foreach (var razorEngine in ViewEngines.Engines.OfType<RazorViewEngine>())
			{
				razorEngine.PartialViewLocationFormats = razorEngine.PartialViewLocationFormats
					.Concat(new[] { DefaultAreaSharedViewsLocation })
					.ToArray();
			}
		}
	}
}
