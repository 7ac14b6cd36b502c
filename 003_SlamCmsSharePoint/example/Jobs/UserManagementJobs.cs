using System;

namespace SharePointHost
{
	/// <summary>
	/// UserManagementService ({site}/_vti_bin/SlamCMS/UserManagementService.svc): the publishers and
	/// users of the content database, and Synchronize (SharePoint's groups, sites and users into it).
	/// </summary>
	public class UserServiceJob : ServiceJob
	{
		public override string Name { get { return "user-service"; } }
		public override string Usage { get { return "op=GetPublishers keywords=Publishers;Editors sEcho=1 iDisplayStart=0 iDisplayLength=10 | op=GetUsers searchTerm=... | op=Synchronize"; } }
		protected override Type ServiceType { get { return typeof(SlamCms.SharePoint.UserManagement.UserManagementService); } }
		protected override string ServicePath { get { return "_vti_bin/SlamCMS/UserManagementService.svc"; } }
	}
}
