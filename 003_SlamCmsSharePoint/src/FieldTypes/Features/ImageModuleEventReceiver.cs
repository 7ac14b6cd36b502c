/*
 * Registers an HTTP module named ImageModule in a web application's web.config, for both the
 * classic pipeline (system.web/httpModules) and the integrated pipeline
 * (system.webServer/modules). Activation adds both entries through SharePoint's web.config
 * modification service and then applies them. Deactivation removes every stored modification
 * tagged with the same owner and applies again. Both methods cast the feature's parent directly to
 * SPWebApplication.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using SlamCms.Configuration;

namespace SlamCms.SharePoint.FieldTypes.Features
{
    [Guid("237042ce-4089-4b6d-9774-78b68ae151ae")]
    public class ImageModuleEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// This owner tag is shared by both entries. Deactivation finds what to remove only by this
        /// value, so it must stay the same between activation and removal.
        /// </summary>
        private static string _owner = "SLAMCMSImageModule";

        private SPWebConfigModification[] _modifications = new SPWebConfigModification[]{ 
            new SPWebConfigModification()
            {
                // Name is an XPath step under Path that identifies the node, so EnsureChildNode
                // adds the node only when it is absent, and removal can locate it.
                Name = "add[@name='ImageModule']",
                Owner = _owner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Path = "/configuration/system.web/httpModules",
                Value = "<add name=\"ImageModule\" type=\"SlamCms.SharePoint.ImageModule, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61\" />"
            },
            new SPWebConfigModification()
            {
                Name = "add[@name='ImageModule']",
                Owner = _owner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Path = "/configuration/system.webServer/modules",
                Value = "<add name=\"ImageModule\" preCondition=\"integratedMode\" type=\"SlamCms.SharePoint.ImageModule, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61\" /> "
            }
        };

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApplication = (SPWebApplication)properties.Feature.Parent;

            foreach (SPWebConfigModification mod in _modifications)
            {
                webApplication.WebConfigModifications.Add(mod);
            }
            // Update saves the modification list first, so that ApplyWebConfigModifications then
            // writes the new entries into the web.config files.
            webApplication.Update();
            webApplication.WebService.ApplyWebConfigModifications();

            // Slow threat down for modification to complete. System.InvalidOperationException not thrown anymore.
            // http://msdn.microsoft.com/en-us/library/office/aa979865.aspx
            System.Threading.Thread.Sleep(1000); 

        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApplication = (SPWebApplication)properties.Feature.Parent;

            // Matches are collected first and removed in a second loop, because removing items
            // from the collection while enumerating it would invalidate the enumerator.
            List<SPWebConfigModification> list = new List<SPWebConfigModification>();

            foreach (SPWebConfigModification mod in webApplication.WebConfigModifications)
            {
                if (mod.Owner == _owner)
                {
                    list.Add(mod);
                }
            }

            foreach (SPWebConfigModification mod in list)
            {
                webApplication.WebConfigModifications.Remove(mod);
            }
            webApplication.Update();
            webApplication.WebService.ApplyWebConfigModifications();
           
            // Slow threat down for modification to complete. System.InvalidOperationException not thrown anymore.
            // http://msdn.microsoft.com/en-us/library/office/aa979865.aspx
            System.Threading.Thread.Sleep(1000); 
        }
    }
}
