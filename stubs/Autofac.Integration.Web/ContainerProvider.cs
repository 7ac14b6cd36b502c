// Stand-in for Autofac.Integration.Web (Autofac's ASP.NET WebForms integration): the container
// provider that the global.asax class hands out, with one lifetime scope per request (tagged as
// Autofac's request scope, so InstancePerRequest registrations resolve in it). Without an HTTP
// context (a console host) one scope stands in for the request until EndRequestLifetime.
using System;
using System.Web;
using Autofac;
using Autofac.Core.Lifetime;

namespace Autofac.Integration.Web
{
	public interface IContainerProvider
	{
		IContainer ApplicationContainer { get; }
		ILifetimeScope RequestLifetime { get; }
		void EndRequestLifetime();
	}

	public interface IContainerProviderAccessor
	{
		IContainerProvider ContainerProvider { get; }
	}

	public class ContainerProvider : IContainerProvider, IDisposable
	{
		private readonly object _requestKey = new object();
		private readonly IContainer _container;
		private readonly Action<ContainerBuilder> _requestConfiguration;
		private ILifetimeScope _lifetimeWithoutContext;

		public ContainerProvider(IContainer container)
			: this(container, null)
		{
		}

		public ContainerProvider(IContainer container, Action<ContainerBuilder> requestLifetimeConfiguration)
		{
			if (container == null)
				throw new ArgumentNullException("container");
			_container = container;
			_requestConfiguration = requestLifetimeConfiguration;
		}

		public IContainer ApplicationContainer
		{
			get { return _container; }
		}

		public ILifetimeScope RequestLifetime
		{
			get
			{
				var context = HttpContext.Current;
				var scope = context != null ? (ILifetimeScope)context.Items[_requestKey] : _lifetimeWithoutContext;
				if (scope == null)
				{
					scope = _requestConfiguration == null
						? _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag)
						: _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag, _requestConfiguration);
					if (context != null)
						context.Items[_requestKey] = scope;
					else
						_lifetimeWithoutContext = scope;
				}
				return scope;
			}
		}

		public void EndRequestLifetime()
		{
			var context = HttpContext.Current;
			var scope = context != null ? (ILifetimeScope)context.Items[_requestKey] : _lifetimeWithoutContext;
			if (scope == null)
				return;
			scope.Dispose();
			if (context != null)
				context.Items.Remove(_requestKey);
			else
				_lifetimeWithoutContext = null;
		}

		public void Dispose()
		{
			EndRequestLifetime();
			_container.Dispose();
		}
	}
}
