/*
 * Hosts a user control inside a SharePoint web part. The two shared tool-pane settings are copied
 * onto the control when its child controls are built. Switching edit mode calls the users, core
 * and tags invalidate methods on SlamCmsContext.Data.Cache.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.ComponentModel;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.Publishing.WebParts
{
	[ToolboxItemAttribute(false)]
    public class PublisherManager : WebPart
	{
		#region Fields

		private const string _ascxPath = @"~/_CONTROLTEMPLATES/SlamCms.SharePoint.Publishing.WebParts/PublisherManager/PublisherManager.ascx";

		private int _pageSize = 20;

		private string _keywords = "";

		#endregion Fields

		#region Properties

		/// <summary>
		/// Shared personalization stores one value for every user of the page, and WebBrowsable
		/// shows the setting in the tool pane under the given category.
		/// </summary>
		[WebBrowsable(true),
		Category("Content Display Settings"),
		WebDisplayName("Number of items per page"),
		Personalizable(PersonalizationScope.Shared)]
		public int PageSize
		{
			get
			{
				return _pageSize;
			}
			set
			{
				_pageSize = value;
			}
		}

		[WebBrowsable(true),
		Category("Content Display Settings"),
		WebDisplayName("Keywords use to identified sharepoint groups"),
		Personalizable(PersonalizationScope.Shared)]
		public string Keywords
		{
			get
			{
				return _keywords;
			}
			set
			{
				_keywords = value;
			}
		}
				
		#endregion Properties

		#region Methods (2)

		//Part Webpart Methods (2)

		/// <summary>
		/// Creates the child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			PublisherManagerControl control = this.Page.LoadControl(_ascxPath) as PublisherManagerControl;

			// Both settings are assigned before Controls.Add, because adding a control can run its
			// lifecycle events up to the page's current stage at once.
			control.Keywords = this.Keywords;

			control.PageSize = this.PageSize;			

			Controls.Add(control);
		}

		protected override void OnEditModeChanged(EventArgs e)
		{
			SlamCmsContext.Data.Cache.InvalidateUsers();
			SlamCmsContext.Data.Cache.InvalidateCore();
			SlamCmsContext.Data.Cache.InvalidateTags();

		}
		#endregion Methods

	}
}
