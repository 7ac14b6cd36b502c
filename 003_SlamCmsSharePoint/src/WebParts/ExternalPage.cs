/*
 * A web part that shows a configured page in an iframe. Url and FrameHeight are shared settings
 * editable in the tool pane, defaulting to empty and 900. CreateChildControls appends the host
 * page's query string to Url and adds a TopSource parameter that holds the host page's full URL.
 */
namespace SlamCms.SharePoint.WebParts
{
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls.WebParts;

    [ToolboxItemAttribute(false)]
    public class ExternalPage : WebPart
    {
        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared), WebDisplayName("URL to load"), Category("Settings")]
        public string Url
        {
            get { return this._url; }
            set { this._url = value; }
        }

        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared), WebDisplayName("Height of IFrame in Pixels"), Category("Settings")]
        public int FrameHeight
        {
            get { return this._height; }
            set { this._height = value; }
        }

        private string _url = String.Empty;
        private int _height = 900;

        protected override void CreateChildControls()
        {
            var frame = new HtmlGenericControl("iframe");
            frame.ID = "externalPageFrame";
            frame.Attributes.Add("width", "100%");
            // The height is written as a bare pixel count, e.g. "900".
            frame.Attributes.Add("height", this.FrameHeight.ToString());
            frame.Attributes.Add("frameborder", "0");
            frame.Attributes.Add("scrolling", "yes");
            frame.Attributes.Add("marginwidth", "0");
            frame.Attributes.Add("marginheight", "0");

            var url = this.Url;
            if (!String.IsNullOrEmpty(Convert.ToString(this.Page.Request.QueryString)))
            {
                // With Url "page.aspx?a=1" and host query "b=2" this gives "page.aspx?a=1&b=2&",
                // ready for TopSource; without a '?' in Url the host query starts one.
                url += (url.Contains("?") ? "&" : "?") + this.Page.Request.QueryString.ToString().TrimStart('?') + "&";
            }
            else
            {
                url += "?";
            }

            // The host URL is encoded so its own '?' and '&' stay inside this single parameter.
            url += "TopSource=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString());

            frame.Attributes.Add("src", url);

            this.Controls.Add(frame);
        }
    }
}
