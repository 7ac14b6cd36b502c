using SlamCms.Common;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.Services;
using SlamCms.Web;

namespace SlamCms.SharePoint
{
    /// <summary>
    /// The SharePoint side's bootstrapper. Bootstrapper.Run (inherited) runs every bootstrapper;
    /// this one runs last and hands the container to the library and, as its container provider,
    /// to the SharePoint application (which field controls inject their properties from).
    /// </summary>
    public class Bootstrapper : SlamCms.Web.Bootstrapper
    {
        public Bootstrapper()
            : base(BootstrapperPriority.Low)
        {
        }

        public override void PostApplicationStart(PostApplicationStartContext context)
        {
            var resolver = new AutofacSlamCmsSharePointDependencyResolver(context.Container);
            SlamCmsConfiguration.Instance.DependencyResolver = resolver;

            var application = context.Application as SlamCmsApplication;
            if (application != null)
                application.ContainerProvider = resolver;
        }
    }
}
