/*
 * Adapts an Autofac ContainerProvider to the IDependencyResolver interface, resolving every
 * service from the per-request lifetime scope.
 */
using Autofac;
using Autofac.Integration.Web;
using SlamCms.Services;

namespace SlamCms.SharePoint.Services
{
    public class AutofacSlamCmsSharePointDependencyResolver : ContainerProvider, IDependencyResolver
    {
        public AutofacSlamCmsSharePointDependencyResolver(IContainer container) : base(container) { }
        public AutofacSlamCmsSharePointDependencyResolver(IContainer container, System.Action<ContainerBuilder> configurationAction) : base(container, configurationAction) { }

        public object GetService(System.Type serviceType)
        {
            // ResolveOptional returns null for an unregistered type instead of throwing.
            return base.RequestLifetime.ResolveOptional(serviceType); 
        }

        public System.Collections.Generic.IEnumerable<object> GetServices(System.Type serviceType)
        {
            // Resolving IEnumerable<T> returns every registration of T, or an empty sequence if
            // there are none. For example, ILogger becomes IEnumerable<ILogger>.
            var enumerableType = typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(serviceType);
            object instances = (object)base.RequestLifetime.Resolve(enumerableType);

            return (System.Collections.Generic.IEnumerable<object>)instances;
        }
    }
}
