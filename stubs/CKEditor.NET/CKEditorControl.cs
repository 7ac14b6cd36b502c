// Stand-in for CKEditor.NET's CKEditorControl: a multi-line text box whose value posts back as
// the HTML text, rendered with the script that turns it into a CKEditor loaded from BasePath.
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CKEditor.NET
{
	public class CKEditorControl : TextBox
	{
		public CKEditorControl()
		{
			TextMode = TextBoxMode.MultiLine;
			BasePath = "~/ckeditor";
		}

		public string BasePath { get; set; }
		public string CustomConfig { get; set; }
		public string FilebrowserBrowseUrl { get; set; }
		public string FilebrowserImageBrowseUrl { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			var basePath = ResolveUrl(BasePath).TrimEnd('/');
			writer.Write("<script type=\"text/javascript\" src=\"{0}/ckeditor.js\"></script>", HttpUtility.HtmlAttributeEncode(basePath));
			writer.Write("<script type=\"text/javascript\">CKEDITOR.replace('{0}', {{ customConfig: '{1}', filebrowserBrowseUrl: '{2}', filebrowserImageBrowseUrl: '{3}' }});</script>",
				ClientID, HttpUtility.JavaScriptStringEncode(CustomConfig ?? ""),
				HttpUtility.JavaScriptStringEncode(FilebrowserBrowseUrl ?? ""), HttpUtility.JavaScriptStringEncode(FilebrowserImageBrowseUrl ?? ""));
		}
	}
}
