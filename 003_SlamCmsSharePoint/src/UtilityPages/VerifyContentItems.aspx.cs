/*
 * Audits whether SharePoint list items carrying a SLAM ID agree with the SLAM content item
 * database, records one result row per item in the ContentItemSyncStatus SQL table, and shows
 * grids built by querying that table. "Verify" clears the table and rescans every list in the
 * current site collection. "Verify and sync" rescans the same way but also republishes missing
 * items, rewrites mismatched list-relative IDs and retires database items no longer found in
 * SharePoint. "Verify previous" and every per-row fix command only rebuild the reports from rows
 * already in the table. The _fix flag and the list of updated items are shared by the scan and the
 * report builders, so InitControls must run before the scan fills that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using Microsoft.SharePoint.Client;
using System.Collections.Specialized;
using System.Web;
using Slam.SharePoint;
using System.Data.SqlTypes;
using System.Reflection;
using Microsoft.SharePoint.Security;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.SlamProfiles.ContentItem;
using SlamCms.Data;
using SlamCms.Common;
using Microsoft.SharePoint.Utilities;

namespace SlamCms.SharePoint.UtilityPages
{
    /// <summary>
    /// Layouts page whose protected control fields are filled by ASP.NET from the markup controls
    /// with matching IDs; every entry point ends in Verify, which redraws all report grids.
    /// </summary>
    public class VerifyContentItems : LayoutsPageBase
    {
        /// <summary>
        /// Used by the existence check, table creation and ClearTable; the other queries in this
        /// class spell the same table name literally.
        /// </summary>
        const string ContentItemSyncStatusTableName = "ContentItemSyncStatus";

        /// <summary>
        /// Each report grid is bound only when its query returns rows, so a grid left from an
        /// earlier binding is emptied by CleanGrids rather than by its report method.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl buttons;
        protected Button btnVerifyPrevious;
        protected Button btnVerify;
        protected Button btnVerifyAndSync;
        protected System.Web.UI.HtmlControls.HtmlGenericControl reports;
        protected Literal ltNotFoundContentItem;
        protected GridView gridContentItemNotFound;
        protected Literal ltListRelativeID;
        protected GridView gridListRelativeID;
        protected GridView gridListRelativeIDUpdated;
        protected GridView gridListID;
        protected GridView gridDuplicateSlamIds;
        protected GridView gridMismatchingStatuses;
        protected Literal ltSharePointNotFound;
        protected GridView gridSharePointNotFound;

        //Used for fix
        List<ContentItemSyncStatusFixedReport> _updatedItemsMismatchingListRelativeID = null;
        /// <summary>
        /// True only during "Verify and sync"; it makes the scan repair items as it finds them and
        /// switches the list-relative ID report to the list of updated items. Each request creates
        /// a new page instance, so the flag starts false and the handlers set it explicitly.
        /// </summary>
        bool _fix = false;

        /// <summary>
        /// Handlers are attached before base.OnInit so that postback click events raised later in
        /// the page life cycle reach them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            btnVerifyPrevious.Click += new EventHandler(btnVerifyPrevious_Click);
            btnVerify.Click += new EventHandler(btnVerify_Click);
            btnVerifyAndSync.Click += new EventHandler(btnVerifyAndSync_Click);
            base.OnInit(e);
        }

        /// <summary>
        /// Row command for an item whose SLAM ID is shared with another sync row. It assigns this
        /// item a new ID, moves its sync row to that ID, and then republishes the other item that
        /// held the old ID so that both can be checked again.
        /// </summary>
        protected void assignNewSlamIdButton_Command(object sender, CommandEventArgs e)
        {
            string editLinkUrl = (string)e.CommandArgument;
            // Stays empty unless another sync row with the same old ID is found, in which case the
            // second block below runs.
            string altEditLinkUrl = "";

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(editLinkUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // The command argument is an edit form link such as
                        // ".../EditForm.aspx?ID=12"; the item ID comes from its ID query
                        // parameter, and int.Parse throws if that parameter is absent or not
                        // numeric.
                        NameValueCollection editLinkQueryParameters = HttpUtility.ParseQueryString(new Uri(editLinkUrl).Query);
                        SPList list = web.GetList(editLinkUrl);
                        if (list != null)
                        {
                            SPListItem item = list.GetItemById(int.Parse(editLinkQueryParameters["ID"]));
                            if (item != null)
                            {
                                var oldSlamId = item["SLAM ID"].ToString();
                                // Must be read before the ID changes: it finds another row that
                                // still has the old ID under a different edit link, for example
                                // the original item that this one was copied from.
                                altEditLinkUrl = SlamCmsContext.Data.Database.ExecuteReader<string>(String.Format("select top 1 EditLink from ContentItemSyncStatus where ContentItemID = '{0}' and EditLink != '{1}'", EscapeSqlValue(oldSlamId), EscapeSqlValue(editLinkUrl))).FirstOrDefault();

                                web.AllowUnsafeUpdates = true;
                                // Clearing the field first, then asking for a unique ID, gives the
                                // item a fresh value instead of the one it already holds.
                                item["SLAM ID"] = null;
                                item["SLAM ID"] = item.GetUniqueId(true, false);
                                // SystemUpdate(false) saves the new ID without creating a new
                                // version or changing the Modified and Editor values.
                                item.SystemUpdate(false);
                                // The sync table is changed by hand so that reports rebuilt from
                                // the table show the new ID without a full rescan; only the row
                                // with this edit link changes, which leaves the other holder of
                                // the old ID untouched.
                                SlamCmsContext.Data.Database.ExecuteNonQuery(String.Format("update ContentItemSyncStatus set ContentItemID = '{1}' where ContentItemID = '{0}' and EditLink = '{2}'", EscapeSqlValue(oldSlamId), EscapeSqlValue(item["SLAM ID"].ToString()), EscapeSqlValue(editLinkUrl)));
                                
                                _fix = false;
                                // Passing true skips the rescan, so the grids come from the sync
                                // table as it was just edited.
                                Verify(fixChanges: true);
                            }
                        }
                    }
                }

                //If there was an alternate content item with same identifier, attempt to fix it too
                if (!String.IsNullOrEmpty(altEditLinkUrl))
                {
                    // Runs inside the same elevated delegate, after the first site and web have
                    // been disposed, and uses the same edit link parsing as the first block.
                    using (SPSite site = new SPSite(altEditLinkUrl))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            NameValueCollection editLinkQueryParameters = HttpUtility.ParseQueryString(new Uri(altEditLinkUrl).Query);
                            SPList list = web.GetList(altEditLinkUrl);
                            if (list != null)
                            {
                                SPListItem item = list.GetItemById(int.Parse(editLinkQueryParameters["ID"]));
                                if (item != null)
                                {
                                    web.AllowUnsafeUpdates = true;
                                    item.SlamUpdate(false, false, false);
                                    
                                    _fix = false;
                                    Verify(fixChanges: true);
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Row command for an item reported as missing from SLAM: it republishes the SharePoint
        /// item, clears the Missing flag on its sync rows, and rebuilds the reports from the table.
        /// </summary>
        protected void fixMissingContentItemButton_Command(object sender, CommandEventArgs e)
        {
            string editLinkUrl = (string)e.CommandArgument;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(editLinkUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        NameValueCollection editLinkQueryParameters = HttpUtility.ParseQueryString(new Uri(editLinkUrl).Query);
                        SPList list = web.GetList(editLinkUrl);
                        if (list != null)
                        {
                            SPListItem item = list.GetItemById(int.Parse(editLinkQueryParameters["ID"]));
                            if (item != null)
                            {
                                web.AllowUnsafeUpdates = true;
                                item.SlamUpdate(false, false, false);
                                // Matches every sync row with this SLAM ID, so duplicate rows that
                                // share it are cleared as well.
                                SlamCmsContext.Data.Database.ExecuteNonQuery(String.Format("update ContentItemSyncStatus set Missing = 0 where ContentItemID = '{0}'", EscapeSqlValue(item["SLAM ID"].ToString())));

                                //Reverify report
                                _fix = false;
                                Verify(fixChanges: true);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Row command for a status mismatch: after republishing, it copies SharePointStatus into
        /// Status on the item's sync rows so the mismatch report no longer lists them.
        /// </summary>
        protected void fixMismatchedStatusButton_Command(object sender, CommandEventArgs e)
        {
            string editLinkUrl = (string)e.CommandArgument;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(editLinkUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        NameValueCollection editLinkQueryParameters = HttpUtility.ParseQueryString(new Uri(editLinkUrl).Query);
                        SPList list = web.GetList(editLinkUrl);
                        if (list != null)
                        {
                            SPListItem item = list.GetItemById(int.Parse(editLinkQueryParameters["ID"]));
                            if (item != null)
                            {
                                web.AllowUnsafeUpdates = true;
                                item.SlamUpdate(false, false, false);
                                SlamCmsContext.Data.Database.ExecuteNonQuery(String.Format("update ContentItemSyncStatus set Status = SharePointStatus where ContentItemID = '{0}'", EscapeSqlValue(item["SLAM ID"].ToString())));

                                //Reverify report
                                _fix = false;
                                Verify(fixChanges: true);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Handles a database item with no SharePoint counterpart; the argument is a primary
        /// content item ID and no SharePoint object is opened, so no elevation is needed.
        /// </summary>
        protected void fixMissingSharePointItemButton_Command(object sender, CommandEventArgs e)
        {
            string primaryContentItemID = (string)e.CommandArgument;
            // Every "-p" is removed before matching PrimaryContentItemID; for example "AB12-p"
            // becomes "AB12". Matching rows are set to status ID 6, which the not-found report
            // excludes, so after the rebuild the row drops out of that report.
            SlamCmsContext.Data.Database.ExecuteNonQuery(String.Format(@"update ContentItem set StatusID = 6 where PrimaryContentItemID = '{0}'", EscapeSqlValue(primaryContentItemID.Replace("-p", ""))));

            //Reverify report
            _fix = false;
            Verify(fixChanges: true);
        }

        /// <summary>
        /// Writes the SharePoint item ID into SLAM's ListRelativeID for this item, then clears the
        /// mismatch flag in the sync table so the rebuilt report leaves the item out.
        /// </summary>
        protected void fixMismatchListRelativeIdButton_Command(object sender, CommandEventArgs e)
        {
            string editLinkUrl = (string)e.CommandArgument;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(editLinkUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        NameValueCollection editLinkQueryParameters = HttpUtility.ParseQueryString(new Uri(editLinkUrl).Query);
                        SPList list = web.GetList(editLinkUrl);
                        if(list != null)
                        {
                            SPListItem item = list.GetItemById(int.Parse(editLinkQueryParameters["ID"]));
                            if (item != null)
                            {
                                UpdateListRelativeID(item);
                                SlamCmsContext.Data.Database.ExecuteNonQuery(String.Format("update ContentItemSyncStatus set ListRelativeIDMismatch = 0 where ContentItemID = '{0}'", EscapeSqlValue(item["SLAM ID"].ToString())));

                                //Reverify report
                                _fix = false;
                                Verify(fixChanges: true);
                            }
                        }
                    }
                 }
            });
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the reports from the rows already in the sync table without scanning
        /// SharePoint.
        /// </summary>
        private void btnVerifyPrevious_Click(object sender, EventArgs e)
        {
            _fix = false;
            Verify(fixChanges: true);
        }

        /// <summary>
        /// Full rescan that records problems without changing SharePoint or SLAM.
        /// </summary>
        private void btnVerify_Click(object sender, EventArgs e)
        {
            _fix = false;
            Verify(fixChanges: false);
        }

        /// <summary>
        /// Full rescan with _fix set, so the scan repairs what it finds and the list-relative ID
        /// grid shows the items it updated.
        /// </summary>
        private void btnVerifyAndSync_Click(object sender, EventArgs e)
        {
            _fix = true;
            Verify(fixChanges: false);
        }

        /// <summary>
        /// Binding a null source empties a grid; this is needed because each report method skips
        /// binding when its query returns no rows.
        /// </summary>
        private void CleanGrids()
        {
            gridContentItemNotFound.DataSource = null;
            gridContentItemNotFound.DataBind();

            gridDuplicateSlamIds.DataSource = null;
            gridDuplicateSlamIds.DataBind();

            gridListID.DataSource = null;
            gridListID.DataBind();

            gridListRelativeID.DataSource = null;
            gridListRelativeID.DataBind();

            gridSharePointNotFound.DataSource = null;
            gridSharePointNotFound.DataBind();

            gridMismatchingStatuses.DataSource = null;
            gridMismatchingStatuses.DataBind();
        }

        /// <summary>
        /// Must precede the scan because in sync mode it creates the list that the scan adds fixed
        /// items to and that BuildListRelativeIDReport reads.
        /// </summary>
        private void InitControls()
        {
            CleanGrids();

            reports.Visible = true;

            if (_fix)
            {
                ltNotFoundContentItem.Text = "Updated ";
                ltListRelativeID.Text = "Updated ";
                ltSharePointNotFound.Text = "Updated ";
                // A new list for each run, so the updated-items grid shows only the items changed
                // during this request.
                _updatedItemsMismatchingListRelativeID = new List<ContentItemSyncStatusFixedReport>();
                gridListRelativeIDUpdated.Visible = true;
            }
            else
            {
                gridListRelativeID.Visible = true;
            }
        }

        /// <summary>
        /// When fixChanges is true, the table is neither cleared nor refilled and the reports
        /// reflect the last scan plus any single-row fixes. The table check comes first because the
        /// clear, insert and report queries all need the table to exist.
        /// </summary>
        private void Verify(bool fixChanges)
        {
            InitControls();

            //Check Sync table
            VerifyContentItemSyncStatusTable();

            //Verify Buildind
            if (!fixChanges)
            {
                // Clearing before the scan means the table afterwards holds only rows from this
                // scan, which the sync-mode status update depends on.
                ClearTable();
                VerifySharePointContentItems();
            }

            //Generate reports
            BuildReports();
        }

        /// <summary>
        /// Each builder queries the sync table or the content item tables on its own; none depends
        /// on another's result, only on the table and the _fix flag.
        /// </summary>
        private void BuildReports()
        {
            BuildContentItemNotFoundReport();
            BuildListRelativeIDReport();
            BuldListIDReport();
            BuildSharePointNotFoundReport();
            BuildDuplicateSlamIdsReport();
            BuildMismatchingStatusesReport();
        }

        /// <summary>
        /// Lists SLAM content items in the current site collection that are not in status 6 and
        /// have no row in the sync table, meaning the last scan found no SharePoint item for them.
        /// </summary>
        private void BuildSharePointNotFoundReport()
        {
            // The temp table holds the distinct sync IDs with "-p" removed, so "AB12-p" and "AB12"
            // count as one key, matching PrimaryContentItemID. The edit link is put together from
            // the request's scheme, host and port, the site collection URL, the site URL, the list
            // edit form and the list-relative ID.
            string query = String.Format(@"
			begin
				create table #SyncedContentItemIDs
				(
				ContentItemID varchar(25) primary key
				)
				insert into #SyncedContentItemIDs
				select distinct replace(ss.ContentItemID, '-p', '') ContentItemID
				from ContentItemSyncStatus ss
 
				  select ci.ContentItemID, ci.ReferenceTitle Title, st.Name Status, st.Name SharePointStatus, ('{1}' + sc.ServerRelativeUrl + s.Url + l.EditFormUrl + '?ID=' + CAST(ci.ListRelativeID as varchar)) as EditLink  
			 from ContentItem ci
			 join SLAM.List l on l.ListID = ci.ListID
             join Status st on st.StatusID = ci.StatusID 
			 join Slam.Site s on l.SiteID = s.SiteID
			 join SLAM.SiteCollection sc on s.SiteCollectionID = sc.SiteCollectionID
			 where sc.SiteCollectionID = '{0}' and ci.StatusID != 6 and NOT EXISTS(select * from #SyncedContentItemIDs ss where ci.PrimaryContentItemID = ss.ContentItemID)
				drop table #SyncedContentItemIDs
			end", (SPContext.Current.Site.ID).ToString(), EscapeSqlValue(this.Request.Url.GetLeftPart(UriPartial.Authority)));

            // The site collection ID is inserted as a GUID string, and the authority is the
            // scheme, host and port of the current request.
            var element = SlamCmsContext.Data.Database.ExecuteReader<ContentItemSyncStatusReport>(query);
            if (element.Count() > 0)
            {
                gridSharePointNotFound.DataSource = element;
                gridSharePointNotFound.DataBind();
            }
        }

        /// <summary>
        /// Lists scanned items whose SLAM record points at a different list, leaving out retired
        /// rows and rows with an empty status.
        /// </summary>
        private void BuldListIDReport()
        {
            string query = @"select ContentItemID,Title,Status,SharePointStatus,EditLink from ContentItemSyncStatus
							 where ListIDMismatch = 1 and Status != 'Retired' and Status != ''";
            var element = SlamCmsContext.Data.Database.ExecuteReader<ContentItemSyncStatusReport>(query);
            if (element.Count() > 0)
            {
                gridListID.DataSource = element;
                gridListID.DataBind();
            }
        }

        /// <summary>
        /// In sync mode the grid shows items the scan has already corrected; otherwise it shows the
        /// mismatched rows from the table.
        /// </summary>
        private void BuildListRelativeIDReport()
        {
            if (_fix)
            {
                // The list is empty when nothing was updated, or when the run came from "Verify
                // previous" or a row command, which set _fix to false.
                if (_updatedItemsMismatchingListRelativeID.Count > 0)
                {
                    gridListRelativeIDUpdated.DataSource = _updatedItemsMismatchingListRelativeID;
                    gridListRelativeIDUpdated.DataBind();
                }

            }
            else
            {
                // IDs that appear on more than one sync row are left out here because the
                // duplicate report lists them.
                string query = @"select ContentItemID,Title,Status,SharePointStatus,EditLink
								from ContentItemSyncStatus
								where ListRelativeIDMismatch = 1 and Status != 'Retired' and Status != '' and ContentItemID not in
								(
								select	ContentItemID
								from	ContentItemSyncStatus
								group by ContentItemID
								having COUNT(*) > 1)";
                var element = SlamCmsContext.Data.Database.ExecuteReader<ContentItemSyncStatusReport>(query);
                if (element.Count() > 0)
                {
                    gridListRelativeID.DataSource = element;
                    gridListRelativeID.DataBind();
                }
            }

        }

        /// <summary>
        /// Lists items whose SLAM ID has no published or retired content item in SLAM, excluding
        /// retired rows and rows with an empty status.
        /// </summary>
        private void BuildContentItemNotFoundReport()
        {
            string query = @"select ContentItemID,Title,Status,SharePointStatus,EditLink from ContentItemSyncStatus
							 where Missing = 1 and (Title is not null or Title != '') and Status != 'Retired' and Status != ''";
            var element = SlamCmsContext.Data.Database.ExecuteReader<ContentItemSyncStatusReport>(query);
            if (element.Count() > 0)
            {
                gridContentItemNotFound.DataSource = element;
                gridContentItemNotFound.DataBind();
            }
        }

        /// <summary>
        /// Returns every sync row whose ContentItemID occurs two or more times, sorted so that rows
        /// sharing an ID sit next to each other in the grid.
        /// </summary>
        private void BuildDuplicateSlamIdsReport()
        {
            string query = @"select * from ContentItemSyncStatus ciss,
							(
							select	ContentItemID
							from	ContentItemSyncStatus
							group by ContentItemID
							having COUNT(*) > 1) a
							where	ciss.ContentItemID = a.ContentItemID
							order by ciss.ContentItemID";
            var element = SlamCmsContext.Data.Database.ExecuteReader<ContentItemSyncStatusReport>(query);
            if (element.Count() > 0)
            {
                gridDuplicateSlamIds.DataSource = element;
                gridDuplicateSlamIds.DataBind();
            }

        }

        /// <summary>
        /// Compares the SLAM status with the SharePoint publishing status recorded for each scanned
        /// item. For items missing from SLAM, the scan copied one value into the other, so they
        /// never appear here.
        /// </summary>
        private void BuildMismatchingStatusesReport()
        {
            string query = @"select ContentItemID,Title,Status,SharePointStatus,EditLink from ContentItemSyncStatus
							 where Status != SharePointStatus";
            var element = SlamCmsContext.Data.Database.ExecuteReader<ContentItemSyncStatusReport>(query);

            if (element.Count() > 0)
            {
                gridMismatchingStatuses.DataSource = element;
                gridMismatchingStatuses.DataBind();
            }
        }

        /// <summary>
        /// Walks every web and list in the current site collection, classifies each item or folder
        /// that has a SLAM ID, inserts one sync row for it, and in sync mode repairs as it goes.
        /// </summary>
        private void VerifySharePointContentItems()
        {
            foreach (SPWeb web in SPContext.Current.Site.AllWebs)
            {
                foreach (SPList list in web.Lists)
                {
                    // Only lists with the SLAM ID field, versioning and content approval enabled,
                    // and at least one item are checked; all other lists produce no rows.
                    if (list.Fields.ContainsFieldWithStaticName("SLAM_x0020_ID") && list.EnableVersioning && list.EnableModeration && list.ItemCount > 0)
                    {
                        // The IDs are used only to limit the SLAM queries, and "-p" is removed
                        // from them first, so "AB12-p" is queried as "AB12".
                        var itemsInList = list.Items.Cast<SPListItem>().Where(i => !Convert.ToString(i["SLAM ID"]).IsNullOrEmpty()).Select(i => Convert.ToString(i["SLAM ID"]).Replace("-p", "")).ToArray();
                        if (list.BaseTemplate == SPListTemplateType.DocumentLibrary || list.BaseTemplate == SPListTemplateType.PictureLibrary) //match list folders
                        {
                            // Folders in document and picture libraries are read from list.Folders
                            // and added so that their SLAM IDs are in the same queries.
                            itemsInList = itemsInList.Concat(list.Folders.Cast<SPListItem>().Where(i => !Convert.ToString(i["SLAM ID"]).IsNullOrEmpty()).Select(i => Convert.ToString(i["SLAM ID"]).Replace("-p", "")).ToArray()).ToArray();
                        }

                        //Get ContentItems from Slam
                        var contentitemsInSlam = SlamCmsContext.Data.CreateQuery().FilterContentItemId(itemsInList).FilterStatus(SlamCms.Data.FilterStatus.PublishedWithPending).Cache(SlamCms.Data.QueryCacheBehavior.OutputCacheByWeb).Get().ToList();
                        // A second query for retired items is added to the published ones, so a
                        // retired SLAM item still counts as found and is not reported missing.
                        contentitemsInSlam = contentitemsInSlam.Concat(SlamCmsContext.Data.CreateQuery().FilterContentItemId(itemsInList).FilterStatus(SlamCms.Data.FilterStatus.RetiredWithPending).Cache(SlamCms.Data.QueryCacheBehavior.OutputCacheByWeb).Get().ToList()).ToList();

                        //Get ContentId from SharePoint and check if there is a corresponding ContentItem in Slam
                        foreach (SPListItem item in list.Items)
                        {
                            // Items with an empty or null SLAM ID are skipped entirely and get no
                            // sync row.
                            if (!Convert.ToString(item["SLAM ID"]).IsNullOrEmpty())
                            {
                                ContentItemSyncStatus itemStatus;
                                // Matching compares the item's full SLAM ID value with the content
                                // item ID returned by SLAM.
                                SlamCms.Data.ContentItem foundSlamContentItem = contentitemsInSlam.Where(o => o.ContentItemId.Equals(Convert.ToString(item["SLAM ID"]))).FirstOrDefault();
                                // Exactly one flag is set per item, checked in order: missing,
                                // then wrong list, then wrong list-relative ID. An item in the
                                // wrong list is therefore never checked for its list-relative ID.
                                if (foundSlamContentItem == null)
                                {
                                    itemStatus = new ContentItemSyncStatus(Missing: true, ListIDMismatch: false, ListRelativeIDMismatch: false);

                                    //If 'fix' is set then republish the ContentItem
                                    if (_fix)
                                    {
                                        // Items whose approval was rejected are still reported as
                                        // missing but are not republished.
                                        if (item.ModerationInformation.Status != SPModerationStatusType.Denied)
                                        {
                                            item.SlamUpdate(false, false, false);
                                        }
                                    }

                                }
                                else
                                {
                                    //Check ListID
                                    if (!foundSlamContentItem.ListId.Equals(list.ID))
                                    {
                                        itemStatus = new ContentItemSyncStatus(Missing: false, ListIDMismatch: true, ListRelativeIDMismatch: false);
                                    }
                                    else
                                    {
                                        //Check ListRelativeID
                                        if (!foundSlamContentItem.ListRelativeId.Equals(item.ID))
                                        {
                                            itemStatus = new ContentItemSyncStatus(Missing: false, ListIDMismatch: false, ListRelativeIDMismatch: true);

                                            //If 'fix' is set then fix ListRelativeID
                                            if (_fix)
                                            {
                                                // EditLink holds the link built from SLAM's old
                                                // list-relative ID and NewEditLink the one built
                                                // from the item's real ID; for example, SLAM 7 and
                                                // item 12 give "?ID=7" and "?ID=12".
                                                ContentItemSyncStatusFixedReport fixedItem = new ContentItemSyncStatusFixedReport
                                                {
                                                    ContentItemID = Convert.ToString(item["SLAM ID"]),
                                                    Title = item.Title,
                                                    EditLink = web.Url.TrimEnd('/') + "/" + list.Forms[PAGETYPE.PAGE_EDITFORM].Url + "?ID=" + foundSlamContentItem.ListRelativeId,
                                                    NewEditLink = web.Url.TrimEnd('/') + "/" + list.Forms[PAGETYPE.PAGE_EDITFORM].Url + "?ID=" + item.ID
                                                };
                                                _updatedItemsMismatchingListRelativeID.Add(fixedItem);
                                                // The sync row inserted below keeps
                                                // ListRelativeIDMismatch true, because the flag was
                                                // set before this update.
                                                UpdateListRelativeID(item);
                                            }
                                        }
                                        else
                                        {
                                            itemStatus = new ContentItemSyncStatus(Missing: false, ListIDMismatch: false, ListRelativeIDMismatch: false);
                                        }
                                    }
                                }

                                // Without a publishing status field, SharePointStatus keeps
                                // whatever value the ContentItemSyncStatus constructor gave it.
                                if (item.Fields.ContainsFieldWithStaticName("Publishing_x0020_Status"))
                                {
                                    itemStatus.SharePointStatus = item.GetPublishingStatus();
                                }

                                // For missing items both status columns get the SharePoint value,
                                // so the mismatch report does not also list them.
                                if (foundSlamContentItem != null)
                                {
                                    itemStatus.Status = foundSlamContentItem.Status.Name;
                                }
                                else
                                {
                                    itemStatus.Status = itemStatus.SharePointStatus;
                                }

                                itemStatus.ContentItemID = (item["SLAM ID"]).ToString();
                                itemStatus.Title = item.Title;
                                // The web URL loses any trailing slash before "/" is added, so a
                                // URL ending in "/news/" and one ending in "/news" both give
                                // ".../news/" followed by the edit form path.
                                itemStatus.EditLink = web.Url.TrimEnd('/') + "/" + list.Forms[PAGETYPE.PAGE_EDITFORM].Url + "?ID=" + item.ID;

                                // One insert per item, so a SLAM ID found on several items
                                // produces several rows, which the duplicate report then shows.
                                ContentItemSyncStatusTableInsert(itemStatus);
                            }
                        }

                        //Folders
                        if (list.BaseTemplate == SPListTemplateType.DocumentLibrary || list.BaseTemplate == SPListTemplateType.PictureLibrary)
                        {
                            // Repeats the item checks for folders of document and picture
                            // libraries, classifying, repairing and inserting rows in the same
                            // way.
                            foreach (SPListItem item in list.Folders)
                            {
                                if (!Convert.ToString(item["SLAM ID"]).IsNullOrEmpty())
                                {
                                    ContentItemSyncStatus itemStatus;
                                    SlamCms.Data.ContentItem foundSlamContentItem = contentitemsInSlam.Where(o => o.ContentItemId.Equals(Convert.ToString(item["SLAM ID"]))).FirstOrDefault();
                                    if (foundSlamContentItem == null)
                                    {
                                        itemStatus = new ContentItemSyncStatus(Missing: true, ListIDMismatch: false, ListRelativeIDMismatch: false);

                                        //If 'fix' is set then republish the ContentItem
                                        if (_fix)
                                        {
                                            if (item.ModerationInformation.Status != SPModerationStatusType.Denied)
                                            {
                                                item.SlamUpdate(false, false, false);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        //Check ListID
                                        if (!foundSlamContentItem.ListId.Equals(list.ID))
                                        {
                                            itemStatus = new ContentItemSyncStatus(Missing: false, ListIDMismatch: true, ListRelativeIDMismatch: false);
                                        }
                                        else
                                        {
                                            //Check ListRelativeID
                                            if (!foundSlamContentItem.ListRelativeId.Equals(item.ID))
                                            {
                                                itemStatus = new ContentItemSyncStatus(Missing: false, ListIDMismatch: false, ListRelativeIDMismatch: true);

                                                //If 'fix' is set then fix ListRelativeID
                                                if (_fix)
                                                {
                                                    ContentItemSyncStatusFixedReport fixedItem = new ContentItemSyncStatusFixedReport
                                                    {
                                                        ContentItemID = Convert.ToString(item["SLAM ID"]),
                                                        Title = item.Title,
                                                        EditLink = web.Url.TrimEnd('/') + "/" + list.Forms[PAGETYPE.PAGE_EDITFORM].Url + "?ID=" + foundSlamContentItem.ListRelativeId,
                                                        NewEditLink = web.Url.TrimEnd('/') + "/" + list.Forms[PAGETYPE.PAGE_EDITFORM].Url + "?ID=" + item.ID
                                                    };
                                                    _updatedItemsMismatchingListRelativeID.Add(fixedItem);
                                                    UpdateListRelativeID(item);
                                                }
                                            }
                                            else
                                            {
                                                itemStatus = new ContentItemSyncStatus(Missing: false, ListIDMismatch: false, ListRelativeIDMismatch: false);
                                            }
                                        }
                                    }

                                    if (item.Fields.ContainsFieldWithStaticName("Publishing_x0020_Status"))
                                    {
                                        itemStatus.SharePointStatus = item.GetPublishingStatus();
                                    }

                                    if (foundSlamContentItem != null)
                                    {
                                        itemStatus.Status = foundSlamContentItem.Status.Name;
                                    }
                                    else
                                    {
                                        itemStatus.Status = itemStatus.SharePointStatus;
                                    }

                                    itemStatus.ContentItemID = (item["SLAM ID"]).ToString();
                                    itemStatus.Title = item.Title;
                                    itemStatus.EditLink = web.Url.TrimEnd('/') + "/" + list.Forms[PAGETYPE.PAGE_EDITFORM].Url + "?ID=" + item.ID;

                                    ContentItemSyncStatusTableInsert(itemStatus);
                                }
                            }
                        }
                    }


                }
                // Webs from AllWebs are disposed here, after all of their lists have been
                // processed.
                web.Dispose();
            }

            //If fix update SharePointNotFoundItems
            if (_fix)
            {
                // This runs after the whole site collection has been written to the sync table.
                // The update marks every ContentItem with no sync row as status 6, so it must only
                // follow a complete scan. It is limited to records of this site collection.
                UpdateSharePointNotFoundItems();
            }
        }

        /// <summary>
        /// Sets ListRelativeID on every ContentItem row whose primary ID equals the item's SLAM ID
        /// with "-p" removed. The item ID is an integer and is inserted without quotes.
        /// </summary>
        private void UpdateListRelativeID(SPListItem item)
        {
            string updateContentItemListRelativeID = String.Format(@"UPDATE [dbo].[ContentItem]
													  SET ListRelativeID = {0}
													   WHERE PrimaryContentItemID = '{1}'", item.ID, EscapeSqlValue((item["SLAM ID"]).ToString().Replace("-p", "")));

            SlamCmsContext.Data.Database.ExecuteNonQuery(updateContentItemListRelativeID);
        }

        /// <summary>
        /// Gives status 6 to every content item in lists of the current site collection whose
        /// primary ID has no row in the sync table; the site collection ID is passed as a query
        /// parameter.
        /// </summary>
        private void UpdateSharePointNotFoundItems()
        {
            string fixSharePointNotFoundQuery = @"UPDATE [dbo].[ContentItem] 
									SET StatusID = 6
									WHERE NOT EXISTS(select * from ContentItemSyncStatus ss where [dbo].[ContentItem].PrimaryContentItemID = replace(ss.ContentItemID, '-p', ''))
									AND [dbo].[ContentItem].ListID IN (select l.ListID from SLAM.List l join Slam.Site s on l.SiteID = s.SiteID where s.SiteCollectionID = @siteCollectionId)";
            SlamCmsContext.Data.Database.ExecuteNonQuery(fixSharePointNotFoundQuery, new { siteCollectionId = SPContext.Current.Site.ID.ToString() });
        }

        /// <summary>
        /// Creates the sync table when no table of that name exists; an existing table is used as
        /// it is, without checking its columns.
        /// </summary>
        private void VerifyContentItemSyncStatusTable()
        {
            string tableExistQuery = String.Format(@"IF (not exists (select 1 from information_schema.tables where table_name = '{0}')) 
									BEGIN
										select CAST(0 as bit)
									END
									ELSE
										BEGIN
											select CAST(1 as bit)
										END", ContentItemSyncStatusTableName);

            // The query returns 1 or 0 cast to bit, which ExecuteScalar<bool> reads as a nullable
            // value, hence .Value.
            bool tableExist = SlamCmsContext.Data.Database.ExecuteScalar<bool>(tableExistQuery).Value;
            if (!tableExist)
            {
                // Every column is NOT NULL; the insert method writes '' for null strings, and the
                // three flags hold the bit values written from booleans.
                string createTable = String.Format(@"CREATE TABLE [dbo].[{0}](
										[ContentItemID] [varchar](25) NOT NULL,
										[Title] [varchar](255) NOT NULL,
                                        [Status] [varchar](255) NOT NULL,
										[SharePointStatus] [varchar](255) NOT NULL,
										[EditLink] [varchar](2000) NOT NULL,
										[Missing] [bit] NOT NULL,
										[ListIDMismatch] [bit] NOT NULL,
										[ListRelativeIDMismatch] [bit] NOT NULL
										)", ContentItemSyncStatusTableName);



                SlamCmsContext.Data.Database.ExecuteNonQuery(createTable);
            }

        }

        /// <summary>
        /// Deletes every row in the table, not only rows for the current site collection.
        /// </summary>
        private void ClearTable()
        {
            string clearTable = String.Format(@"DELETE FROM [dbo].[{0}]", ContentItemSyncStatusTableName);
            SlamCmsContext.Data.Database.ExecuteNonQuery(clearTable);
        }

        /// <summary>
        /// Writes one scan result; the strings are quoted with their quotes doubled and the flags
        /// become 0 or 1, so true, false, false gives "1,0,0".
        /// </summary>
        private void ContentItemSyncStatusTableInsert(ContentItemSyncStatus item)
        {
            // String.Format writes a null argument as an empty string, so a null title from
            // EscapeSqlValue is stored as ''.
            string insertInContentItemSyncStatus = String.Format(@"INSERT INTO [dbo].[ContentItemSyncStatus]
									([ContentItemID],[Title],[Status],[SharePointStatus],[EditLink],[Missing],[ListIDMismatch],[ListRelativeIDMismatch])
									VALUES('{0}','{1}','{2}','{3}','{4}',{5},{6},{7})",
                                    EscapeSqlValue(item.ContentItemID),
                                    EscapeSqlValue(item.Title),
                                    EscapeSqlValue(item.Status),
                                    EscapeSqlValue(item.SharePointStatus),
                                    EscapeSqlValue(item.EditLink),
                                    Convert.ToInt32(item.Missing),
                                    Convert.ToInt32(item.ListIDMismatch),
                                    Convert.ToInt32(item.ListRelativeIDMismatch));
            SlamCmsContext.Data.Database.ExecuteNonQuery(insertInContentItemSyncStatus);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: "O'Neil"
        /// becomes "O''Neil". Null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
