using System.Web.Mvc;
using SlamCms.Web.Mvc;

namespace SlamCms.Web
{
	/// <summary>
	/// The state of a tag browser request: which browser (route) it is, the tags chosen in the
	/// order they were chosen, and the page. Bound by TagBrowserParametersModelBinder.
	/// </summary>
	[ModelBinder(typeof(TagBrowserParametersModelBinder))]
	public class TagBrowserParameters
	{
		/// <summary>
		/// Route data token that MapTagBrowser sets to the tag browser id.
		/// </summary>
		public const string TagBrowserIdDataToken = "TagBrowserId";

		/// <summary>
		/// Route value holding the filtered tags, separated by '/'.
		/// </summary>
		public const string TagsKey = "tags";

		/// <summary>
		/// Query string value holding the page number.
		/// </summary>
		public const string PageKey = "page";

		public TagBrowserParameters()
		{
			FilteredTags = new string[0];
			PageNumber = 1;
		}

		public string TagBrowserId { get; set; }

		public string[] FilteredTags { get; set; }

		/// <summary>
		/// The most recently chosen tag, or null when no tag is filtered.
		/// </summary>
		public string LastFilteredTag
		{
			get { return FilteredTags != null && FilteredTags.Length > 0 ? FilteredTags[FilteredTags.Length - 1] : null; }
		}

		public int PageNumber { get; set; }
	}
}
