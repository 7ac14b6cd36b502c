/*
 * Lets MVC resolve dependencies from an Autofac container; the second constructor resolves from a
 * child lifetime scope that adds the registrations made by configurationAction, leaving the
 * container itself unchanged.
 */
using System;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Integration.Mvc;
namespace SlamCms.Services
{
    public class AutofacSlamCmsDependencyResolver : AutofacDependencyResolver, IDependencyResolver
    {
        public AutofacSlamCmsDependencyResolver(IContainer container)
            : base(container)
        {

        }

        public AutofacSlamCmsDependencyResolver(IContainer container, Action<ContainerBuilder> configurationAction)
            : base(container.BeginLifetimeScope(configurationAction))
        {

        }
    }
}
