/*
 * Holds everything the details page shows, with a generic subclass that exposes the item under its
 * concrete type.
 */
using System;
using System.Collections.Generic;
using SlamCms.Data;

namespace SlamCmsDemo.Web.Core.Models
{
    public class ContentItemDetailsViewModel
    {
        public ContentItem BaseContentItem { get; set; }
        public IEnumerable<Tag> TypeTags { get; set; }
        public IEnumerable<Tag> TopicTags { get; set; }
        public IEnumerable<Tag> LocationTags { get; set; }
        public ContentList RelatedContent { get; set; }
        public ContentList RelatedFaqs { get; set; }

        public static ContentItemDetailsViewModel Create(ContentItem contentItem)
        {
            // MakeGenericType uses the item's runtime type, so an Event instance produces
            // ContentItemDetailsViewModel<Event>. Activator then calls the constructor that takes
            // that item.
            var contentType = typeof(ContentItemDetailsViewModel<>).MakeGenericType(contentItem.GetType());

            return (ContentItemDetailsViewModel)Activator.CreateInstance(contentType, contentItem);
        }
    }

    public class ContentItemDetailsViewModel<T> : ContentItemDetailsViewModel where T : ContentItem
    {
        public ContentItemDetailsViewModel(T contentItem)
        {
            // Both properties hold the same item: ContentItem typed as T, and BaseContentItem as
            // the base class.
            this.ContentItem = contentItem;
            this.BaseContentItem = contentItem;
        }
        public T ContentItem { get; set; }
    }
}
