/*
 * Builds the home page from two queries: up to ten articles, downloads and events ordered by their
 * feature on the home location, and up to ten FAQs. Each result is wrapped in a titled
 * ContentList.
 */
using System.Linq;
using System.Web.Mvc;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.Web.Controllers
{
    public class HomeController : Controller
    {
        private readonly SlamCmsContext slamCmsContext;

        public HomeController(SlamCmsContext slamCmsContext)
        {
            this.slamCmsContext = slamCmsContext;
        }

        [HttpGet]
        public ActionResult Index()
        {
            var resultViewModel = new HomeIndexViewModel();

            var contentQueryResult = slamCmsContext.CreateQuery()
                .FilterContentTypes<Article, Download, Event>()
                .Take(10)
                .OrderByFeaturedOnLocation(Constants.FeatureLocations.Home)
                .Get();

            var faqQueryResult = slamCmsContext.CreateQuery()
                .FilterContentTypes<Faq>()
                .Take(10)
                .Get<Faq>();

            // Items with a FeatureLevel of 0 or higher get Featured set; for example, a level of
            // -1 leaves the flag false.
            resultViewModel.FreshestContent = new ContentList
            {
                Title = "Freshest Content",
                Items = contentQueryResult.ToContentList(x => x.FeatureLevel >= 0).ToList()
            };

            resultViewModel.TopQuestions = new ContentList
            {
                Title = "Top Questions",
                Items = faqQueryResult.ToContentList().ToList()
            };

            ViewData.Model = resultViewModel;

            return View();
        }
    }
}
