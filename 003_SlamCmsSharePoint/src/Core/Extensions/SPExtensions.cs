using System;
using System.Linq;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.SharePoint;

namespace SlamCms.SharePoint.Core.Extensions
{
    #region SPListItemExtensions

    /// <summary>
    /// Adds extension methods to the SPListItem class.
    /// </summary>
    public static class SPListItemExtensions
    {
        /// <summary>
        /// Gets the SlamCms content type that is associated with the SPListItem.
        /// </summary>
        /// <param name="listItem">The SPListItem.</param>
        /// <returns>A SlamCms.Data.ContentType instance.</returns>
        public static SlamCms.Data.ContentType GetSlamCmsContentType(this SPListItem listItem)
        {
            // The default mapping is used unless the item's site collection has its own mapping
            // entry.
            var cm = Slam.ComponentService.GetInstance<Slam.Configuration.IConfigurationManager>();
            var mapping = cm.DataMapping;

            // A root site has ServerRelativeUrl "/", which trims to an empty string and so falls
            // back to the default mapping. For "/sites/news" the key becomes "sites/news".
            var relativeUrl = listItem.Web.Site.ServerRelativeUrl.TrimStart('/');

            if (!String.IsNullOrEmpty(relativeUrl) && cm.DataMappings.ContainsKey(relativeUrl))
            {
                mapping = cm.DataMappings[relativeUrl];
            }

            var configuredType = listItem.GetSlamConfiguredType();

            // The ContentItemType attribute overrides the configured type name. When it is missing
            // or empty, the type name itself is used.
            string contentTypeName = mapping.GetTypeAttribute(configuredType.Id, configuredType.Name, "ContentItemType");

            if (String.IsNullOrEmpty(contentTypeName))
            {
                contentTypeName = configuredType.Name;
            }

            // Titles are matched without regard to case. Returns null when no content type has a
            // matching title.
            return SlamCmsContext.Data.ContentTypes.Where(ct => ct.Title.Equals(contentTypeName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }


        /// <summary>
        /// Determines whether content approval is enabled on the item's parent list.
        /// </summary>
        /// <param name="listitem">The SPListItem.</param>
        public static bool CheckContentApproval(this SPListItem listitem)
        {
            var value = listitem.ParentList.EnableModeration;

            return value;
        }
    }

    #endregion

    #region SPFileExtensions

    /// <summary>
    /// Adds extension methods to the SPFile class.
    /// </summary>
    public static class SPFileExtensions
    {
        /// <summary>
        /// Determines whether the file is checked out.
        /// </summary>
        /// <param name="file">The SPFile.</param>
        /// <returns>true if the file is checked out; otherwise false.</returns>
        public static bool CheckOutFileStatus (this SPFile file)
        {
            return (file.CheckOutType != SPFile.SPCheckOutType.None);
        }

        /// <summary>
        /// Checks out the file, undoing any existing check out first.
        /// </summary>
        /// <param name="file">The SPFile.</param>
        public static void CheckOutForced (this SPFile file)
        {   
            // An existing checkout, including one held by another user, is discarded first, so any
            // pending edits in it are lost.
            if(file.CheckOutType != SPFile.SPCheckOutType.None)
            file.UndoCheckOut();

            file.CheckOut();
        }


    }
    #endregion

}
