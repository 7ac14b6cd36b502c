/*
 * Carries the data for the admin bar view: user name, admin URL, logo and preview flags, plus an
 * optional ContentItemInfo with the current item's draft, expiration and permission state and
 * extra menu entries keyed by string.
 */
using System.Collections.Generic;
using SlamCms.Web;

namespace SlamCms.Areas.Admin.Models
{
    public class BarIndexViewModel
    {
        public bool ShowLogo { get; set; }
        public string UserName { get; set; }
        public string AdminUrl { get; set; }
        public bool PreviewMode { get; set; }

        public ContentItemInfo ContentItem { get; set; }
        public bool HasContentItem()
        {
            // Views can call this before reading ContentItem, which stays null when no item is
            // set.
            return ContentItem != null;
        }
    }

    public class ContentItemInfo
    {
        public ContentItemInfo()
        {
           // Starting with an empty dictionary lets callers add menu items without a null check.
           MenuItems = new Dictionary<string, AdministrationBarMenuItem>(); 
        }
        public string ContentItemId { get; set; }
        public bool IsDraft { get; set; }
        public bool CanEdit { get; set; }
        public string EditUrl { get; set; }
        public bool CanPublish { get; set; }
        public string PublishUrl { get; set; }
        public bool ShowExpirationBox { get; set; }
        public bool CanVerify { get; set; }
        public bool CanRetire { get; set; }
        public string ExpirationMessage { get; set; }
        public System.DateTime ExpirationDate { get; set; }
        public bool Expired { get; set; }
        public IDictionary<string, AdministrationBarMenuItem> MenuItems { get; set; }
    }
}
