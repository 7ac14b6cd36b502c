/*
 * Sets both the master page and the custom master page of a web to slamCms_v4.master from the site
 * collection's master page gallery when the feature is activated. Deactivating the feature sets
 * both back to v4.master. Each handler acts only when the feature's parent is an SPWeb.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

namespace SlamCms.SharePoint.Features.SlamCMS_MasterPage_Activation
{
    /// <summary>
    /// This class handles events raised during feature activation and deactivation.
    /// </summary>

    [Guid("5fcb87b3-f599-470d-8c02-543a0da29cd4")]
    public class SlamCMS_MasterPage_ActivationEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            var site = properties.Feature.Parent as SPWeb;
            if (site != null)
            {
                // Unsafe updates are allowed only around this Update call and are switched off
                // again right after it.
                site.AllowUnsafeUpdates = true;
                // The collection URL is normalised to avoid a doubled slash: "/" becomes "" and
                // gives "/_catalogs/masterpage/slamCms_v4.master", while "/sites/news/" becomes
                // "/sites/news".
                site.CustomMasterUrl = ("/" + site.Site.ServerRelativeUrl.TrimStart('/').TrimEnd('/')).TrimEnd('/')
                  + "/_catalogs/masterpage/slamCms_v4.master";
                site.MasterUrl = ("/" + site.Site.ServerRelativeUrl.TrimStart('/').TrimEnd('/')).TrimEnd('/')
                  + "/_catalogs/masterpage/slamCms_v4.master";
                site.Update();
                site.AllowUnsafeUpdates = false;
            }
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            var site = properties.Feature.Parent as SPWeb;
            if (site != null)
            {
                site.AllowUnsafeUpdates = true;
                site.CustomMasterUrl = ("/" + site.Site.ServerRelativeUrl.TrimStart('/').TrimEnd('/')).TrimEnd('/')
                  + "/_catalogs/masterpage/v4.master";
                site.MasterUrl = ("/" + site.Site.ServerRelativeUrl.TrimStart('/').TrimEnd('/')).TrimEnd('/')
                  + "/_catalogs/masterpage/v4.master";
                site.Update();
                site.AllowUnsafeUpdates = false;
            }
        }
    }
}
