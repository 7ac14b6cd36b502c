using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Web;

namespace SlamCms.SharePoint.Core
{
    /// <summary>
    /// Provides operations at the SPApplication or SPWebApplication level.
    /// </summary>
    public class SharePointApplication : SharePointAction<SharePointApplication>
    {
        public SharePointApplication() { }

        public SharePointApplication(SharePointItem baseItem)
        {
            this.SharePointItem = baseItem;
        }

        /// <summary>
        /// Provides operations at the SPSite level for the current context site.
        /// </summary>
        public SharePointSiteCollection SiteCollection()
        {
            // Needs a live HttpContext. The ID is written onto SharePointItem by the Guid overload
            // before it is handed on.
            return SiteCollection(SPControl.GetContextSite(HttpContext.Current).ID);
        }

        /// <summary>
        /// Provides operations at the SPSite level for the URL specified.
        /// </summary>
        /// <param name="siteCollectionUrl">URL</param>
        /// <returns></returns>
        public SharePointSiteCollection SiteCollection(string siteCollectionUrl)
        {
            // Writes the URL onto this instance's SharePointItem, so a later
            // SiteCollection(Action) call on this instance also uses it.
            this.SharePointItem.SiteCollectionUrl = siteCollectionUrl;
            return new SharePointSiteCollection(this.SharePointItem);
        }

        /// <summary>
        /// Provides operations at the SPSite level for the GUID specified.
        /// </summary>
        /// <param name="siteCollectionId">GUID</param>
        /// <returns></returns>
        public SharePointSiteCollection SiteCollection(Guid siteCollectionId)
        {
            // Setting an ID leaves any earlier URL in place, and SiteCollection(Action) still
            // prefers that URL.
            this.SharePointItem.SiteCollectionId = siteCollectionId;
            return new SharePointSiteCollection(this.SharePointItem);
        }

        /// <summary>
        /// Provides operations at the SPSite level for the GUID specified.
        /// </summary>
        /// <param name="siteCollectionId">GUID</param>
        /// <returns></returns>
        public SharePointSiteCollection SiteCollection(Guid siteCollectionId, SPUserToken userToken)
        {
            this.SharePointItem.SiteCollectionId = siteCollectionId;
            return new SharePointSiteCollection(this.SharePointItem);
        }

        /// <summary>
        /// Provides operations within an elevated action at the SPSite level for the current context site. 
        /// No return value is provided.
        /// </summary>
        /// <param name="action"></param>
        public void SiteCollection(Action<SPSite> action)
        {
            // A URL set earlier takes precedence over an ID; only when neither is set does the
            // action run against the current request's site collection.
            if (!String.IsNullOrEmpty(this.SharePointItem.SiteCollectionUrl))
            {
                SiteCollection(this.SharePointItem.SiteCollectionUrl, action);
                return;
            }
            else if (this.SharePointItem.SiteCollectionId != Guid.Empty)
            {
                SiteCollection(this.SharePointItem.SiteCollectionId, action);
                return;
            }

            Action method = null;
            if (method == null)
            {
                method = delegate
                {
                    // A fresh SPSite is opened from the context site's ID, so it can be disposed
                    // here without disposing the request's own SPSite.
                    using (SPSite site = new SPSite(SPControl.GetContextSite(HttpContext.Current).ID))
                    {
                        action(site);
                    };
                };
            }
            this.Execute(method);
        }

        /// <summary>
        /// Provides operations within an elevated action at the SPSite level for the GUID specified. 
        /// No return value is provided.
        /// </summary>
        /// <param name="siteCollectionId">Id</param>
        public void SiteCollection(Guid siteCollectionId, Action<SPSite> action)
        {
            Execute(delegate
            {
                // The site is disposed when action returns, so action must not keep the SPSite or
                // anything opened from it.
                using (SPSite site = new SPSite(siteCollectionId))
                {
                    action(site);
                };
            });
        }

        /// <summary>
        /// Provides operations within an elevated action at the SPSite level for the URL specified. 
        /// No return value is provided.
        /// </summary>
        /// <param name="siteCollectionUrl">URL</param>
        /// <returns></returns>
        public void SiteCollection(string siteCollectionUrl, Action<SPSite> action)
        {
            Execute(delegate
            {
                using (SPSite site = new SPSite(siteCollectionUrl))
                {
                    action(site);
                };
            });
        }
    }
}
