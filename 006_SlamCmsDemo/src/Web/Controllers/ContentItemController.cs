/*
 * Handles single content items: the details page, a permanent redirect from a short link to the
 * front-end details URL, and file download for Download items. Each action first looks the item up
 * by id through SlamCmsContext and returns not found when nothing matches. The details action also
 * sorts the item's tags into type, topic and location groups. It then adds lists of related
 * content and related FAQs.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using SlamCms.Common;
using SlamCms.Configuration;
using SlamCms.Data;
using SlamCms.SharePointServices;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.Web.Controllers
{
    public class ContentItemController : Controller
    {
        private readonly SlamCmsContext slamCmsContext;
        /// <summary>
        /// Wrapped in Lazy so that the SharePoint service is created only when Value is read, and
        /// only Download reads it.
        /// </summary>
        private readonly System.Lazy<SharePointDocumentService> sharepointDocumentService;

        public ContentItemController(SlamCmsContext slamCmsContext, System.Lazy<SharePointDocumentService> sharepointDocumentService)
        {
            this.slamCmsContext = slamCmsContext;
            this.sharepointDocumentService = sharepointDocumentService;
        }

        [HttpGet]
        public ActionResult Details(string contentItemId)
        {
            // IncludeTags is needed because the item's Tags are read below to group them.
            var query = slamCmsContext.CreateQuery().FilterContentItemId(contentItemId).IncludeTags();
            var contentItem = query.GetFirstOrDefault();

            if (contentItem == null)
            {
                return this.NotFound();
            }

            slamCmsContext.AdministrationBar.SetContentItem(contentItem);

            // Create builds a view model typed to the item's runtime class; for example, an
            // Article yields ContentItemDetailsViewModel<Article>.
            var contentItemDetailsViewModel = ContentItemDetailsViewModel.Create(contentItem);
            var tagTree = slamCmsContext.GetTagTree();

            var tagIds = contentItem.Tags.Select(t => t.TagId).ToList();
            // Each group keeps the tag-tree nodes that are tags, belong to the given category and
            // are attached to this item. A tag outside the three categories appears in none of the
            // groups.
            contentItemDetailsViewModel.TypeTags = tagTree
                .FindNodes(x => x.IsTag() && x.BelongsToTagCategory(Constants.TagCategories.Type) && x.Tag.TagId.In(tagIds))
                .Select(x => x.Tag);
            contentItemDetailsViewModel.TopicTags = tagTree
                .FindNodes(x => x.IsTag() && x.BelongsToTagCategory(Constants.TagCategories.Topic) && x.Tag.TagId.In(tagIds))
                .Select(x => x.Tag);
            contentItemDetailsViewModel.LocationTags = tagTree
                .FindNodes(x => x.IsTag() && x.BelongsToTagCategory(Constants.TagCategories.Location) && x.Tag.TagId.In(tagIds))
                .Select(x => x.Tag);

            // Gets at most 10 related articles, downloads and events; the query below gets at most
            // 5 related FAQs.
            var relatedContentQueryResult = slamCmsContext.CreateQuery()
                .FilterContentTypes<Article, Download, Event>()
                .FilterRelatedTo(contentItemId)
                .Take(10)
                .Get();

            var relatedFaqsQueryResult = slamCmsContext.CreateQuery()
                .FilterContentTypes<Faq>()
                .FilterRelatedTo(contentItemId)
                .Take(5)
                .Get();

            contentItemDetailsViewModel.RelatedContent = new ContentList()
            {
                Title = "Related Content",
                Items = relatedContentQueryResult.ToContentList().ToList()
            };

            contentItemDetailsViewModel.RelatedFaqs = new ContentList()
            {
                Title = "Related Questions",
                Items = relatedFaqsQueryResult.ToContentList().ToList()
            };

            ViewData.Model = contentItemDetailsViewModel;

            // The item's content type id names the view, so each content type renders with its own
            // details template.
            return View(contentItem.ContentTypeId);
        }

        [HttpGet]
        public ActionResult ContentItemDetailsLink(string contentItemId)
        {
            var query = slamCmsContext.CreateQuery().FilterContentItemId(contentItemId);
            var result = query.GetFirstOrDefault();

            if (result == null)
            {
                return this.NotFound("The element your're looking for does not exist.");
            }
            else 
            {
                // Trimming the base's trailing slash and the path's leading slash joins them with
                // exactly one slash, whether or not either side had one.
                var frontendUrl = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');
                var appurl = frontendUrl + "/" + Url.ContentItemDetails(result).TrimStart('/');
                return this.RedirectPermanent(appurl);
            }
        }

        [HttpGet]
        public ActionResult Download(string contentItemId)
        {
            var query = slamCmsContext.CreateQuery().FilterContentItemId(contentItemId);
            var result = query.GetFirstOrDefault<Download>();

            if (result == null)
            {
                return this.NotFound();
            }

            var target = Url.AdminRedirectorRelative("document", result.PrimaryContentItemId, new { state = result.IsDraft() ? "draft" : "live" });

            var state = result.IsDraft() ? "draft" : "live";

            // For primary id 42 in live state this is ContentItems\42-live.file, built from the
            // same draft or live state as target.
            string docPath = "ContentItems\\{0}-{1}.file".F(result.PrimaryContentItemId, state);

            // Reading Value creates the SharePoint service on first use. A null result becomes an
            // exception, not an empty file.
            FileData documentData = sharepointDocumentService.Value.Retrieve(target, docPath);

            if (documentData == null)
            {
                throw new Exception("There was a problem retrieving the file.");
            }


            // The item's Url is sent as the download file name.
            return this.FileData(documentData).SetFileDownloadName(result.Url);
        }
    }
}
