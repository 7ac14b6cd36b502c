/*
 * On load, the control registers the jQuery and DataTables scripts and adds a stylesheet link to
 * the page header once. It then writes an inline script that passes six values to initializeTable:
 * container ID, page size, user name, status filter, web ID and day range.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;

namespace SlamCms.SharePoint.Publishing.WebParts
{
	public class PublishingSiteContentUserControl : System.Web.UI.UserControl
	{
		#region Controls  

		protected System.Web.UI.HtmlControls.HtmlGenericControl ContentTableContainer;
		protected System.Web.UI.WebControls.Literal ltInitScript;
		#endregion Controls

		public int PageSize { get; set; }

		public PublishingContentStatus StatustToShow { get; set; }

		public int DaysScope { get; set; }
		
		protected void Page_Load(object sender, EventArgs e)
		{
			// load resources
			this.Page.ClientScript.RegisterClientScriptInclude("jquery", this.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));

			this.Page.ClientScript.RegisterClientScriptInclude("datatables", this.ResolveUrl("~/_layouts/inc/jquery.dataTables.js"));

			// add stylesheet
			AddCssInclude("/Style Library/SlamCMS/css/SlamCMS_table.css");

			// build script
			ltInitScript.Text = string.Format(@"<script type=""text/javascript"">{0}</script>", GetScript());
		}

		private void AddCssInclude(string url)
		{
			// The full link markup is built first because it doubles as the key for the duplicate
			// check, so a second copy of this control on the page adds no second link.
			string include = string.Format(@"<link rel=""stylesheet"" type=""text/css"" href=""{0}"" media=""all"" />", this.ResolveUrl(url));

			//  check the linkes aren't alreay there
			if (!this.Page.Header.Controls.Cast<System.Web.UI.Control>().OfType<System.Web.UI.LiteralControl>().Any(c => c.Text == include))
			{
				this.Page.Header.Controls.Add(new System.Web.UI.LiteralControl(include));
			}
		}

		private string GetScript()
		{
			string statusToShow = "";

			// All and any other value give an empty string.
			switch (StatustToShow)
			{
				case PublishingContentStatus.Draft:
					statusToShow = "Draft";
					break;
				case PublishingContentStatus.Published:
					statusToShow = "Published";
					break;
				default:
					statusToShow = "";
					break;
			}

			string userID = System.Web.HttpContext.Current.User.Identity.Name.Contains("|") ? System.Web.HttpContext.Current.User.Identity.Name.Split('|').Last() : System.Web.HttpContext.Current.User.Identity.Name;

			return string.Format(@"$(document).ready(initializeTable('{0}',{1},'{2}','{3}','{4}',{5}));", ContentTableContainer.ClientID, PageSize, userID.Replace(@"\", @"\\").Replace("'", @"\'"), statusToShow, SPContext.Current.Web.ID.ToString(), this.DaysScope);

		}
	
	}

	public enum PublishingContentStatus
	{
		All = 0,
		Published = 1,
		Draft = 2

	}


}
