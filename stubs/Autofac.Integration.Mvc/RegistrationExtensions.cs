// Stand-in for Autofac.Integration.Mvc: ContainerBuilder extensions registering controllers,
// model binders and the model binder provider.
using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.Mvc
{
	public static class RegistrationExtensions
	{
		/// <summary>
		/// Registers, as themselves and one instance per resolve, the public concrete IController
		/// classes of the assemblies whose names end with "Controller".
		/// </summary>
		public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle>
			RegisterControllers(this ContainerBuilder builder, params Assembly[] controllerAssemblies)
		{
			return builder.RegisterAssemblyTypes(controllerAssemblies)
				.Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract
					&& t.Name.EndsWith("Controller", StringComparison.Ordinal))
				.AsSelf()
				.InstancePerDependency();
		}

		/// <summary>
		/// Registers each IModelBinder class of the assemblies marked [ModelBinderType], keyed by
		/// every model type it names (AutofacModelBinderProvider looks them up by that key).
		/// </summary>
		public static void RegisterModelBinders(this ContainerBuilder builder, params Assembly[] modelBinderAssemblies)
		{
			var binderTypes = modelBinderAssemblies
				.SelectMany(a => a.GetTypes())
				.Where(t => typeof(IModelBinder).IsAssignableFrom(t) && !t.IsAbstract && t.IsClass);
			foreach (var binderType in binderTypes)
			{
				var targetTypes = binderType.GetCustomAttributes(typeof(ModelBinderTypeAttribute), true)
					.Cast<ModelBinderTypeAttribute>()
					.SelectMany(a => a.TargetTypes)
					.Distinct()
					.ToList();
				foreach (var targetType in targetTypes)
				{
					builder.RegisterType(binderType).Keyed<IModelBinder>(targetType).InstancePerDependency();
				}
			}
		}

		/// <summary>
		/// Registers AutofacModelBinderProvider as an IModelBinderProvider; MVC 3 asks the
		/// dependency resolver for those.
		/// </summary>
		public static void RegisterModelBinderProvider(this ContainerBuilder builder)
		{
			builder.RegisterType<AutofacModelBinderProvider>().As<IModelBinderProvider>().SingleInstance();
		}
	}
}
