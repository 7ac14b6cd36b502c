namespace SlamCms.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Source of the library's services; GetService returns null for a type it cannot provide,
    /// and GetServices an empty sequence.
    /// </summary>
    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType);

        IEnumerable<object> GetServices(Type serviceType);
    }
}
