namespace SlamCms.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SlamCms.Common;

    /// <summary>
    /// Serves the services of the configuration's current DependencyResolver, read on every call,
    /// so a resolver set after start-up is used at once.
    /// </summary>
    public class DefaultServices : ServicesContainer, IDisposable
    {
        private readonly SlamCmsConfiguration _configuration;

        public DefaultServices(SlamCmsConfiguration configuration)
        {
            if (configuration == null) {
                throw Error.ArgumentNull("configuration");
            }

            _configuration = configuration;
        }

        public override object GetService(Type serviceType)
        {
            if (serviceType == null) {
                throw Error.ArgumentNull("serviceType");
            }

            return _configuration.DependencyResolver.GetService(serviceType);
        }

        public override IEnumerable<object> GetServices(Type serviceType)
        {
            if (serviceType == null) {
                throw Error.ArgumentNull("serviceType");
            }

            return _configuration.DependencyResolver.GetServices(serviceType) ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Disposes the configuration's resolver (and with it the container behind it).
        /// </summary>
        public void Dispose()
        {
            _configuration.DependencyResolver.Dispose();
        }
    }
}
