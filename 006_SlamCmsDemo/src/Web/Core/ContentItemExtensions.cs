/*
 * Turns content items into display rows for list views. The titled overload wraps the row overload
 * in a ContentList, and the row overload maps each item through ToContentListItem. That method
 * fills in defaults and then applies a title, description and icon for each content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Web;
using SlamCmsDemo.Data;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.Web.Core
{
    public static partial class ContentItemExtensions
    {
        public static ContentList ToContentList(this IEnumerable<ContentItem> contentItems, string title, Func<ContentItem, bool> isFeatured = null)
        {
            if (contentItems == null)
            {
                throw new ArgumentNullException("contentItems");
            }

            // ToList forces the deferred Select below to run now, so the list holds finished rows.
            return new ContentList()
            {
                Title = title,
                Items = contentItems.ToContentList(isFeatured).ToList()
            };
        }

        public static IEnumerable<ContentListItem> ToContentList(this IEnumerable<ContentItem> contentItems, Func<ContentItem, bool> isFeatured = null)
        {
            if (contentItems == null)
            {
                throw new ArgumentNullException("contentItems");
            }

            // Select is deferred, so rows are built only when enumerated. The null check above
            // still runs at call time because this method is not an iterator. With no isFeatured
            // predicate, every row is unfeatured.
            return contentItems.Select(x => x.ToContentListItem(isFeatured != null && isFeatured(x)));
        }

        public static ContentListItem ToContentListItem(this ContentItem contentItem, bool featured = false)
        {
            if (contentItem == null)
            {
                throw new ArgumentNullException("contentItem");
            }

            // The URL helper comes from the dependency resolver because a static extension has no
            // controller Url to use.
            var urlHelper = DependencyResolver.Current.GetService<UrlHelper>();
            // ReferenceTitle and the details URL are defaults; the blocks below overwrite Title
            // for the four known types.
            var contentListItem = new ContentListItem
            {
                ContentItem = contentItem,
                Title = contentItem.ReferenceTitle,
                Url = urlHelper.ContentItemDetails(contentItem),
                Featured = featured
            };

            CustomizeIf<Article>(contentListItem, x =>
            {
                contentListItem.Title = x.Title;
                contentListItem.Description = x.Description.TruncateWithEllipsis(250);
                contentListItem.Icon = "Article";
            });

            CustomizeIf<Download>(contentListItem, x =>
            {
                contentListItem.Title = x.Title;
                contentListItem.Description = x.Description.TruncateWithEllipsis(250);
                contentListItem.Icon = "Download";
            });

            CustomizeIf<Event>(contentListItem, x =>
            {
                contentListItem.Title = x.Title;
                contentListItem.Description = x.Description.TruncateWithEllipsis(250);
                contentListItem.Icon = "Event";
            });

            // FAQs use the question as the title and the answer, passed through
            // TruncateWithEllipsis(250), as the description.
            CustomizeIf<Faq>(contentListItem, x =>
            {
                contentListItem.Title = x.Question;
                contentListItem.Description = x.Answer.TruncateWithEllipsis(250);
                contentListItem.Icon = "Faq";
            });

            return contentListItem;
        }
    }
}
