/*
 * Finds the types that TypeHelpers reports as deriving from Bootstrapper, creates one instance of
 * each and runs them in two phases around a single Autofac container. Every PreApplicationStart
 * call registers into one shared ContainerBuilder. The container is then built once. Every
 * PostApplicationStart call then receives that built container. Both phases use the same order,
 * set by GetBootstrappers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Web;
using Autofac;
using SlamCms.Common;
namespace SlamCms.Web
{
	public abstract partial class Bootstrapper
	{
		protected Bootstrapper() 
			: this(BootstrapperPriority.Normal)
		{
		}

		protected Bootstrapper(BootstrapperPriority priority)
		{
			Priority = priority;
			// The runtime type name is the tiebreaker when two bootstrappers share a priority.
			Name = GetType().Name;
		}

		public BootstrapperPriority Priority { get; protected set; }
		public string Name { get; protected set; }

		public virtual void PreApplicationStart(PreApplicationStartContext context)
		{
		}

		public virtual void PostApplicationStart(PostApplicationStartContext context)
		{
		}

		public static void Run(HttpApplication httpApplication)
		{
			IList<Bootstrapper> bootstrappers = GetBootstrappers();
			
			var cb = new ContainerBuilder();
			var preApplicationStartContext = new PreApplicationStartContext
			{
				Application = httpApplication,
				ContainerBuilder = cb
			};
			
			// Every registration must happen here, before Build; the PostApplicationStart context
			// carries no builder to register into.
			bootstrappers.ForEach(b => b.PreApplicationStart(preApplicationStartContext));

			var container = cb.Build(Autofac.Builder.ContainerBuildOptions.None);
			
			var postApplicationStartContext = new PostApplicationStartContext
			{
				Application = httpApplication,
				Container = container
			};

			bootstrappers.ForEach(b => b.PostApplicationStart(postApplicationStartContext));
		}

		private static IList<Bootstrapper> GetBootstrappers()
		{
			var bootstrappers = new List<Bootstrapper>();
			foreach (var type in GetBootstrapperTypes())
			{
				var bootstrapper = GetBootstrapperInstance(type);
				bootstrappers.Add(bootstrapper);
			}
			// Higher enum values of Priority run first; among equal priorities, names run in
			// ascending order, so "Alpha" runs before "Beta".
			return bootstrappers.OrderByDescending(x => x.Priority)
								.ThenBy(x => x.Name)
								.ToList();
		}

		private static IEnumerable<Type> GetBootstrapperTypes()
		{
			// The abstract base itself is excluded; only its subclasses are returned.
			return TypeHelpers.GetFilteredTypesFromAssemblies(t =>
			 	t != typeof(Bootstrapper) && typeof(Bootstrapper).IsAssignableFrom(t));
		}

	}
}
