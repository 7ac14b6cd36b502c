/*
 * Registers an HTTP module in the web application's web.config when the feature is activated and
 * removes it on deactivation, using SharePoint's SPWebConfigModification mechanism. Two entries
 * cover the classic httpModules section and the integrated-pipeline modules section, and both
 * carry one owner string that deactivation uses to find and remove them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using System.Web.Configuration;
using System.Web;
using Microsoft.SharePoint.Administration;
using System.Threading;
namespace SlamCms.SharePoint.FieldTypes.Features
{
    /// <summary>
    /// This class handles events raised during feature activation and deactivation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("48e38b4a-c264-4069-a87c-cb50ed22400e")]
    public class ImageModuleEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// The owner tag is the only way FeatureDeactivating identifies these entries among all of
        /// the web application's modifications.
        /// </summary>
        private static string _owner = "SLAMCMSImageModule";
        private SPWebConfigModification[] _modifications = new SPWebConfigModification[]{            
            new SPWebConfigModification()
            {
                // With EnsureChildNode, Name is an XPath relative to Path that identifies the
                // node, so SharePoint adds it only when it is missing and can remove it again
                // later.
                Name = "add[@name='ImageModule']",
                Owner = ImageModuleEventReceiver._owner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Path = "/configuration/system.web/httpModules",
                Value = "<add name=\"ImageModule\" type=\"SlamCms.SharePoint.ImageModule, SlamCms.SharePoint.ImageTools, Version=1.0.0.0, Culture=neutral, PublicKeyToken=12f9224ec5f773ef\" />"
            }
,
            new SPWebConfigModification()
            {
                Name = "add[@name='ImageModule']",
                Owner = ImageModuleEventReceiver._owner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Path = "/configuration/system.webServer/modules",
                Value = "<add name=\"ImageModule\" preCondition=\"integratedMode\" type=\"SlamCms.SharePoint.ImageModule, SlamCms.SharePoint.ImageTools, Version=1.0.0.0, Culture=neutral, PublicKeyToken=12f9224ec5f773ef\" /> "
            }
        };

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The feature must be scoped to a web application, since the parent is cast to
            // SPWebApplication.
            SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;
            foreach (SPWebConfigModification modification in this._modifications)
            {
                webApp.WebConfigModifications.Add(modification);
            }
            // Update persists the modification collection so later apply or remove runs still
            // see it, and Apply then pushes the persisted collection to the web.config files.
            webApp.Update();
            
                webApp.WebService.ApplyWebConfigModifications();
            Thread.Sleep(1000);

        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;
            List<SPWebConfigModification> modsCol = new List<SPWebConfigModification>();
            // Matching entries are gathered into a separate list first, because removing items
            // from the collection while enumerating it would break the enumeration.
            foreach (SPWebConfigModification modification in webApp.WebConfigModifications)
            {
                if (modification.Owner == ImageModuleEventReceiver._owner)
                {
                    modsCol.Add(modification);
                }
            }
            foreach (SPWebConfigModification mod in modsCol)
            {
                webApp.WebConfigModifications.Remove(mod);
            }

            // Persists the reduced collection, after which applying rewrites web.config without
            // the module entries.
            webApp.Update();
            webApp.WebService.ApplyWebConfigModifications();
            Thread.Sleep(1000);
        }
    }
}
