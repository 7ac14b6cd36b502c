using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace SlamCms.SharePoint.Features.GlobalSettingsPages
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("1206f495-552c-47ba-834e-4c83d17d9ee6")]
    public class GlobalSettingsPagesEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Removes the two pages from the web's root folder when the feature is deactivated.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            base.FeatureDeactivating(properties);

            // The cast only succeeds for a web-scoped feature.
            SPWeb web = (SPWeb)properties.Feature.Parent;

            // Lets the deletions run without the request's security validation, which SharePoint
            // would otherwise demand for updates.
            web.AllowUnsafeUpdates = true;

            SPFile file = web.RootFolder.Files["Publishers.aspx"];

            file.Delete();

            file = web.RootFolder.Files["TagManager.aspx"];

            file.Delete();
        }
    }
}
