/*
 * Null-object resolver, one shared instance that finds nothing: null for any single service and an
 * empty sequence for any list.
 */
namespace SlamCms.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class EmptyResolver : IDependencyResolver
    {
        private static readonly IDependencyResolver _instance = new EmptyResolver();

        /// <summary>
        /// The private constructor keeps Instance as the only object of this type.
        /// </summary>
        private EmptyResolver()
        {
        }

        public static IDependencyResolver Instance
        {
            get { return _instance; }
        }

        public void Dispose()
        {
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return Enumerable.Empty<object>();
        }
    }
}
