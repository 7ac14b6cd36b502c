// Stand-in for Autofac.Integration.Mvc: the MVC model binder provider answering with the
// binders RegisterModelBinders registered for a model type.
using System;
using System.Web.Mvc;

namespace Autofac.Integration.Mvc
{
	public class AutofacModelBinderProvider : IModelBinderProvider
	{
		/// <summary>
		/// The binder keyed by modelType in the current request's scope, or null (MVC then uses
		/// its other providers and the default binder).
		/// </summary>
		public IModelBinder GetBinder(Type modelType)
		{
			var resolver = AutofacDependencyResolver.Current;
			if (resolver == null)
				return null;

			object binder;
			return resolver.RequestLifetimeScope.TryResolveKeyed(modelType, typeof(IModelBinder), out binder)
				? (IModelBinder)binder
				: null;
		}
	}
}
