using System;
using System.IO;
using System.Runtime.CompilerServices;
using Autofac;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Services;
using SlamCms.Stubs.SqlServer;
using SlamCms.Web;
using Xunit;

namespace SlamCms.Tests
{
    /// <summary>
    /// A fresh database made from the shipped schema and demo content (config/Environment.config
    /// names it), and the library's services registered as the core bootstrapper registers them.
    /// </summary>
    public class DemoDatabase
    {
        private static readonly object Lock = new object();
        private static IContainer _container;

        public DemoDatabase()
        {
            lock (Lock)
            {
                if (_container != null)
                    return;
                SqlServerProviderFactory.Register();
                Recreate();
                var builder = new ContainerBuilder();
                // The context is the library's own (internal constructor), as Bootstrapper.Run makes it.
                var context = (PreApplicationStartContext)Activator.CreateInstance(typeof(PreApplicationStartContext), true);
                context.ContainerBuilder = builder;
                new CoreBootstrapper().PreApplicationStart(context);
                _container = builder.Build();
                SlamCmsConfiguration.Instance.DependencyResolver = new AutofacSlamCmsDependencyResolver(_container);
            }
        }

        public IContainer Container { get { return _container; } }

        /// <summary>
        /// Builds the database again from the scripts, for tests that write to it.
        /// </summary>
        public static void Recreate()
        {
            var root = RepositoryRoot();
            SqlServerProviderFactory.CreateDatabase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "slamcms-tests.db"),
                Path.Combine(root, "001_SlamCms", "sql", "SlamCms.sql"),
                Path.Combine(root, "006_SlamCmsDemo", "sql", "DemoData.sql"));
        }

        public static string RepositoryRoot([CallerFilePath] string sourceFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", ".."));
        }

        public DataContext CreateDataContext()
        {
            return new DataContext(SlamCmsConfiguration.Instance);
        }

        /// <summary>
        /// The library's per-request context for the request, over a new data context.
        /// </summary>
        public SlamCmsContext CreateSlamCmsContext(System.Web.HttpContextBase httpContext)
        {
            return new SlamCmsContext(httpContext, CreateDataContext(), SlamCmsConfiguration.Instance);
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DemoDatabase>
    {
    }
}
