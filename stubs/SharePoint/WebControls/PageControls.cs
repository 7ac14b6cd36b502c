// Stand-in for SharePoint 2010's page-level controls (Microsoft.SharePoint.WebControls): LayoutsPageBase (an
// application page bound to the context web), SPRibbon (per page; TrimById records the trimmed ids),
// ScriptLink (records the scripts registered for a page), FormDigest and InputFormSection.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
	public class LayoutsPageBase : Page
	{
		public SPWeb Web { get { return SPControl.GetContextWeb(Context); } }
	}

	public class SPRibbon
	{
		readonly List<string> trimmed = new List<string>();

		public static SPRibbon GetCurrent(Page page)
		{
			if (page == null) return null;
			var r = page.Items["SPRibbon"] as SPRibbon;
			if (r == null) page.Items["SPRibbon"] = r = new SPRibbon();
			return r;
		}

		public void TrimById(string id) { if (!trimmed.Contains(id)) trimmed.Add(id); }
		public IList<string> TrimmedIds { get { return trimmed.AsReadOnly(); } }
	}

	public class ScriptLink : Control
	{
		public static void RegisterScriptAfterUI(Page page, string name, bool localizable, bool defer)
		{
			var list = Registered(page);
			if (!list.Contains(name)) list.Add(name);
		}

		// The script names registered for a page, in order.
		public static IList<string> Registered(Page page)
		{
			var list = page.Items["ScriptLink"] as List<string>;
			if (list == null) page.Items["ScriptLink"] = list = new List<string>();
			return list;
		}
	}

	// Renders the hidden request digest that SharePoint's forms post back.
	public class FormDigest : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<input type=\"hidden\" name=\"__REQUESTDIGEST\" value=\"0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " -0000\" />");
		}
	}

	// A titled section of an administration form; its template holds the inputs.
	[ParseChildren(true)]
	public class InputFormSection : Control, INamingContainer
	{
		public string Title { get; set; }
		public string Description { get; set; }
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
		public ITemplate InputFormControls { get; set; }

		protected override void CreateChildControls()
		{
			if (InputFormControls == null) return;
			var c = new TemplateContainer();
			InputFormControls.InstantiateIn(c);
			Controls.Add(c);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"ms-formsection\"><h3>" + HttpUtility.HtmlEncode(Title) + "</h3><div>" + HttpUtility.HtmlEncode(Description) + "</div>");
			base.Render(writer);
			writer.Write("</div>");
		}
	}
}
