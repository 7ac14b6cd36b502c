using System.Web;
using System.Web.Mvc;
using SlamCms.Common;

namespace SlamCms.Areas.Default.Views.Shared.DisplayTemplates
{
	public partial class TagTreeNode
	{
		/// <summary>
		/// Text written after a tag's name: its content item count in parentheses, e.g. " (12)",
		/// once the count has been set by UpdateContentItemCount; nothing before that.
		/// </summary>
		protected IHtmlString GetAdditionalText(SlamCms.Data.TagTreeNode node)
		{
			var count = (int?)node.ContentItemCount;
			if (!count.HasValue)
			{
				return MvcHtmlString.Empty;
			}

			return " <span class=\"count\">({0})</span>".F(count.Value).ToHtml();
		}
	}
}
