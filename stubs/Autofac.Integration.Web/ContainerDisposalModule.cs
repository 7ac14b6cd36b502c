// Stand-in for Autofac.Integration.Web's ContainerDisposalModule: ends the request's lifetime
// scope when the request ends. The application class must be an IContainerProviderAccessor.
using System;
using System.Web;

namespace Autofac.Integration.Web
{
	public class ContainerDisposalModule : IHttpModule
	{
		private IContainerProviderAccessor _accessor;

		public void Init(HttpApplication context)
		{
			_accessor = context as IContainerProviderAccessor;
			if (_accessor == null)
				throw new InvalidOperationException("The application must implement IContainerProviderAccessor.");
			context.EndRequest += OnEndRequest;
		}

		private void OnEndRequest(object sender, EventArgs e)
		{
			if (_accessor.ContainerProvider != null)
				_accessor.ContainerProvider.EndRequestLifetime();
		}

		public void Dispose()
		{
		}
	}
}
