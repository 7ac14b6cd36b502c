using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;

namespace SlamCms.SharePoint.Features.PublishingHomeSites
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("405c0113-dc42-40a8-82ee-71f2d7508f74")]
    public class PublishingHomeSitesEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Removes every web part from the site's default.aspx in shared scope when the feature is
        /// deactivated.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            base.FeatureDeactivating(properties);

            SPWeb site = (SPWeb)properties.Feature.Parent;
            using (SPLimitedWebPartManager manager =
                site.GetLimitedWebPartManager(site.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/default.aspx", PersonalizationScope.Shared))
            {
                // Copies the parts out first, because deleting while enumerating manager.WebParts
                // would change the collection under the loop.
                System.Collections.Generic.List<System.Web.UI.WebControls.WebParts.WebPart> webparts = new System.Collections.Generic.List<System.Web.UI.WebControls.WebParts.WebPart>();

                foreach (System.Web.UI.WebControls.WebParts.WebPart webpart in manager.WebParts)
                    webparts.Add(webpart);

                foreach (System.Web.UI.WebControls.WebParts.WebPart webpart in webparts)
                    manager.DeleteWebPart(webpart);
            }
        }
    }
}
