/*
 * Two plain data holders describe a feature attached to a tag on the server side. Both carry a
 * string ID, a title, a level and a FeatureType.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;

namespace SlamCms.SharePoint.Tagging.Services
{
    /// <summary>
    /// servers side data structure objects
    /// </summary>
    public class FeatureOnTagValue
    { 
        public string Id { get; set; }
        public string Title { get; set; }
        public string FeatureLevel { get; set; }
        public FeatureType Type { get; set; } 
    }

    public class FeatureTagItem
    {
        public string Id { get; set; }
        /// <summary>
        /// Appears to be the item's numeric ID within its list, alongside the string Id.
        /// </summary>
        public int ListRelativeId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The level is numeric here, while FeatureOnTagValue stores it as a string.
        /// </summary>
        public int FeatureLevel { get; set; }
        public bool Editable { get; set; }
        public string TagCategory { get; set; }
        public FeatureType Type { get; set; } 
    }

}
