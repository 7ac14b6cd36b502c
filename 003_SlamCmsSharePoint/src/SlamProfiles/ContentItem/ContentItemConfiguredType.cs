/*
 * Adds content-item settings to the base configured type: slug format, front-end URL and allowed
 * characters, item type, table name, and flags for content-item-only and delete prevention. These
 * are plain settable properties with no logic of their own.
 */
namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    using System;

    using Slam.Configuration;

    using Slam.SharePoint;

    using System.Data.Linq.Mapping;

    public class ContentItemConfiguredType : ConfiguredType
    {
        #region Public Properties

        public String SlugFormat { get; set; }

        public String FrontEndUrl { get; set; }

        public Boolean ContentItemOnly { get; set; }

        public String ContentItemType { get; set; }

        public String AllowFrontEndUrlCharacters { get; set; }

        public String TableName { get; set; }

        public Boolean PreventDelete { get; set; }
        #endregion
    }
}
