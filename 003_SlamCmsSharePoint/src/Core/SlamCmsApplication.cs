/*
 * Builds the application's container at start-up, then writes default tags once on the first
 * request after each start. Application_Start runs the bootstrapper and clears a shared static
 * flag. Application_BeginRequest checks that flag under a lock and calls
 * SetDefaultContentTypeTags. That method copies each configured type's DefaultTags attribute into
 * the "Default Tags" lookup field of the matching row in the GlobalSettings site's "Content Types"
 * list.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.ApplicationRuntime;
using SlamCms.Data;
using Slam.Configuration;
using Slam;
using Slam.SharePoint;
using Autofac.Integration.Web;
using SlamCms.Common;

namespace SlamCms.SharePoint.Core
{
    public class SlamCmsApplication : SPHttpApplication, IContainerProviderAccessor
    {
        #region Members
        /// <summary>
        /// Static, so it is shared by every HttpApplication instance ASP.NET creates. False means
        /// the default tags have not yet been written since the last start.
        /// </summary>
        internal static bool _initialized = false;
        /// <summary>
        /// Serializes the first-request setup so that concurrent first requests do not both write
        /// the tags.
        /// </summary>
        internal static readonly object _requestLock = new object();
        /// <summary>
        /// Static, so every application instance returns the same provider. The setter is internal,
        /// so only this assembly can replace it.
        /// </summary>
        private static IContainerProvider _containerProvider;
        #endregion

        #region Properties
        /// <summary>
        /// Implements IContainerProviderAccessor, through which Autofac's web integration finds the
        /// container from the application instance.
        /// </summary>
        public IContainerProvider ContainerProvider
        {
            get { return _containerProvider; }
            internal set { _containerProvider = value; }
        }
        #endregion

        #region Initialize
        protected void Application_Start(object sender, EventArgs e)
        {
            Bootstrapper.Run(this);
            // The flag is cleared after the bootstrapper runs, so the next request repeats the tag
            // setup.
            _initialized = false;
        }
        #endregion
        
        #region Application Events

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // The unlocked check spares later requests from taking the lock. The second check
            // inside the lock stops a thread that waited from repeating the work.
            if (!_initialized)
            {
                lock (_requestLock)
                {
                    if (!_initialized)
                    {
                        SetDefaultContentTypeTags();

                        // The flag is set only after SetDefaultContentTypeTags returns. If that
                        // method throws, the flag stays false and the next request tries again.
                        _initialized = true;
                    }
                }
            }
        }

        protected void SetDefaultContentTypeTags() 
        {
            IConfigurationManager config = ComponentService.GetInstance<IConfigurationManager>();
            
            // Visits every type of every data mapping. A type contributes only when both its
            // DefaultTags and ContentItemType attributes are non-empty.
            foreach (KeyValuePair<string, DataMapping> mapping in config.DataMappings)
                foreach (var type in mapping.Value.GetAllTypes())
                {
                    string defaultTags = mapping.Value.GetTypeAttribute(type.Id, type.Name, "DefaultTags");
                    string contentTypeName = mapping.Value.GetTypeAttribute(type.Id, type.Name, "ContentItemType");

                    if (!contentTypeName.IsNullOrEmpty() && !defaultTags.IsNullOrEmpty()) 
                    {
                        // Matches the content type by exact, case-sensitive Title. If nothing
                        // matches, the type is skipped.
                        ContentType contentType = SlamCmsContext.Data.ContentTypes.Where(c => c.Title == contentTypeName).FirstOrDefault();

                        if (contentType != null)
                        {
                            // The admin site collection is opened with elevated privileges, once
                            // for every matching type.
                            SharePointSiteCollection sharePoint = SlamCmsContext.SharePoint.WithElevatedPrivileges().SiteCollection(SlamCms.Configuration.ConfigurationManager.Environment.DefaultApplication.AdminUrl);

                            sharePoint.Site("GlobalSettings", (gs => {

                                // AllowUnsafeUpdates lets the list item be updated during a
                                // request without form digest validation.
                                gs.AllowUnsafeUpdates = true;
                                // TryGetList returns null when the list is missing, and the type
                                // is then skipped silently.
                                SPList list = gs.Lists.TryGetList("Content Types");

                                if (list != null)
                                {
                                    SPFieldLookupValueCollection defaultTagCollection = new SPFieldLookupValueCollection();

                                    // Tags are split on commas and each name is trimmed, so "a, b"
                                    // looks up "b".
                                    string[] tagNames = defaultTags.Split(',');
                                    for (int i = 0; i < tagNames.Length; i++)
                                    {
                                        string defaultTag = tagNames[i].Trim();
                                        var tag = SlamCmsContext.Data.Tags.Where(t => t.Identifier.Equals(defaultTag, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                        // Tag identifiers are compared case-insensitively; a
                                        // missing tag is skipped.
                                        if (tag != null)
                                            defaultTagCollection.Add(new SPFieldLookupValue(tag.ListRelativeId, tag.Identifier));
                                    }

                                    SPListItem item = list.GetItemBySlamId(contentType.ContentTypeId);
                                    // The assignment replaces the whole field value. For example,
                                    // DefaultTags "news, gone" with no tag named "gone" leaves
                                    // only the "news" lookup, and any earlier tags are dropped.
                                    item["Default Tags"] = defaultTagCollection;
                                    // SystemUpdate(false) saves the change without altering the
                                    // Modified and Editor values and without creating a new
                                    // version.
                                    item.SystemUpdate(false);
                                }
                            }));
                        }                        
                    }
                }
        }

        #endregion
    }
}
