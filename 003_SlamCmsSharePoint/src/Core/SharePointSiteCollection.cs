/*
 * Finds a web inside a site collection and gives it to caller code, either as a SharePointSite
 * wrapper built from the shared SharePointItem or by running a callback. The parameterless Site()
 * uses the ID of the web in the current HTTP context. The callback overloads without a target
 * choose one in this order: a non-empty SiteId on the item, then a non-empty SiteName, otherwise
 * the web returned by OpenWeb on the collection. Every callback runs inside
 * _application.SiteCollection. The SPWeb is disposed by a using block when the callback returns,
 * so callers must not keep it afterwards.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.Core
{
    public class SharePointSiteCollection : SharePointAction<SharePointSiteCollection>
    {
        #region Private Fields
               
        SharePointApplication _application;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the application from whatever SharePointItem holds at this point, whereas the
        /// other constructor assigns baseItem first so the application is built from it.
        /// </summary>
        public SharePointSiteCollection()
        {
            this._application = new SharePointApplication(SharePointItem);
        }

        public SharePointSiteCollection(SharePointItem baseItem)
        {
            this.SharePointItem = baseItem;
            this._application = new SharePointApplication(SharePointItem);
        }

        #endregion


        public SharePointSite Site()
        {
            return Site(SPControl.GetContextWeb(HttpContext.Current).ID);
        }

        public SharePointSite Site(string siteName)
        {
            // Site(string) and Site(Guid) change the shared item, so a later callback overload on
            // this instance targets this name or ID, and the ID wins when both are set.
            SharePointItem.SiteName = siteName;
            return new SharePointSite(SharePointItem);
        }

        public SharePointSite Site(Guid siteId)
        {
            SharePointItem.SiteId = siteId;
            return new SharePointSite(SharePointItem);
        }

        public void Site(Action<SPWeb, SPSite> action)
        {
            if (SharePointItem.SiteId != Guid.Empty)
            {
                Site(SharePointItem.SiteId, action);
                return;
            }

            if (!string.IsNullOrEmpty(SharePointItem.SiteName))
            {
                Site(SharePointItem.SiteName, action);
                return;
            }

            _application.SiteCollection(s =>
            {
                using (SPWeb web = s.OpenWeb())
                {
                    action(web, s);
                }
            });
        }

        public void Site(Action<SPWeb> action)
        {
            if (SharePointItem.SiteId != Guid.Empty)
            {
                Site(SharePointItem.SiteId, action);
                return;
            }

            if (!string.IsNullOrEmpty(SharePointItem.SiteName))
            {
                Site(SharePointItem.SiteName, action);
                return;
            }

            _application.SiteCollection(s =>
            {
                using (SPWeb web = s.OpenWeb())
                {
                    action(web);
                }
            });
        }

        public void Site(string siteName, Action<SPWeb, SPSite> action)
        {
            _application.SiteCollection(s =>
            {
                // AllWebs looks the web up by name within the collection that SiteCollection
                // opened; both web and site are only valid for the duration of the callback.
                using (SPWeb web = s.AllWebs[siteName])
                {
                    action(web, s);
                }
            });
        }

        public void Site(string siteName, Action<SPWeb> action)
        {
            _application.SiteCollection(s =>
            {
                using (SPWeb web = s.AllWebs[siteName])
                {
                    action(web);
                }
            });
        }

        public void Site(Guid siteId, Action<SPWeb, SPSite> action)
        {
            _application.SiteCollection(s =>
            {
                using (SPWeb web = s.AllWebs[siteId])
                {
                    action(web, s);
                }
            });
        }

        public void Site(Guid siteId, Action<SPWeb> action)
        {
            _application.SiteCollection(s =>
            {
                using (SPWeb web = s.AllWebs[siteId])
                {
                    action(web);
                }
            });
        }
    }
}
