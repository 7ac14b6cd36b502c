namespace SlamCms.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The services the library asks for by type; see <see cref="ServicesExtensions" /> for the
    /// generic forms.
    /// </summary>
    public abstract class ServicesContainer
    {
        public abstract object GetService(Type serviceType);

        public abstract IEnumerable<object> GetServices(Type serviceType);
    }
}
