/*
 * Adds a settable ContentItemName string to the SQL-mapped field settings, so each mapped field
 * can carry the name of a content item.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using System.Web.UI.WebControls;
using SlamCms.Collections;

using Slam.Configuration;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Data;
using System.Data.SqlClient;
using SlamCms.Configuration;
using Slam.SharePoint;
using System.Data.Sql;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    public class ContentItemField : SqlMappedField
    {
        public string ContentItemName { get; set; }
    }
}
