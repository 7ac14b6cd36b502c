/*
 * Entry point for reaching SharePoint lists in one site. Its constructors create a
 * SharePointSiteCollection over the current SharePointItem. Fluent overloads record a list name or
 * id on that item and wrap it in a SharePointList. Callback overloads hand the callback the list,
 * and optionally the web and site, that the site collection opens.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint;
using SlamCms.SharePoint.Core.Extensions;

namespace SlamCms.SharePoint.Core
{
    public class SharePointSite : SharePointAction<SharePointSite>
    {
        private SharePointSiteCollection _siteCollection;

        /// <summary>
        /// SharePointItem is read here before any assignment in this class, so whatever the base
        /// class has set at this point is what the site collection receives.
        /// </summary>
        public SharePointSite()
        {
            _siteCollection = new SharePointSiteCollection(SharePointItem);
        }

        public SharePointSite(SharePointItem baseItem)
        {
            SharePointItem = baseItem;
            _siteCollection = new SharePointSiteCollection(SharePointItem);
        }

        /// <summary>
        /// This changes the shared SharePointItem instead of a copy, so the list name stays on it
        /// for later calls that use the same item.
        /// </summary>
        public SharePointList List(string listName)
        {
            SharePointItem.ListName = listName;
            return new SharePointList(SharePointItem);
        }

        public SharePointList List(Guid listId)
        {
            SharePointItem.ListId = listId;
            return new SharePointList(SharePointItem);
        }

        /// <summary>
        /// TryGetList returns null when the web has no list with this name, so the callback must
        /// handle a null list.
        /// </summary>
        public void List(string listName, Action<SPList> action)
        {
            _siteCollection.Site(s =>
            {
                action.Invoke(s.Lists.TryGetList(listName));
            });
        }

        public void List(string listName, Action<SPList, SPWeb> action)
        {
            _siteCollection.Site(s =>
            {
                action.Invoke(s.Lists.TryGetList(listName), s);
            });
        }

        public void List(string listName, Action<SPList, SPWeb, SPSite> action)
        {
            _siteCollection.Site((s, sc) =>
            {
                action.Invoke(s.Lists.TryGetList(listName), s, sc);
            });
        }

        /// <summary>
        /// Lookup by Guid uses GetList instead of TryGetList, so a missing list does not reach the
        /// callback as null.
        /// </summary>
        public void List(Guid listId, Action<SPList> action)
        {
            _siteCollection.Site(s =>
            {
                action.Invoke(s.Lists.GetList(listId, true));
            });
        }

        public void List(Guid listId, Action<SPList, SPWeb> action)
        {
            _siteCollection.Site(s =>
            {
                action.Invoke(s.Lists.GetList(listId, true), s);
            });
        }

        public void List(Guid listId, Action<SPList, SPWeb, SPSite> action)
        {
            _siteCollection.Site((s, sc) =>
            {
                action.Invoke(s.Lists.GetList(listId, true), s, sc);
            });
        }

    }
}
