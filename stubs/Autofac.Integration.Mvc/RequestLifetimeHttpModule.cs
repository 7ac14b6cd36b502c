// Stand-in for Autofac.Integration.Mvc: the module that disposes each request's lifetime scope
// when the request ends. PreApplicationStartCode registers it; a web.config <modules> entry
// does the same where pre-start code does not run.
using System;
using System.Web;

namespace Autofac.Integration.Mvc
{
	public class RequestLifetimeHttpModule : IHttpModule
	{
		public void Init(HttpApplication context)
		{
			context.EndRequest += OnEndRequest;
		}

		public void Dispose()
		{
		}

		private static void OnEndRequest(object sender, EventArgs e)
		{
			var application = (HttpApplication)sender;
			AutofacDependencyResolver.DisposeRequestLifetimeScope(application.Context);
		}
	}
}
