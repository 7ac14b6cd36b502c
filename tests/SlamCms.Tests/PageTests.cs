/*
 * Tests the demo site end to end. Each PageRequest routes a URL and runs the matched controller
 * action over the shared DemoDatabase, and the tests cast the result to ViewResult, RedirectResult
 * or FileResult to check its model or output. The route checks call PageRequest.Routes directly
 * with a FakeHttpContext, and the pager test queries the data context without any request. The
 * calendar test also executes a FileResult so that the .ics text written to the fake response can
 * be read. The constant ids name seeded items and are used both to build URLs and to check related
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using SlamCms.Data;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core;
using SlamCmsDemo.Web.Core.Bootstrappers;
using SlamCmsDemo.Web.Core.Models;
using Xunit;

namespace SlamCms.Tests
{
    /// <summary>
    /// The demo site's pages, each requested through its route, the core bootstrapper's
    /// registrations and MVC's action invoker, over the demo database.
    /// </summary>
    [Collection("Database")]
    public class PageTests
    {
        private const string CloudArticleId = "a0000000-0000-4000-8000-000000000001";
        private const string CloudSummitId = "e0000000-0000-4000-8000-000000000001";

        private readonly DemoDatabase _database;

        public PageTests(DemoDatabase database)
        {
            _database = database;
        }

        [Fact]
        public void StartChainFindsTheBootstrappersInPriorityOrderAndMapsTheDemoRoutes()
        {
            // GetBootstrappers is static and non-public, so the test reaches it through reflection
            // and invokes it with a null target.
            var getBootstrappers = typeof(Bootstrapper).GetMethod("GetBootstrappers", BindingFlags.Static | BindingFlags.NonPublic);
            var names = ((IEnumerable<Bootstrapper>)getBootstrappers.Invoke(null, null)).Select(b => b.GetType()).ToList();

            Assert.Contains(typeof(CoreBootstrapper), names);
            Assert.Contains(typeof(B01MvcAndRouting), names);
            // The returned list is in chain order, so the core bootstrapper must appear before the
            // MVC and routing one.
            Assert.True(names.IndexOf(typeof(CoreBootstrapper)) < names.IndexOf(typeof(B01MvcAndRouting)));

            AssertRoute("~/Article/a1/some-slug", "ContentItem", "Details", "contentItemId", "a1");
            AssertRoute("~/link/a1", "ContentItem", "ContentItemDetailsLink", "contentItemId", "a1");
            AssertRoute("~/download-file/d1/file.pdf", "ContentItem", "Download", "contentItemId", "d1");
            AssertRoute("~/KnowledgeCenter/a/b", "KnowledgeCenter", "Index", "tags", "a/b");
            AssertRoute("~/Calendar/List/webinar", "Calendar", "List", "tags", "webinar");
            AssertRoute("~/Calendar/Add/e1", "Calendar", "Add", "eventId", "e1");
            // Only the four content types have details pages.
            AssertRoute("~/Other/a1/some-slug", "Other", "a1", "id", "some-slug");
        }

        /// <summary>
        /// Resolves url against the route table that PageRequest uses. It then checks the
        /// controller, the action ignoring case, and one route value, read through Convert.ToString
        /// so that a non-string value compares as text.
        /// </summary>
        private static void AssertRoute(string url, string controller, string action, string key, string value)
        {
            var routeData = PageRequest.Routes.GetRouteData(new FakeHttpContext(url));
            Assert.NotNull(routeData);
            Assert.Equal(controller, routeData.Values["controller"]);
            Assert.Equal(action, (string)routeData.Values["action"], StringComparer.OrdinalIgnoreCase);
            Assert.Equal(value, Convert.ToString(routeData.Values[key]));
        }

        [Fact]
        public void HomePageListsFreshestContentByFeatureLevelAtHomeAndTopQuestions()
        {
            using (var request = new PageRequest(_database, "~/"))
            {
                // The home action returns a view, and its model is a HomeIndexViewModel.
                var model = (HomeIndexViewModel)((ViewResult)request.Run()).Model;

                var freshest = model.FreshestContent.Items;
                Assert.Equal(new[] { "Getting started with cloud computing", "Cloud security checklist", "Cloud summit London" },
                    freshest.Take(3).Select(i => i.Title));
                // Featured at home: the five items with a feature level of 0 or more.
                Assert.Equal(5, freshest.Count(i => i.Featured));
                // Exactly five items are featured and the first five all are, so every featured
                // item comes before any unfeatured one.
                Assert.True(freshest.Take(5).All(i => i.Featured));
                // Questions are not part of the freshest content; they come separately as
                // TopQuestions.
                Assert.All(freshest, i => Assert.Contains(i.ContentItem.ContentTypeId, new[] { "Article", "Download", "Event" }));
                // The URL is /type/id/slug. Here the slug is the title lowercased with spaces
                // turned into hyphens.
                Assert.Equal("/Article/" + CloudArticleId + "/getting-started-with-cloud-computing", freshest[0].Url);
                // Live only: no draft, expired or retired item.
                Assert.DoesNotContain(freshest, i => i.Title.Contains("office move") || i.Title.Contains("price list") || i.Title.Contains("Hiring"));

                Assert.Equal(3, model.TopQuestions.Items.Count);
                Assert.All(model.TopQuestions.Items, i => Assert.Equal("Faq", i.Icon));
            }
        }

        [Fact]
        public void DetailsPageShowsTheItemInItsTypesViewWithTagsByCategoryAndRelatedContent()
        {
            using (var request = new PageRequest(_database, "~/Article/" + CloudArticleId + "/getting-started-with-cloud-computing"))
            {
                var view = (ViewResult)request.Run();
                // The view is named after the item's content type, Article here.
                Assert.Equal("Article", view.ViewName);

                var model = (ContentItemDetailsViewModel<Article>)view.Model;
                Assert.Equal("Getting started with cloud computing", model.ContentItem.Title);
                // The item's tags are split by category into type, topic and location lists, each
                // in the order shown.
                Assert.Equal(new[] { "news" }, model.TypeTags.Select(t => t.Identifier));
                Assert.Equal(new[] { "technology", "cloud-computing" }, model.TopicTags.Select(t => t.Identifier));
                Assert.Equal(new[] { "europe", "london" }, model.LocationTags.Select(t => t.Identifier));

                var related = model.RelatedContent.Items.Select(i => i.ContentItem.ContentItemId).ToList();
                Assert.Contains("d0000000-0000-4000-8000-000000000001", related);
                Assert.Contains(CloudSummitId, related);
                // The item itself never counts as its own related content.
                Assert.DoesNotContain(CloudArticleId, related);
                Assert.Contains(model.RelatedFaqs.Items, i => i.Title == "What is cloud computing?");
                Assert.All(model.RelatedFaqs.Items, i => Assert.Equal("Faq", i.ContentItem.ContentTypeId));
            }

            using (var request = new PageRequest(_database, "~/Article/no-such-item/slug"))
            {
                // An unknown id fails with an HttpException carrying 404 rather than rendering an
                // empty view.
                var error = Assert.Throws<HttpException>(() => request.Run());
                Assert.Equal(404, error.GetHttpCode());
            }
        }

        [Fact]
        public void PermanentLinkRedirectsPermanentlyToTheFrontEndDetailsUrl()
        {
            using (var request = new PageRequest(_database, "~/link/" + CloudSummitId))
            {
                var redirect = (RedirectResult)request.Run();

                Assert.True(redirect.Permanent);
                // The permanent link gives an absolute front-end URL with the event's type and
                // slug, and Permanent makes the redirect a 301.
                Assert.Equal("http://127.0.0.1:18080/Event/" + CloudSummitId + "/cloud-summit-london", redirect.Url);
            }
        }

        [Fact]
        public void KnowledgeCenterFiltersOnNestedTagsCountsItemsAndPages()
        {
            using (var request = new PageRequest(_database, "~/KnowledgeCenter"))
            {
                var model = (KnowledgeCenterIndexViewModel)((ViewResult)request.Run()).Model;

                // Live articles, downloads and questions.
                Assert.Equal(8, model.Items.Items.Count);
                var technology = model.TagTree.FindNode(n => n.Identifier == "technology");
                var cloud = model.TagTree.FindNode(n => n.Identifier == "cloud-computing");
                // Each node's Url is the path of tag identifiers from the top of the tree down to
                // that node.
                Assert.Equal(5, technology.ContentItemCount);
                Assert.Equal(3, cloud.ContentItemCount);
                Assert.Equal("/KnowledgeCenter/technology", technology.Url);
                Assert.Equal("/KnowledgeCenter/technology/cloud-computing", cloud.Url);
                // The hidden tag is not in the menu.
                Assert.Null(model.TagTree.FindNode(n => n.Identifier == "internal"));
            }

            using (var request = new PageRequest(_database, "~/KnowledgeCenter/technology/cloud-computing"))
            {
                var model = (KnowledgeCenterIndexViewModel)((ViewResult)request.Run()).Model;

                Assert.Equal(new[] { "Cloud security checklist", "Getting started with cloud computing", "What is cloud computing?" },
                    model.Items.Items.Select(i => i.Title).OrderBy(t => t));
                // The last chosen tag orders by the feature level on it.
                Assert.Equal("Getting started with cloud computing", model.Items.Items[0].Title);
                var cloud = model.TagTree.FindNode(n => n.Identifier == "cloud-computing");
                Assert.True(cloud.IsSelected);
                // A selected tag links to the browser without it.
                Assert.Equal("/KnowledgeCenter/technology", cloud.Url);
                Assert.Equal(3, cloud.ContentItemCount);
            }

            using (var request = new PageRequest(_database, "~/KnowledgeCenter/technology?page=2"))
            {
                // Technology has five items and page 2 is empty, so all five fit on page 1. The
                // pager still reports a previous page and still builds a page-3 URL when asked.
                var model = (KnowledgeCenterIndexViewModel)((ViewResult)request.Run()).Model;

                Assert.Equal(2, model.Pager.PageNumber);
                Assert.Equal(5, model.Pager.TotalCount);
                Assert.True(model.Pager.HasPreviousPage());
                Assert.False(model.Pager.HasNextPage());
                Assert.Empty(model.Items.Items);
                // Page 1 resolves to the URL without a page parameter.
                Assert.Equal("/KnowledgeCenter/technology", model.Pager.ResolveUrl(model.Pager.PreviousPage));
                Assert.Equal("/KnowledgeCenter/technology?page=3", model.Pager.ResolveUrl(3));
            }
        }

        [Fact]
        public void ChosenTagWithoutItsParentIsShownOnceAtTheTopAndCanBeSwitchedOff()
        {
            using (var request = new PageRequest(_database, "~/KnowledgeCenter/cloud-computing"))
            {
                var model = (KnowledgeCenterIndexViewModel)((ViewResult)request.Run()).Model;

                Assert.Equal(3, model.Items.Items.Count);
                // Choosing cloud-computing without its parent adds exactly one node for it
                // directly under the root. That node is selected, and its Url drops the tag,
                // switching the filter off.
                var orphan = Assert.Single(model.TagTree.Root.Children, n => n.Identifier == "cloud-computing");
                Assert.True(orphan.IsSelected);
                Assert.Equal("/KnowledgeCenter", orphan.Url);
                Assert.Equal(3, orphan.ContentItemCount);
                // The tree's own node is not selected: it asks for the tag with its parent.
                var nested = model.TagTree.FindNode(n => n.Identifier == "cloud-computing" && n != orphan);
                Assert.False(nested.IsSelected);
                // Clicking the nested node keeps the chosen tag first and appends its parent after
                // it.
                Assert.Equal("/KnowledgeCenter/cloud-computing/technology", nested.Url);
            }
        }

        [Fact]
        public void PagerFollowsThePageOfTheQueryResult()
        {
            // Eight live articles, downloads and questions.
            var result = _database.CreateDataContext().CreateQuery().FilterContentTypes<Article, Download, Faq>().Get();

            // GetPage takes the page number and then the page size. Eight items in pages of 3 make
            // 3+3+2, three pages, so page 2 has both a previous and a next page.
            var middle = result.GetPage(2, 3).ToPager(page => "/results?page=" + page);
            Assert.Equal(3, middle.TotalPages);
            Assert.True(middle.HasPreviousPage());
            Assert.True(middle.HasNextPage());
            Assert.Equal("/results?page=3", middle.ResolveUrl(middle.NextPage));
            Assert.Equal("/results?page=1", middle.ResolveUrl(middle.PreviousPage));

            // In pages of 4, eight items make two full pages. Page 2 holds four items and is the
            // last, so the URL builder can return null here.
            var last = result.GetPage(2, 4);
            Assert.Equal(4, last.Count());
            Assert.Equal(2, last.ToPager(page => null).TotalPages);
            Assert.False(last.ToPager(page => null).HasNextPage());
        }

        [Fact]
        public void CalendarListsEventsFiltersThemByTagAndGivesAnIcsFile()
        {
            using (var request = new PageRequest(_database, "~/Calendar"))
            {
                // All three live events are listed. The titles are sorted in the assertion because
                // the model's order is not checked.
                var model = (CalendarIndexViewModel)((ViewResult)request.Run()).Model;
                Assert.Equal(new[] { "Cloud summit London", "Marketing meetup New York", "Security webinar" },
                    model.Events.Select(e => e.Title).OrderBy(t => t));
            }

            using (var request = new PageRequest(_database, "~/Calendar/List/technology/security"))
            {
                var model = (CalendarListViewModel)((ViewResult)request.Run()).Model;
                Assert.Equal(new[] { "Security webinar" }, model.Items.Items.Select(i => i.Title));
                // The selected security tag links to the list filtered on its parent alone.
                Assert.Equal("/Calendar/List/technology", model.TagTree.FindNode(n => n.Identifier == "security").Url);
                // Tags with no matching event are pruned, and so are categories left empty.
                Assert.Null(model.TagTree.FindNode(n => n.Identifier == "marketing"));
                Assert.Null(model.TagTree.FindNode(n => n.Type == TagTreeNodeType.TagCategory && n.TagCategory.TagCategoryId == "8"));
            }

            using (var request = new PageRequest(_database, "~/Calendar/Add/" + CloudSummitId))
            {
                var result = (FileResult)request.Run();
                // A FileResult writes nothing until executed, so the test runs it against the
                // controller's context and reads the text from the fake response.
                result.ExecuteResult(request.Controller.ControllerContext);
                var ics = request.HttpContext.FakeResponse.Text;

                Assert.Equal("text/calendar", request.HttpContext.FakeResponse.ContentType);
                Assert.Equal("CalendarEvent.ics", result.FileDownloadName);
                Assert.StartsWith("BEGIN:VCALENDAR\r\n", ics);
                Assert.Contains("\r\nSUMMARY:Cloud summit London\r\n", ics);
                // The start time is written in UTC in the compact iCalendar form with a Z suffix.
                Assert.Contains("\r\nDTSTART:20270310T090000Z\r\n", ics);
                Assert.Contains("\r\nLOCATION:London\r\n", ics);
                // Each event carries its own UID, so a calendar keeps two downloaded events apart.
                Assert.Contains("\r\nUID:" + CloudSummitId + "\r\n", ics);
                Assert.EndsWith("END:VEVENT\r\nEND:VCALENDAR\r\n", ics);

                // An event without a description, or with one over several lines, still gives one
                // DESCRIPTION line.
                foreach (var description in new[] { null, "First line.\r\nSecond line." })
                {
                    // The event is built in memory, not read from the database, and rendered into
                    // a fresh fake context so that each pass reads only its own output.
                    var quiet = new Event { Title = "Quiet event", Description = description, StartDate = new DateTime(2027, 1, 5, 10, 0, 0), EndDate = new DateTime(2027, 1, 5, 11, 0, 0) };
                    var http = new FakeHttpContext("~/");
                    new CalendarResult(quiet).ExecuteResult(new ControllerContext(http, new System.Web.Routing.RouteData(), request.Controller));
                    // Splitting on CRLF shows whether the description's own line break was written
                    // raw. No line may start with "Second line", and there is one DESCRIPTION line
                    // even when the description is null.
                    var lines = http.FakeResponse.Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    Assert.Single(lines, l => l.StartsWith("DESCRIPTION:"));
                    Assert.Contains("SUMMARY:Quiet event", lines);
                    Assert.DoesNotContain(lines, l => l.StartsWith("Second line"));
                }
            }

            // Only events can be added to a calendar.
            using (var request = new PageRequest(_database, "~/Calendar/Add/" + CloudArticleId))
            {
                // An article id under Calendar/Add gives 404 instead of a file.
                Assert.Equal(404, Assert.Throws<HttpException>(() => request.Run()).GetHttpCode());
            }
        }
    }
}
