/*
 * Serves the calendar pages: a list of all events, a single-event add action, and a tag-filtered
 * event list. Each action builds a query from the shared SlamCmsContext, runs it and hands the
 * result to the view. The filtered list also prunes the site tag tree so that its menu shows only
 * tags that still match the events shown.
 */
using System.Web.Mvc;
using SlamCms.Data;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.HtmlCss.Controllers
{
    public class CalendarController : Controller
    {
        private readonly SlamCmsContext slamCmsContext;

        public CalendarController(SlamCmsContext slamCmsContext)
        {
            this.slamCmsContext = slamCmsContext;
        }

        [HttpGet]
        public ActionResult Index()
        {
            var eventQuery = slamCmsContext.CreateQuery()
                .FilterContentTypes<Event>();
            var events = eventQuery.Get<Event>();

            var viewModel = new CalendarIndexViewModel { Events = events };

            ViewData.Model = viewModel;

            return View();
        }


        [HttpGet]
        public ActionResult Add(string eventId)
        {
            var contentQuery = slamCmsContext.CreateQuery()
                .FilterContentItemId(eventId);

            var calendarEvent = contentQuery.GetFirstOrDefault<Event>();
            // A missing id gives a not-found response and no CalendarResult is built.
            if (calendarEvent == null)
            {
                return this.NotFound();
            }

            return new CalendarResult(calendarEvent);
        }

        [HttpGet]
        public ActionResult List(TagBrowserParameters parameters)
        {
            // Events must carry every tag in FilteredTags. IncludeTags is requested because these
            // events are later passed to UpdateContentItemCount.
            var contentQuery = slamCmsContext.CreateQuery()
                .IncludeTags()
                .FilterContentTypes<Event>()
                .FilterTaggedWithAll(parameters.FilteredTags);
            var content = contentQuery.Get<Event>();

            // Item counts are refreshed from the filtered events before empty tags and then empty
            // categories are removed. That order makes the pruning follow the current filter.
            var tagTree = slamCmsContext.GetTagTree()
                .RemoveHiddenTagsForTagMenu()
                .ForTagBrowser(this, parameters)
                .UpdateContentItemCount(content)
                .RemoveTagsWithNoItems()
                .RemoveTagCategoriesWithNoTags();

            var viewModel = new CalendarListViewModel
            {
                TagTree = tagTree,
                Items = content.ToContentList("Featured Events")
            };

            ViewData.Model = viewModel;

            return View();
        }
    }
}
