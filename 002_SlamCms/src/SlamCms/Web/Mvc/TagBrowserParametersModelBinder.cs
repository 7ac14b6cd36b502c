using System;
using System.Linq;
using System.Web.Mvc;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Builds TagBrowserParameters from the route of a tag browser: the browser id from the route's
	/// data tokens, the tags from the "tags" value ('/' or ',' separated, duplicates dropped, order
	/// kept) and the page from the "page" value (1 when missing or not a positive number).
	/// </summary>
	public class TagBrowserParametersModelBinder : IModelBinder
	{
		public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
		{
			var parameters = new TagBrowserParameters();

			object tagBrowserId;
			if (controllerContext.RouteData.DataTokens.TryGetValue(TagBrowserParameters.TagBrowserIdDataToken, out tagBrowserId) && tagBrowserId != null)
			{
				parameters.TagBrowserId = tagBrowserId.ToString();
			}

			var tags = bindingContext.ValueProvider.GetValue(TagBrowserParameters.TagsKey);
			if (tags != null && tags.AttemptedValue != null)
			{
				parameters.FilteredTags = tags.AttemptedValue
					.Split("/,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
					.Distinct(StringComparer.Ordinal)
					.ToArray();
			}

			var page = bindingContext.ValueProvider.GetValue(TagBrowserParameters.PageKey);
			int pageNumber;
			if (page != null && int.TryParse(page.AttemptedValue, out pageNumber) && pageNumber > 0)
			{
				parameters.PageNumber = pageNumber;
			}

			return parameters;
		}
	}
}
