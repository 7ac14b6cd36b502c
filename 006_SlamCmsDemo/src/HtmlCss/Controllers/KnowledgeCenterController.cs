/*
 * Serves the knowledge center tag browser. It queries articles, downloads and FAQs tagged with
 * every selected tag and prunes the tag tree to tags that still have matching items. It then
 * returns one page of results with a pager whose links keep the current filters.
 */
using System.Web.Mvc;
using SlamCms.Data;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.HtmlCss.Controllers
{
    public class KnowledgeCenterController : Controller
    {
        private readonly SlamCmsContext slamCmsContext;

        public KnowledgeCenterController(SlamCmsContext slamCmsContext)
        {
            this.slamCmsContext = slamCmsContext;
        }

        [HttpGet]
        public ActionResult Index(TagBrowserParameters parameters)
        {
            // Results are ordered by their featured status on the tag selected most recently.
            var contentQuery = slamCmsContext.CreateQuery()
                .IncludeTags()
                .FilterContentTypes<Article, Download, Faq>()
                .FilterTaggedWithAll(parameters.FilteredTags)
                .OrderByFeaturedOnTag(parameters.LastFilteredTag);
            var content = contentQuery.Get();

            var tagTree = slamCmsContext.GetTagTree();
            tagTree = tagTree
                .ForTagBrowser(this, parameters)
                .RemoveHiddenTagsForTagMenu()
                .UpdateContentItemCount(content)
                .RemoveTagsWithNoItems()
                .RemoveTagCategoriesWithNoTags();

            // Pages hold 15 items, and PageNumber picks which page is returned.
            var results = content.GetPage(parameters.PageNumber, 15);

            var viewModel = new KnowledgeCenterIndexViewModel
            {
                TagTree = tagTree,
                Items = results.ToContentList("Results"),
                Pager = results.ToPager(page =>
                {
                    // Each pager link rebuilds the tag browser URL from the current parameters, so
                    // the selected tags survive paging.
                    return Url.TagBrowser(parameters).Page(page).Render();
                })
            };

            ViewData.Model = viewModel;

            return View();
        }
    }
}
