// Stand-in for Autofac.Integration.Mvc: an Autofac module registering the current request's
// web abstractions, one instance per request.
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Autofac.Integration.Mvc
{
	public class AutofacWebTypesModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.Register(c => new HttpContextWrapper(HttpContext.Current))
				.As<HttpContextBase>()
				.InstancePerRequest();

			builder.Register(c => c.Resolve<HttpContextBase>().Request)
				.As<HttpRequestBase>()
				.InstancePerRequest();

			builder.Register(c => c.Resolve<HttpContextBase>().Response)
				.As<HttpResponseBase>()
				.InstancePerRequest();

			builder.Register(c => c.Resolve<HttpContextBase>().Server)
				.As<HttpServerUtilityBase>()
				.InstancePerRequest();

			builder.Register(c => c.Resolve<HttpContextBase>().Session)
				.As<HttpSessionStateBase>()
				.InstancePerRequest();

			builder.Register(c => c.Resolve<HttpContextBase>().Application)
				.As<HttpApplicationStateBase>()
				.InstancePerRequest();

			// The request's own RequestContext when routing has run, else one with empty route data.
			builder.Register(c => c.Resolve<HttpRequestBase>().RequestContext ?? new RequestContext(c.Resolve<HttpContextBase>(), new RouteData()))
				.As<RequestContext>()
				.InstancePerRequest();

			builder.Register(c => new UrlHelper(c.Resolve<RequestContext>()))
				.As<UrlHelper>()
				.InstancePerRequest();
		}
	}
}
