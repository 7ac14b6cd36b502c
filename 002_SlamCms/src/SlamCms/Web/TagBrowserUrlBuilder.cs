using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;

namespace SlamCms.Web
{
	/// <summary>
	/// Builds links to a tag browser route registered by MapTagBrowser. Adding or removing tags
	/// goes back to page 1. The current request's route values are not reused, so the link holds
	/// only the tags and page set here.
	/// </summary>
	public class TagBrowserUrlBuilder
	{
		private readonly UrlHelper _urlHelper;
		private readonly string _tagBrowserId;
		private readonly List<string> _tags;
		private int _page;

		public TagBrowserUrlBuilder(UrlHelper urlHelper, string tagBrowserId, IEnumerable<string> tags = null, int page = 1)
		{
			if (urlHelper == null)
				throw new ArgumentNullException("urlHelper");
			if (string.IsNullOrEmpty(tagBrowserId))
				throw new ArgumentNullException("tagBrowserId", "The tag browser id is missing; map the route with MapTagBrowser.");

			_urlHelper = urlHelper;
			_tagBrowserId = tagBrowserId;
			_tags = new List<string>();
			_page = page;
			AddTagsInternal(tags);
		}

		public TagBrowserUrlBuilder AddTags(params string[] tags)
		{
			AddTagsInternal(tags);
			_page = 1;
			return this;
		}

		public TagBrowserUrlBuilder RemoveTags(params string[] tags)
		{
			if (tags != null)
				_tags.RemoveAll(t => tags.Contains(t, StringComparer.Ordinal));
			_page = 1;
			return this;
		}

		public TagBrowserUrlBuilder Page(int page)
		{
			_page = page;
			return this;
		}

		public string Render()
		{
			var values = new RouteValueDictionary();
			if (_tags.Count > 0)
				values[TagBrowserParameters.TagsKey] = string.Join("/", _tags);
			if (_page > 1)
				values[TagBrowserParameters.PageKey] = _page;

			// An empty RouteData keeps the current request's values (such as its tags) out of the
			// generated link.
			var requestContext = new RequestContext(_urlHelper.RequestContext.HttpContext, new RouteData());
			var virtualPath = _urlHelper.RouteCollection.GetVirtualPath(requestContext, _tagBrowserId, values);
			if (virtualPath == null)
				throw new InvalidOperationException("No route found for the tag browser " + _tagBrowserId + ".");

			return virtualPath.VirtualPath;
		}

		public override string ToString()
		{
			return Render();
		}

		private void AddTagsInternal(IEnumerable<string> tags)
		{
			if (tags == null)
				return;

			foreach (var tag in tags)
			{
				if (!string.IsNullOrWhiteSpace(tag) && !_tags.Contains(tag, StringComparer.Ordinal))
					_tags.Add(tag);
			}
		}
	}
}
