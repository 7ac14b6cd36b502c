// Stand-in for Autofac.Integration.Mvc: the MVC dependency resolver over an Autofac container.
// Each web request resolves from its own lifetime scope (tagged as Autofac's request scope, so
// InstancePerRequest registrations work), kept in HttpContext.Items and disposed at the end of
// the request by RequestLifetimeHttpModule. Outside a request the container itself is used.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Autofac;
using Autofac.Core.Lifetime;

namespace Autofac.Integration.Mvc
{
	public class AutofacDependencyResolver : IDependencyResolver, IDisposable
	{
		internal static readonly object HttpContextKey = typeof(AutofacDependencyResolver);

		private readonly ILifetimeScope _container;

		public AutofacDependencyResolver(ILifetimeScope container)
		{
			if (container == null)
				throw new ArgumentNullException("container");
			_container = container;
		}

		/// <summary>
		/// MVC's current resolver, when it is (or derives from) this class; otherwise null.
		/// </summary>
		public static AutofacDependencyResolver Current
		{
			get { return DependencyResolver.Current as AutofacDependencyResolver; }
		}

		public ILifetimeScope ApplicationContainer
		{
			get { return _container; }
		}

		/// <summary>
		/// The current request's scope, begun on first use; the container outside a request.
		/// </summary>
		public ILifetimeScope RequestLifetimeScope
		{
			get
			{
				var context = HttpContext.Current;
				if (context == null)
					return _container;

				var scope = context.Items[HttpContextKey] as ILifetimeScope;
				if (scope == null)
				{
					scope = _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
					context.Items[HttpContextKey] = scope;
				}
				return scope;
			}
		}

		/// <summary>
		/// The service, or null when it is not registered.
		/// </summary>
		public object GetService(Type serviceType)
		{
			return RequestLifetimeScope.ResolveOptional(serviceType);
		}

		/// <summary>
		/// All registrations of the service; empty when there is none.
		/// </summary>
		public IEnumerable<object> GetServices(Type serviceType)
		{
			var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
			return (IEnumerable<object>)RequestLifetimeScope.Resolve(enumerableType);
		}

		/// <summary>
		/// Disposes the container and with it every instance it owns.
		/// </summary>
		public void Dispose()
		{
			_container.Dispose();
		}

		/// <summary>
		/// Ends the current request's scope, if one was begun. Called at the end of each request.
		/// </summary>
		internal static void DisposeRequestLifetimeScope(HttpContext context)
		{
			var scope = context.Items[HttpContextKey] as ILifetimeScope;
			if (scope == null)
				return;
			context.Items.Remove(HttpContextKey);
			scope.Dispose();
		}
	}
}
