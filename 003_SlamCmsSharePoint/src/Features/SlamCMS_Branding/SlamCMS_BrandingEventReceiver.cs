using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.SharePoint.Features.SlamCMS_Branding
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("f6529128-e2f5-46b2-9d62-136ba012e226")]
    public class SlamCMS_BrandingEventReceiver : SPFeatureReceiver
    {
       /// <summary>
       /// Activates the feature with this GUID on every web in the site collection that lacks it;
       /// force is true.
       /// </summary>
       public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
           // Only site-scoped activation does anything; other parents make site null.
           SPSite site = properties.Feature.Parent as SPSite;
            
           if (site != null)
           {
               // The loop disposes each SPWeb object it gets from AllWebs.
               foreach (SPWeb web in site.AllWebs)
               {
                   var fm = web.Features.Where(o => o.DefinitionId.Equals(new Guid("4b844ea5-e9a1-4451-98fa-b49eadd18865"))).FirstOrDefault();
                   if (fm == null)
                   {
                       web.Features.Add(new Guid("4b844ea5-e9a1-4451-98fa-b49eadd18865"), true);
                   }
                   web.Dispose();
               }
           }
        }

        /// <summary>
        /// Reverses activation by removing the same feature from each web that has it.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;

            if (site != null)
            {
                foreach(SPWeb web in site.AllWebs)
                {
                    var fm = web.Features.Where(o => o.DefinitionId.Equals(new Guid("4b844ea5-e9a1-4451-98fa-b49eadd18865"))).FirstOrDefault();
                    if (fm != null)
                    {
                        web.Features.Remove(fm.DefinitionId);
                    }
                    web.Dispose();
                }
            }
        }
    }
}
