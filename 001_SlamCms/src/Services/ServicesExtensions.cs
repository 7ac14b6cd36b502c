/*
 * Gives ServicesContainer the same typed lookups as the resolver extensions: the generic calls
 * cast the untyped result, and GetServiceOrThrow rejects a null service with an InvalidOperation
 * error naming the type's full name.
 */
namespace SlamCms.Services {
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using SlamCms.Common;

    /// <summary>
    /// Extension methods for <see cref="ServicesContainer" />.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ServicesExtensions {
        public static TService GetService<TService>(this ServicesContainer services) {
            if (services == null) {
                throw Error.ArgumentNull("services");
            }

            // A null service casts to null for reference types, while a service of another type
            // throws InvalidCastException here.
            return (TService)services.GetService(typeof(TService));
        }

        public static IEnumerable<TService> GetServices<TService>(this ServicesContainer services) {
            if (services == null) {
                throw Error.ArgumentNull("services");
            }

            // Cast defers the type check until the caller enumerates.
            return services.GetServices(typeof(TService)).Cast<TService>();
        }

        public static T GetServiceOrThrow<T>(this ServicesContainer services) {
            // The null check on the container happens inside GetService<T>.
            T service = services.GetService<T>();

            if (service == null) {
                throw Error.InvalidOperation("There is not service for {0}", typeof(T).FullName);
            }

            return service;
        }
    }
}
