/*
 * Adds an assembly entry to the web application's web.config compilation section when the feature
 * is activated, and removes it when the feature is deactivated. Activation adds each entry in the
 * fixed modification array to the parent web application, saves it, then applies the stored
 * modifications. Deactivation does not use the array. It removes every modification carrying the
 * shared owner string. Both paths cast the feature's parent to SPWebApplication, so the feature
 * must be scoped to a web application.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;

namespace SlamCms.SharePoint.FieldTypes.Features
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("efca2acf-2b96-4845-87ca-adddda6629cc")]
    public class FieldTypesEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Owner tag set on every modification added here; deactivation matches on it, so changing
        /// it would leave earlier entries behind.
        /// </summary>
        private static string _owner = "SlamFieldTypes";
        private SPWebConfigModification[] _modifications = new[]
        {
            new SPWebConfigModification()
            {
                // Name is an XPath relative to Path that identifies the node, letting
                // EnsureChildNode find an existing node instead of adding a duplicate.
                Name = "add[@assembly='CKEditor.NET, Version=3.6.4.0, Culture=neutral, PublicKeyToken=e379cdf2f8354999']",
                Owner = _owner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Path = "/configuration/system.web/compilation/assemblies",
                Value = "<add assembly=\"CKEditor.NET, Version=3.6.4.0, Culture=neutral, PublicKeyToken=e379cdf2f8354999\" />"
            }
        };

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            
                // The cast throws InvalidCastException if the parent is not a web application.
                SPWebApplication webApplication = (SPWebApplication)properties.Feature.Parent;

                foreach (SPWebConfigModification modification in _modifications)
                {
                    webApplication.WebConfigModifications.Add(modification);
                }

                // Update saves the changed collection before ApplyWebConfigModifications writes
                // the stored modifications out.
                webApplication.Update();
                webApplication.WebService.ApplyWebConfigModifications();

                // sleep thread for 1 second to allow new appdomain
                Thread.Sleep(1000);
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            
                SPWebApplication webApplication = (SPWebApplication)properties.Feature.Parent;
                // Matches are gathered first because removing from the collection while
                // enumerating it would invalidate the enumerator.
                var collection = new List<SPWebConfigModification>();
                foreach (SPWebConfigModification modification in webApplication.WebConfigModifications)
                {
                    if (modification.Owner == _owner)
                    {
                        collection.Add(modification);
                    }
                }

                for (int i = 0; i < collection.Count; i++)
                {
                    webApplication.WebConfigModifications.Remove(collection[i]);
                }

                webApplication.Update();
                // Applying after removal rewrites web.config without this owner's entries.
                webApplication.WebService.ApplyWebConfigModifications();

                // sleep thread for 1 second to allow new appdomain
                Thread.Sleep(1000);
        }
    }
}
