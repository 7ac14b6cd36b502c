/*
 * Checks how the demo sitemap "Main" loads from the database and how its nodes answer the
 * questions menus and breadcrumbs ask. The first test reads the tree itself, including depth and
 * breadcrumbs. The second runs real page requests and uses SitemapFor to build an MVC HtmlHelper
 * for each request, then checks which node is current and which nodes are selected.
 */
using System.IO;
using System.Linq;
using System.Web.Mvc;
using SlamCms.Web.Sitemaps;
using Xunit;

namespace SlamCms.Tests
{
    /// <summary>
    /// The demo sitemap "Main" (Home; Knowledge Center; Calendar with Events by tag below it) as
    /// menus and breadcrumbs read it.
    /// </summary>
    [Collection("Database")]
    public class SitemapTests
    {
        private readonly DemoDatabase _database;

        public SitemapTests(DemoDatabase database)
        {
            _database = database;
        }

        public class MainSitemap : Sitemap
        {
        }

        [Fact]
        public void SitemapIsBuiltFromItsNodesAndGivesBreadcrumbs()
        {
            // A sitemap class named XSitemap loads the sitemap X.
            var sitemap = _database.CreateDataContext().GetSitemap<MainSitemap>(null);

            Assert.Equal("SlamCms Demo", sitemap.Title);
            Assert.Equal("Home", sitemap.RootNode.Title);
            Assert.Equal("/", sitemap.RootNode.Url);
            Assert.Equal(new[] { "Knowledge Center", "Calendar" }, sitemap.RootNode.Children.Select(n => n.Title));

            var eventsByTag = sitemap.FindNode(n => n.Url == "/Calendar/List");
            // The root node has depth 0, so Events by tag, under Calendar, has depth 2.
            Assert.Equal(2, eventsByTag.Depth);
            // With false, the breadcrumb stops at the parent. With true, it ends with the node
            // itself.
            Assert.Equal(new[] { "Home", "Calendar" }, eventsByTag.GetBreadcrumb(false).Select(n => n.Title));
            Assert.Equal(new[] { "Home", "Calendar", "Events by tag" }, eventsByTag.GetBreadcrumb(true).Select(n => n.Title));
        }

        [Fact]
        public void CurrentNodeIsTheDeepestNodeTheRequestUrlStartsWith()
        {
            using (var request = new PageRequest(_database, "~/Calendar/List/webinar"))
            {
                request.Run();
                var sitemap = SitemapFor(request);

                // "/Calendar/List/webinar" starts with both "/Calendar" and "/Calendar/List", and
                // the deeper node wins.
                Assert.Equal("Events by tag", sitemap.CurrentNode.Title);
                Assert.True(sitemap.IsSelected(sitemap.Sitemap.FindNode(n => n.Title == "Calendar")));
                // The current node's ancestors count as selected, all the way up to the root.
                Assert.True(sitemap.IsSelected(sitemap.Sitemap.RootNode));
                Assert.False(sitemap.IsSelected(sitemap.Sitemap.FindNode(n => n.Title == "Knowledge Center")));
            }

            using (var request = new PageRequest(_database, "~/KnowledgeCenter/technology"))
            {
                request.Run();

                Assert.Equal("Knowledge Center", SitemapFor(request).CurrentNode.Title);
            }
        }

        private static SitemapHtmlHelper SitemapFor(PageRequest request)
        {
            var viewData = new ViewDataDictionary();
            // The controller context carries the request that has just run, which is where the
            // helper finds the current URL. The view and writer are placeholders, since nothing is
            // rendered.
            var viewContext = new ViewContext(request.Controller.ControllerContext, new NoView(), viewData, new TempDataDictionary(), new StringWriter());
            var html = new HtmlHelper(viewContext, new ViewPage { ViewData = viewData }, PageRequest.Routes);
            return new SlamCmsHtmlHelper(html).Sitemap("Main");
        }

        private class NoView : IView
        {
            /// <summary>
            /// Nothing is rendered in these tests, so Render does nothing.
            /// </summary>
            public void Render(ViewContext viewContext, TextWriter writer)
            {
            }
        }
    }
}
