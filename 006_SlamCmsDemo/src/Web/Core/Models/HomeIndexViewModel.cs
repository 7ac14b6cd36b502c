/*
 * Holds the two lists on the home page: recent content and FAQs.
 */
namespace SlamCmsDemo.Web.Core.Models
{
    public class HomeIndexViewModel
    {
        public ContentList FreshestContent { get; set; }
        public ContentList TopQuestions { get; set; }
    }
}
