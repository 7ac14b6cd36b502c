/*
 * Registers SLAM CMS in a SharePoint web application when the feature is activated, and
 * unregisters it when the feature is deactivated. Activation queues web.config changes that add a
 * custom trust level and HTTP modules, then rewrites global.asax in each zone's IIS folder so the
 * application inherits from the SLAM CMS application class. Deactivation removes every queued
 * change tagged with the shared owner string and restores the default SharePoint global.asax. The
 * owner string ties the two methods together, because removal finds its entries only by that tag.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using SlamCms.SharePoint.Features;
using Microsoft.SharePoint.WebControls;

namespace SlamCms.SharePoint.Features
{
    [Guid("6b99d28d-20df-4a71-b399-3c91d1ef4744")]
    public class SlamCmsModuleFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Static, so the instance field initializer of _modifications can read it, and it is the
        /// only key FeatureDeactivating uses to find these entries again.
        /// </summary>
        private static string _owner = "SLAMCMSModule";

        /// <summary>
        /// Edits are first saved to the web application and then pushed out to web.config before
        /// global.asax is touched, so the new application class starts with its modules already
        /// registered.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The feature must be scoped to a web application, or this cast throws
            // InvalidCastException.
            SPWebApplication webApplication = (SPWebApplication)properties.Feature.Parent;
            
            // EnsureChildNode and EnsureAttribute entries match existing nodes by Name, so a
            // second activation should update the same nodes rather than duplicate them.
            foreach (SPWebConfigModification modification in _modifications)
            {
                webApplication.WebConfigModifications.Add(modification);
            }

            // Update persists the modification list; without it ApplyWebConfigModifications would
            // have nothing new to write.
            webApplication.Update();
            webApplication.WebService.ApplyWebConfigModifications();

            // Keeps the Assembly directive for Microsoft.SharePoint and adds one for the Autofac
            // web integration assembly that the registered modules come from.
            string slamCmsGlobalAsaxContent = @"<%@ Assembly Name=""Microsoft.SharePoint""%><%@ Assembly Name=""Autofac.Integration.Web""%><%@ Application Language=""C#"" Inherits=""SlamCms.SharePoint.Core.SlamCmsApplication, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61"" %>";

            // Walks every SPUrlZone value. Zones that are not extended fall back to another zone's
            // IIS settings, so the same file may be written more than once with identical content.
            SPUrlZone[] urlZones = (SPUrlZone[])(Enum.GetValues(typeof(SPUrlZone)));
            urlZones.ToList().ForEach(z =>
            {
                string slamCmsGlobalAsaxPath = Path.Combine(webApplication.GetIisSettingsWithFallback(z).Path.FullName, "global.asax");

                // Only an existing global.asax is overwritten; a zone folder without one is left
                // alone rather than given a new file.
                if (File.Exists(slamCmsGlobalAsaxPath))
                {
                    File.WriteAllText(slamCmsGlobalAsaxPath, slamCmsGlobalAsaxContent);
                }
            });
                        
            //If this is not here it causes an server side object disposed error when trying to access QueryString in Adapters.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Undoes activation in the same order: web.config first, then global.asax.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApplication = (SPWebApplication)properties.Feature.Parent;

            // Matches are collected first and removed in a second loop, because removing from the
            // collection while enumerating it would throw.
            List<SPWebConfigModification> removalList = new List<SPWebConfigModification>();
            foreach (SPWebConfigModification modification in webApplication.WebConfigModifications)
            {
                if (modification.Owner == _owner)
                {
                    removalList.Add(modification);
                }
            }
            // Entries with any other owner are kept, so changes from other features survive.
            foreach (SPWebConfigModification modification in removalList)
            {
                webApplication.WebConfigModifications.Remove(modification);
            }
            webApplication.Update();
            webApplication.WebService.ApplyWebConfigModifications();

            // Written unconditionally: whatever global.asax held before activation is not
            // restored, only this default that inherits SPHttpApplication.
            string defaultGlobalAsaxContent = @"<%@ Assembly Name=""Microsoft.SharePoint""%><%@ Application Language=""C#"" Inherits=""Microsoft.SharePoint.ApplicationRuntime.SPHttpApplication"" %>";

            SPUrlZone[] urlZones = (SPUrlZone[])(Enum.GetValues(typeof(SPUrlZone)));
            urlZones.ToList().ForEach(z =>
            {
                string slamCmsGlobalAsaxPath = Path.Combine(webApplication.GetIisSettingsWithFallback(z).Path.FullName, "global.asax");

                if (File.Exists(slamCmsGlobalAsaxPath))
                {
                    File.WriteAllText(slamCmsGlobalAsaxPath, defaultGlobalAsaxContent);
                }
            });

            //If this is not here it causes an server side object disposed error when trying to access QueryString in Adapters.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Eight entries, applied in order. The trustLevel node is declared before the trust
        /// element's level attribute points at it. Each module is registered twice, under
        /// system.web/httpModules for the classic pipeline and under system.webServer/modules for
        /// integrated mode.
        /// </summary>
        private SPWebConfigModification[] _modifications = new SPWebConfigModification[]
      {
         new SPWebConfigModification
                {
                    // Name is an XPath relative to Path that must select exactly the node Value
                    // creates. If it does not match, the ensure types cannot find the node and
                    // keep adding copies.
                    Name = "trustLevel[@name='WSS_Custom_SlamCMS']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.web/securityPolicy",
                    Value = @"<trustLevel name=""WSS_Custom_SlamCMS"" policyFile=""C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\14\CONFIG\wss_custom_slamcmstrust.config"" />" 
                },
         new SPWebConfigModification
                {
                    Name = "level",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute,
                    Path = "/configuration/system.web/trust",
                    Value = @"WSS_Custom_SlamCMS" 
                },
         new SPWebConfigModification
                {
                    Name = "add[@name='SlamCmsModule']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.web/httpModules",
                    Value = @"<add name=""SlamCmsModule"" type=""SlamCms.SharePoint.SlamCmsModule, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61"" />" 
                },
        new SPWebConfigModification
                {
                    Name = "add[@name='SlamCmsModule']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.webServer/modules",
                    Value = @"<add name=""SlamCmsModule"" preCondition=""integratedMode"" type=""SlamCms.SharePoint.SlamCmsModule, SlamCms.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2fbc3f2db29fdc61"" /> " 
                },
         new SPWebConfigModification
                {
                    Name = "add[@name='ContainerDisposalModule']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.web/httpModules",
                    Value = @"<add name=""ContainerDisposalModule"" type=""Autofac.Integration.Web.ContainerDisposalModule, Autofac.Integration.Web"" />" 
                },
        new SPWebConfigModification
                {
                    Name = "add[@name='ContainerDisposalModule']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.webServer/modules",
                    Value = @"<add name=""ContainerDisposalModule"" preCondition=""managedHandler"" type=""Autofac.Integration.Web.ContainerDisposalModule, Autofac.Integration.Web"" /> " 
                },
         new SPWebConfigModification
                {
                    Name = "add[@name='PropertyInjectionModule']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.web/httpModules",
                    Value = @"<add name=""PropertyInjectionModule"" type=""Autofac.Integration.Web.Forms.PropertyInjectionModule, Autofac.Integration.Web"" />" 
                },
        new SPWebConfigModification
                {
                    Name = "add[@name='PropertyInjectionModule']",
                    Owner = _owner,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                    Path = "/configuration/system.webServer/modules",
                    Value = @"<add name=""PropertyInjectionModule"" preCondition=""managedHandler"" type=""Autofac.Integration.Web.Forms.PropertyInjectionModule, Autofac.Integration.Web"" /> " 
                },                                                                                                                          
      };
    }
}
