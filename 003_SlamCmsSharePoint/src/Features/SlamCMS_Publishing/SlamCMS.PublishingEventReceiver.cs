using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using SlamCms.Common;
using SlamCms.SharePoint.Core.Extensions;
using System.Data.SqlClient;
using Microsoft.SharePoint.Security;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Navigation;
 
namespace SlamCms.SharePoint.Features.SlamCMS_Publishing
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("8cd29309-389f-4b46-b532-2bc0bab2653c")]
    public class PublishingFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Runs once per farm at install time. It lifts every WCF reader quota and message-size
        /// limit for UserManagementService.svc to Int32.MaxValue, so large messages to that service
        /// are not rejected by the default limits.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            SPWebService contentService = SPWebService.ContentService;
            SPWcfServiceSettings settings = new SPWcfServiceSettings();
            settings.ReaderQuotasMaxStringContentLength = Int32.MaxValue;
            settings.ReaderQuotasMaxArrayLength = Int32.MaxValue;
            settings.ReaderQuotasMaxBytesPerRead = Int32.MaxValue;
            settings.MaxReceivedMessageSize = Int32.MaxValue;
            settings.MaxBufferSize = Int32.MaxValue;
            settings.ReaderQuotasMaxBytesPerRead = Int32.MaxValue;
            settings.ReaderQuotasMaxDepth = Int32.MaxValue;
            settings.ReaderQuotasMaxNameTableCharCount = Int32.MaxValue;
            // Settings are keyed by the .svc file name. Update(true) persists them on the farm's
            // content web service.
            contentService.WcfServiceSettings["UserManagementService.svc"] = settings;
            contentService.Update(true);
        }
    }
}
