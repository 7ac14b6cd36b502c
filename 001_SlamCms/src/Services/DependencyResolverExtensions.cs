/*
 * Typed wrappers over IDependencyResolver: the generic calls cast the untyped lookup result to the
 * requested type, and GetServiceOrThrow turns a null result into an InvalidOperation error so
 * callers need not check for one.
 */
namespace SlamCms.Services {
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using SlamCms.Common;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class DependencyResolverExtensions {

        public static TService GetService<TService>(this IDependencyResolver dependencyResolver) {
            if (dependencyResolver == null) {
                throw Error.ArgumentNull("services");
            }

            // A resolver result of another type throws InvalidCastException here, while a null
            // result casts to null for reference types.
            return (TService)dependencyResolver.GetService(typeof(TService));
        }

        public static IEnumerable<TService> GetServices<TService>(this IDependencyResolver dependencyResolver) {
            if (dependencyResolver == null) {
                throw Error.ArgumentNull("services");
            }

            // Cast is lazy, so an item of the wrong type only fails when the caller enumerates the
            // sequence.
            return dependencyResolver.GetServices(typeof(TService)).Cast<TService>();
        }

        public static T GetServiceOrThrow<T>(this IDependencyResolver dependencyResolver) {
            // The null check on the resolver happens inside GetService<T>.
            T service = dependencyResolver.GetService<T>();

            if (service == null) {
                throw Error.InvalidOperation("There is not service for {0}", typeof(T).FullName);
            }

            return service;
        }
    }
}
