/*
 * Holds one shared configuration, created by the static constructor and reached through Instance,
 * because the constructor is private. Field initializers build the content type list and the empty
 * resolver before the constructor creates Services with this instance. Disposing releases Services
 * once.
 */
using System;
using SlamCms.Data;
using SlamCms.Services;

namespace SlamCms.Common
{
    public class SlamCmsConfiguration : IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Starts with the empty resolver, so the getter never returns null, and the setter keeps
        /// it that way.
        /// </summary>
        private IDependencyResolver _dependencyResolver = EmptyResolver.Instance;

        private static readonly SlamCmsConfiguration _instance;
        /// <summary>
        /// Field initializers run before the constructor body, so the type scan is done before
        /// Services is created.
        /// </summary>
        private readonly ContentTypeCollection _contentTypeCollection = GetDefaultContentTypes();
        
        static SlamCmsConfiguration()
        {
            _instance = new SlamCmsConfiguration();
        }

        private SlamCmsConfiguration()
        {
            Services = new DefaultServices(this);
        }

        public static SlamCmsConfiguration Instance { get { return _instance; } }
        public ContentTypeCollection ContentTypes { get { return _contentTypeCollection; } }
        public string ConnectionString { get; set; }
        public DefaultServices Services { get; internal set; }

        public IDependencyResolver DependencyResolver
        {
            get { return _dependencyResolver; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _dependencyResolver = value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does work; calls after it return at once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // A false argument marks the instance disposed but leaves Services undisposed.
            if (!disposing)
            {
                return;
            }

            Services.Dispose();
        }

        private static ContentTypeCollection GetDefaultContentTypes()
        {
            var contentItemType = typeof(ContentItem);
            // The filter keeps types derived from ContentItem and drops ContentItem itself.
            return new ContentTypeCollection().Add(TypeHelpers.GetFilteredTypesFromAssemblies(t => contentItemType.IsAssignableFrom(t) && t != contentItemType));
        }
    }
}
