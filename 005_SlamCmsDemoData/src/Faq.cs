/*
 * A content item holding a question, its answer and a thumbnail image URL.
 */
using SlamCms.Data;

namespace SlamCmsDemo.Data
{
    public class Faq : ContentItem
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public string ThumbnailImageUrl { get; set; }
    }
}
