/*
 * Runs jobs against the shared SharePoint farm through TaggingTests.Run, which takes the job, the
 * farm from HostFixture and name=value arguments and returns the job's text output. Each test then
 * checks substrings of that output. The comments and content services answer in the DataTables
 * server-side JSON shape (sEcho, iDisplayStart, iDisplayLength, iTotalRecords). PageJob requests a
 * layout page by url and can press a button, and PublishFormJob renders a list form and reports
 * its publishing buttons. Every test in the "Host" collection gets the same HostFixture instance
 * from xUnit, so a change one test makes to the farm can be seen by others.
 */
using System.Linq;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class PublishingTests
	{
		private readonly HostFixture _host;

		public PublishingTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void CommentsOfASiteComeAsDataTablesRows()
		{
			// siteId picks the site whose comments are listed, and iDisplayStart=0 with
			// iDisplayLength=10 asks for the first page of at most ten rows.
			var output = TaggingTests.Run(new CommentsServiceJob(), _host.Farm, "op=GetComments", "siteId=51000000-0000-4000-8000-000000000001", "sEcho=1", "iDisplayStart=0", "iDisplayLength=10");

			Assert.Contains("\"Demo Reader\",\"Very useful, thanks!\"", output);
			Assert.Contains("\"iTotalRecords\":2", output);

			// Sorted first on a column without a sort key (the resource url).
			var sorted = TaggingTests.Run(new CommentsServiceJob(), _host.Farm, "op=GetComments", "siteId=51000000-0000-4000-8000-000000000001", "sEcho=1", "iDisplayStart=0", "iDisplayLength=10", "iSortingCols=1", "iSortCol_0=4");
			// Sorting on the fifth column (index 4) must not fail or change the count: both
			// comments are still reported.
			Assert.Contains("\"iTotalRecords\":2", sorted);
		}

		[Fact]
		public void ContentBySiteAndExpiringContentComeAsDataTablesRows()
		{
			var bySiteArgs = new[] { "op=GetContentBySite", "userName=editor", "status=draft", "siteId=51000000-0000-4000-8000-000000000001", "days=0", "sEcho=1", "iDisplayStart=0", "iDisplayLength=20" };
			// The arguments are built once and only the trailing user= value differs between the
			// runs. As editor, the draft article's edit form link is listed; as reader, nothing
			// is.
			var bySite = TaggingTests.Run(new ContentServiceJob(), _host.Farm, bySiteArgs.Concat(new[] { "user=editor" }).ToArray());
			// The JSON escapes each slash as \/, so the expected text doubles the backslashes.
			Assert.Contains("\"\\/knowledge-center\\/Lists\\/Articles\\/EditForm.aspx?ID=5&Source=", bySite);
			// Another user's name gives nothing.
			Assert.Contains("\"iTotalRecords\":0", TaggingTests.Run(new ContentServiceJob(), _host.Farm, bySiteArgs.Concat(new[] { "user=reader" }).ToArray()));

			var args = new[] { "op=GetExpiringContent", "userName=admin", "user=admin", "days=400", "sEcho=1", "iDisplayStart=0", "iDisplayLength=10" };
			// With days=400 alone nothing is returned. Adding includeExpired=true brings back an
			// item dated 01/01/2020, shown with True in the next column.
			Assert.Contains("\"iTotalRecords\":0", TaggingTests.Run(new ContentServiceJob(), _host.Farm, args));
			var expired = TaggingTests.Run(new ContentServiceJob(), _host.Farm, args.Concat(new[] { "includeExpired=true" }).ToArray());
			Assert.Contains("[\"01\\/01\\/2020\",\"True\",\"Our 2019 office move\"", expired);
		}

		[Fact]
		public void RedirectorSendsToTheEditFormOfAKnownSlamIdOnly()
		{
			var known = TaggingTests.Run(new PageJob(), _host.Farm, "url=/_layouts/SlamCMS/Redirector.aspx?to=editform&slamId=a0000000-0000-4000-8000-000000000002");
			// The Source parameter is URL-encoded and points back to the redirector with
			// to=frontEnd, so the edit form gets a return address.
			Assert.Contains("302 Location: http://127.0.0.1:8090/knowledge-center/Lists/Articles/EditForm.aspx?ID=2&Source=%2f_layouts%2fSlamCMS%2fRedirector.aspx%3fto%3dfrontEnd", known);

			// A slamId that matches no item gives the query-failure message instead of a 302.
			Assert.Contains("Retrieve edit form url query failed.", TaggingTests.Run(new PageJob(), _host.Farm, "url=/_layouts/SlamCMS/Redirector.aspx?to=editform&slamId=nope"));
		}

		[Fact]
		public void DeleteCommentMarksTheCommentDeleted()
		{
			// click=btnAccept presses the confirm button, and the reply closes the modal dialog
			// through commonModalDialogClose.
			var output = TaggingTests.Run(new PageJob(), _host.Farm, "url=/_layouts/SlamCMS/DeleteComment.aspx?commentId=2", "click=btnAccept");

			Assert.Contains("commonModalDialogClose(1, 1)", output);
			// The deleted comment is still listed with the status Deleted rather than removed from
			// the results.
			Assert.Contains("\"Ten habits of secure teams\",\"Deleted\"", TaggingTests.Run(new CommentsServiceJob(), _host.Farm, "op=GetComments", "siteId=51000000-0000-4000-8000-000000000001", "sEcho=1", "iDisplayStart=0", "iDisplayLength=10"));
		}

		[Fact]
		public void PublishingButtonsPublishOrSubmitAModeratedListsItem()
		{
			var published = TaggingTests.Run(new PublishFormJob(), _host.Farm, "list=knowledge-center/Articles", "button=publish");
			Assert.Contains("buttons: save$ctl00$diidIOSaveItem publishAndSaveButton$ctl00$diidIOSaveItem submitForApprovalButton$ctl00$diidIOSaveItem", published);
			// Publishing leaves SubmitItemForApproval unset and the item Approved. The submit run
			// below sets it to True and leaves the item Pending.
			Assert.Contains("SubmitItemForApproval=(none), Articles item", published);
			Assert.Contains(" (Approved): SLAM ID", published);

			var submitted = TaggingTests.Run(new PublishFormJob(), _host.Farm, "list=knowledge-center/Faqs", "mode=Edit", "new.Title=Submitted", "button=submit");
			Assert.Contains("SubmitItemForApproval=True, Faqs item", submitted);
			Assert.Contains(" (Pending): SLAM ID", submitted);

			var unmoderated = TaggingTests.Run(new PublishFormJob(), _host.Farm, "list=GlobalSettings/Zones");
			Assert.Contains("EditFormPublishingPublishButton EditFormPublishingSaveDraftButton EditFormPublishingSubmitApprovalButton NewFormPublishingPublishButton", unmoderated);
			// The newline appended to the output makes the assertion require that save is the last
			// button listed, so it is the only button on an unmoderated list.
			Assert.Contains("buttons: save$ctl00$diidIOSaveItem\n", unmoderated + "\n");
		}

		[Fact]
		public void PublishingButtonsAreDisabledWithoutTheRightToApproveOrEdit()
		{
			var editor = TaggingTests.Run(new PublishFormJob(), _host.Farm, "list=knowledge-center/Articles", "user=editor");
			// The editor may submit but not publish. The reader below may do neither.
			Assert.Contains("publishAndSaveButton$ctl00$diidIOSaveItem (disabled) submitForApprovalButton$ctl00$diidIOSaveItem (+", editor);

			var reader = TaggingTests.Run(new PublishFormJob(), _host.Farm, "list=knowledge-center/Articles", "user=reader");
			Assert.Contains("publishAndSaveButton$ctl00$diidIOSaveItem (disabled) submitForApprovalButton$ctl00$diidIOSaveItem (disabled)", reader);
		}
	}
}
