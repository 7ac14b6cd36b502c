/*
 * Finds one list item by SLAM id, by list-relative integer id or by unique Guid, or adds a new
 * item, and passes it to a caller's callback. Each method first records its key on the shared
 * SharePointItem. It then asks a SharePointSite, built on that same SharePointItem, to open the
 * list, so settings made through the fluent setters reach the site layer. The list is chosen by
 * ListName when that is set, otherwise by ListId; when neither is set, the callback is never
 * called.
 */
using System;
using Microsoft.SharePoint;
using Slam.SharePoint;

namespace SlamCms.SharePoint.Core
{
    public class SharePointList : SharePointAction<SharePointList>
    {
        /// <summary>
        /// Built from the same SharePointItem instance as this object, so both read a single set of
        /// settings.
        /// </summary>
        private SharePointSite _site;

        public SharePointList()
        {
            _site = new SharePointSite(SharePointItem);
        }

        public SharePointList(SharePointItem baseItem)
        {
            // Replaces the item made by the base constructor, so an existing set of settings such
            // as list name, list id or elevation is reused.
            SharePointItem = baseItem;
            _site = new SharePointSite(SharePointItem);
        }

        public void Item(string slamId, Action<SPListItem> action)
        {
            SharePointItem.SlamId = slamId;
            // ListName takes precedence: when it is non-empty, ListId is ignored even if it is
            // also set.
            if (!string.IsNullOrEmpty(SharePointItem.ListName))
            {
                _site.List(SharePointItem.ListName, (l) =>
                {
                    action(l.GetItemBySlamId(SharePointItem.SlamId));
                });
            }
            else
            {
                // Guid.Empty counts as unset; in that case nothing runs and action is not invoked.
                if (SharePointItem.ListId != Guid.Empty)
                {
                    _site.List(SharePointItem.ListId, l =>
                    {
                        action(l.GetItemBySlamId(SharePointItem.SlamId));
                    });
                }
            }
        }

        public void Item(int listRelativeId, Action<SPListItem> action)
        {
            // For example, a value of 5 fetches the item whose ID is 5 in the chosen list through
            // GetItemById.
            SharePointItem.ListRelativeId = listRelativeId;

            if (!string.IsNullOrEmpty(SharePointItem.ListName))
            {
                _site.List(SharePointItem.ListName, (l) =>
                {
                    action(l.GetItemById(SharePointItem.ListRelativeId));
                });
            }
            else
            {
                if (SharePointItem.ListId != Guid.Empty)
                {
                    _site.List(SharePointItem.ListId, l =>
                    {
                        action(l.GetItemById(SharePointItem.ListRelativeId));
                    });
                }
            }
        }

        public void Item(Guid uniqueId, Action<SPListItem> action)
        {
            SharePointItem.ListItemId = uniqueId;

            if (!string.IsNullOrEmpty(SharePointItem.ListName))
            {
                _site.List(SharePointItem.ListName, (l) =>
                {
                    action(l.GetItemByUniqueId(SharePointItem.ListItemId));
                });
            }
            else
            {
                if (SharePointItem.ListId != Guid.Empty)
                {
                    _site.List(SharePointItem.ListId, l =>
                    {
                        action(l.GetItemByUniqueId(SharePointItem.ListItemId));
                    });
                }
            }
        }

        public void NewItem(Action<SPListItem> action)
        {
            if (!string.IsNullOrEmpty(SharePointItem.ListName))
            {
                _site.List(SharePointItem.ListName, (l) =>
                {
                    // AddItem returns a new item that is not yet saved; nothing here calls Update,
                    // so saving it is left to the callback.
                    action(l.AddItem());
                });
            }
            else
            {
                if (SharePointItem.ListId != Guid.Empty)
                {
                    _site.List(SharePointItem.ListId, (l) =>
                    {
                        action(l.AddItem());
                    });
                }
            }
        }

        /// <summary>
        /// Works like the single-argument overload but also passes the opened SPList to the
        /// callback.
        /// </summary>
        public void NewItem(Action<SPListItem, SPList> action)
        {
            if (!string.IsNullOrEmpty(SharePointItem.ListName))
            {
                _site.List(SharePointItem.ListName, (l) =>
                {
                    action(l.AddItem(), l);
                });
            }
            else
            {
                if (SharePointItem.ListId != Guid.Empty)
                {
                    _site.List(SharePointItem.ListId, (l) =>
                    {
                        action(l.AddItem(), l);
                    });
                }
            }
        }
    }
}
