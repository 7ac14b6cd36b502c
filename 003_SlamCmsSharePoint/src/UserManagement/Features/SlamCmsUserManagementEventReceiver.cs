/*
 * Feature receiver that adds web.config modifications when the feature is activated on a web
 * application and removes them when it is deactivated. Activation registers the
 * UserGroupSynchronizeModule HTTP module for both the classic and the integrated pipeline. It also
 * adds an appSettings key pointing at a slam.config path located by FindConfigurationDirectory.
 * All entries carry the same owner tag, which is how deactivation finds them again. Both handlers
 * change the collection, then call Update to store the change and ApplyWebConfigModifications to
 * write it to the web.config files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SlamCms.SharePoint.UserManagement.Features
{
    [Guid("dcc0d30d-d0a1-4dce-908f-d9ede1f153b9")]
    public class SlamCmsUserManagementEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Owner tag for every modification added here. Deactivation removes every modification
        /// with this owner, including any added elsewhere under the same owner.
        /// </summary>
        private static string _owner = "SLAMCMSUserManagement";

        /// <summary>
        /// EnsureChildNode makes sure the Value element exists under Path, using Name as the XPath
        /// that identifies it. The same module goes in httpModules for the classic pipeline and in
        /// system.webServer/modules, guarded by integratedMode, for the integrated one.
        /// </summary>
        private SPWebConfigModification[] _modifications = new SPWebConfigModification[]{
                                                                                    new SPWebConfigModification
                                                                                        {
                                                                                         Name = "add[@name='UserGroupSynchronizeModule']", Owner = _owner, 
                                                                                         Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                                                                                         Path = "/configuration/system.web/httpModules",
                                                                                         Value = "<add name=\"UserGroupSynchronizeModule\" type=\"SlamCms.SharePoint.UserManagement.UserGroupSynchronizeModule, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61\" />"
                                                                                        },
                                                                                    new SPWebConfigModification
                                                                                        {
                                                                                         Name = "add[@name='UserGroupSynchronizeModule']", Owner = _owner, 
                                                                                         Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                                                                                         Path = "/configuration/system.webServer/modules",
                                                                                         Value = "<add name=\"UserGroupSynchronizeModule\" preCondition=\"integratedMode\" type=\"SlamCms.SharePoint.UserManagement.UserGroupSynchronizeModule, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61\" /> "
                                                                                        }
                                                                            };

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The cast assumes the feature's parent is a web application and throws otherwise.
            var webApp = (SPWebApplication)properties.Feature.Parent;
            // The search starts from the default zone's IIS directory. If no config folder is
            // found above it, slam.config is expected in that IIS directory itself.
            var configDirectory = FindConfigurationDirectory(webApp.IisSettings[SPUrlZone.Default].Path);
            var configPath = Path.Combine(webApp.IisSettings[SPUrlZone.Default].Path.FullName, "slam.config");
            if (configDirectory != null)
            {
                configPath = Path.Combine(configDirectory.FullName, "slam.config");
            }

            // The key's value is the chosen slam.config path, inserted as is into the attribute.
            var slamConfigurationModification = new SPWebConfigModification
            {
                Name = "add[@key='Slam.ConfigurationManager.Config']",
                Owner = _owner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Path = "/configuration/appSettings",
                Value = "<add key=\"Slam.ConfigurationManager.Config\" value=\"" + configPath + "\" />"
            };

            //add modifications
            foreach (var mod in _modifications)
            {
                webApp.WebConfigModifications.Add(mod);
            }

            webApp.WebConfigModifications.Add(slamConfigurationModification);
            // Update stores the added entries and ApplyWebConfigModifications then writes them
            // out, so the two calls must run in this order.
            webApp.Update();
            webApp.WebService.ApplyWebConfigModifications();
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            var webApp = (SPWebApplication)properties.Feature.Parent;

            //locate our modifications
            var ourMods = new List<SPWebConfigModification>();

            // Matching entries are collected first and removed in a second loop, because removing
            // from the collection while enumerating it would break the enumeration.
            foreach (var mod in webApp.WebConfigModifications)
            {
                if (mod.Owner == _owner)
                {
                    ourMods.Add(mod);
                }
            }

            //remove our modifications
            foreach (var mod in ourMods)
            {
                webApp.WebConfigModifications.Remove(mod);
            }

            webApp.Update();
            webApp.WebService.ApplyWebConfigModifications();
        }

        /// <summary>
        /// Searches upward, starting at the parent of currentDirectory. Each ancestor's subfolders
        /// are checked for one named config, ignoring case, and the first match is returned. For a
        /// site directory \web\apps\80 it checks \web\apps, then \web, then the root. It returns
        /// null once the parent is null or does not exist.
        /// </summary>
        private static DirectoryInfo FindConfigurationDirectory(DirectoryInfo currentDirectory)
        {
            DirectoryInfo returnValue = null;

            currentDirectory = currentDirectory.Parent;

            if (currentDirectory != null && currentDirectory.Exists)
            {
                foreach (var dir in currentDirectory.GetDirectories())
                {
                    if (dir.Name.Equals("config", StringComparison.OrdinalIgnoreCase) &&
                        returnValue == null)
                    {
                        returnValue = dir;
                        break;
                    }
                }

                if (returnValue == null)
                {
                    returnValue = FindConfigurationDirectory(currentDirectory);
                }
            }

            return returnValue;
        }
    }
}
