/*
 * Holds SQL text templates for the ContentItemTag table that links content items to tags. Each
 * template has positional placeholders, {0} for the content item ID and {1} for the tag ID, which
 * the caller must fill before running it.
 */
using System.Linq;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using Slam.Data;
using SlamCms.Configuration;

namespace SlamCms.SharePoint.Data
{
    public static class Queries
    {

        public static class TagField
        {
            public static string ClearContentItemTags
            {
                get
                {
                    return @"delete from ContentItemTag where ContentItemId = '{0}'";
                }
            }

            public static string GetContentItemTags
            {
                get 
                {
                    return @"select ContentItemId, TagId from ContentItemTag where ContentItemId = '{0}'";
                }
            }

            public static string InsertContentItem
            {
                get
                {
                    // The pair is inserted only when that content item and tag are not already
                    // linked, so running it twice with the same IDs adds no duplicate row.
                    return @"begin
								if not exists(select 1 from ContentItemTag where ContentItemID = '{0}' and TagID = '{1}')
								insert into ContentItemTag 
								select '{0}', '{1}'
							end";
                }
            }
        }
    }
}
