/*
 * Stamps an expiration date on a content item when it is created or saved. With elevated
 * privileges, it finds the list and item from the form URL and the SLAM ID. If the item's content
 * type defines an expiration period, it updates the ContentItem table directly.
 */
using Microsoft.SharePoint;
using System;
using Slam.FieldTypes;
using Slam.SharePoint;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.Core.Extensions;

namespace SlamCms.SharePoint.FieldTypes
{
    [SlamFieldAction(DisplayName = "SetContentItemExpiration", Synchronous = true, ActionType = SlamFieldActionType.New | SlamFieldActionType.Save)]
    public class SetContentItemExpirationAction : ISlamFieldAction
    {
        /// <summary>
        /// Sets Content Item Expiration Date
        /// </summary>
        /// <param name="context"></param>
        public void Run(SlamFieldActionContext context)
        {
            SlamCmsContext.SharePoint.WithElevatedPrivileges().SiteCollection(context.FormUrl).Site((s,sc)=>
            {
                var list = s.GetListFromUrl(context.FormUrl);

                if(!context.SlamId.IsNullOrEmpty())
                {
                    var item = list.GetItemBySlamId(context.SlamId);

                    if(item != null)
                    {
                        var contentType = item.GetSlamCmsContentType();

                        if(contentType != null && contentType.ExpirationPeriod != null)
                        {
                            //if there is a expiration period set it
                            SlamCmsContext.Data.Database.ExecuteNonQuery(
                                ("update ContentItem\r\n" +
                                "\t\t\t\t\t\t\t\t\t\t\t\t\t\tset ExpirationDate = case when VerifiedDate is null then DATEADD(day,{0},CreatedDate) else DATEADD(day,{0},VerifiedDate) end\r\n" +
                                "\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere ExpirationDate is null and PrimaryContentItemID = '{1}'").F(contentType.ExpirationPeriod.Value,context.SlamId.Replace("-p","").Replace("'","''")));
                        }
                    }
                }
            });
        }
    }
}
