using System;
using SlamCms.Data;
using SlamCmsDemo.Web.Core.Models;

namespace SlamCmsDemo.Web.Core
{
    public static partial class ContentItemExtensions
    {
        /// <summary>
        /// Runs the action only when the listed item's content item is of type T.
        /// </summary>
        private static void CustomizeIf<T>(ContentListItem contentListItem, Action<T> action) where T : ContentItem
        {
            var contentItem = contentListItem.ContentItem as T;
            if (contentItem != null)
            {
                action(contentItem);
            }
        }
    }
}
