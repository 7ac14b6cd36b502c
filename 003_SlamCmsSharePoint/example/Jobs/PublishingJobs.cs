using System;

namespace SharePointHost
{
	/// <summary>
	/// CommentsService ({site}/_vti_bin/CommentsService.svc): the comments of a site's content as
	/// DataTables rows.
	/// </summary>
	public class CommentsServiceJob : ServiceJob
	{
		public override string Name { get { return "comments-service"; } }
		public override string Usage { get { return "op=GetComments siteId=guid sEcho=1 iDisplayStart=0 iDisplayLength=10 [iSortCol_0=0 sSortDir_0=desc]"; } }
		protected override Type ServiceType { get { return typeof(SlamCms.SharePoint.Publishing.CommentsService); } }
	}

	/// <summary>
	/// ContentService ({site}/_vti_bin/ContentService.svc): the content a publisher may edit, by
	/// status, by site and expiring, as DataTables rows.
	/// </summary>
	public class ContentServiceJob : ServiceJob
	{
		public override string Name { get { return "content-service"; } }
		public override string Usage { get { return "op=GetContent|GetContentBySite|GetExpiringContent userName=... status=... [siteId=guid] days=30 [includeExpired=true] sEcho=1 iDisplayStart=0 iDisplayLength=10"; } }
		protected override Type ServiceType { get { return typeof(SlamCms.SharePoint.Publishing.ContentService); } }
	}
}
