using System.Web.Mvc;

namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Holds a typed ViewData for a model, so a helper can render that model in the current view
	/// context.
	/// </summary>
	public class ViewDataContainer<TModel> : IViewDataContainer
	{
		public ViewDataContainer(TModel model)
		{
			ViewData = new ViewDataDictionary<TModel>(model);
		}

		public ViewDataDictionary ViewData { get; set; }
	}
}
