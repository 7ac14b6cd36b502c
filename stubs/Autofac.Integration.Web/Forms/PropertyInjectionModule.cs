// Stand-in for Autofac.Integration.Web.Forms.PropertyInjectionModule: before a page runs, sets
// the page's properties that the request's lifetime scope can resolve.
using System;
using System.Web;

namespace Autofac.Integration.Web.Forms
{
	public class PropertyInjectionModule : IHttpModule
	{
		private IContainerProviderAccessor _accessor;

		public void Init(HttpApplication context)
		{
			_accessor = context as IContainerProviderAccessor;
			context.PreRequestHandlerExecute += OnPreRequestHandlerExecute;
		}

		private void OnPreRequestHandlerExecute(object sender, EventArgs e)
		{
			var handler = ((HttpApplication)sender).Context.CurrentHandler;
			if (handler != null && _accessor != null && _accessor.ContainerProvider != null)
				_accessor.ContainerProvider.RequestLifetime.InjectProperties(handler);
		}

		public void Dispose()
		{
		}
	}
}
