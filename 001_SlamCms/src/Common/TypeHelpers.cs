using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;
using System.Web.Hosting;

namespace SlamCms.Common
{
    public static class TypeHelpers
    {
        /// <summary>
        /// Concrete classes that match the predicate, from the web application's referenced
        /// assemblies (the bin folder, loaded or not) when hosted, else from the AppDomain's loaded
        /// assemblies. Types of an assembly that cannot be loaded fully are taken as far as they load.
        /// </summary>
        public static IEnumerable<Type> GetFilteredTypesFromAssemblies(Func<Type, bool> predicate)
        {
            Ensure.ArgumentNotNull(predicate, "predicate");

            return GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(GetLoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract && predicate(t))
                .ToList();
        }

        private static IEnumerable<Assembly> GetAssemblies()
        {
            if (HostingEnvironment.IsHosted)
            {
                return BuildManager.GetReferencedAssemblies().Cast<Assembly>();
            }
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
