/*
 * Renders an iframe that sends the installed versions of the front end, core, SharePoint and Slam
 * assemblies, together with the current web's SlamCmsId, to a remote version-check page.
 * GetVersion collects the versions by calling the front end's _admin/version REST endpoint through
 * APIVersion and by reading the file versions of local assemblies, and the result is cached across
 * requests. Any failure on that path replaces the iframe with a short text message.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections.Specialized;
using SlamCms.Configuration;
using System.Net;
using RestSharp;
using System.Diagnostics;
using System.Reflection;
using Slam;
using System.Linq;

namespace SlamCms.SharePoint.WebParts
{
    /// <summary>
    /// A web part that request the version of the SlamCms settings and updates between the environment.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class VersionCheck : WebPart
    {
        #region Overrides
        protected override void CreateChildControls()
        {
            string strCButId = "";

            // These are the properties of the current web, not of the web application; a missing
            // SlamCmsId leaves an empty segment in the URL path.
            StringDictionary webAppProperties = SPContext.Current.Web.Properties;
            if (webAppProperties["SlamCmsId"] != null)
            {
                strCButId = webAppProperties["SlamCmsId"];
            }

            try
            {
                Version ver;
                // A single key serves all sites, with a ten-hour sliding expiration, so the REST
                // call repeats only after the entry goes unread for ten hours or is evicted; a
                // failed fetch throws before Add, so nothing is cached and the next render
                // retries.
                if (HttpRuntime.Cache.Get("SlamCmsVersions") != null)
                {
                    ver = HttpRuntime.Cache.Get("SlamCmsVersions") as Version;
                }
                else
                {
                    ver = GetVersion();
                    HttpRuntime.Cache.Add("SlamCmsVersions", ver, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(10, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
                }

                HtmlGenericControl frame = new HtmlGenericControl("iframe");
                frame.ID = "versionCheckFrame";
                frame.Attributes.Add("width", "100%");
                frame.Attributes.Add("height", "230");
                frame.Attributes.Add("frameborder", "0");
                frame.Attributes.Add("scrolling", "yes");
                frame.Attributes.Add("marginwidth", "0");
                frame.Attributes.Add("marginheight", "0");

                // The SlamCmsId becomes a path segment and the four versions become query
                // parameters; a null version appears as an empty value.
                string url = string.Format("http://versions.example/checkversion/{0}?Frontend={1}&SharePoint={2}&Core={3}&Slam={4}",
                strCButId,
                ver.FrontEnd, ver.SharePoint, ver.Core, ver.Slam);

                frame.Attributes.Add("src", url);

                Controls.Add(frame);
            }
            catch (Exception)
            {
                //Error message unable to recover ouput.
                HtmlGenericControl frame = new HtmlGenericControl("div");
                frame.InnerHtml = "The version can not be displayed.";

                Controls.Add(frame);
            }
        }
        #endregion

        #region Logic
        private Version GetVersion()
        {
            Version model = new Version();

            VersionResult result = APIVersion();

            // Core and FrontEnd come from the remote reply; a reply lacking either object throws
            // here, and CreateChildControls turns that into the text message.
            model.Core = result.SlamCmsCore.AssemblyVersion;
            model.FrontEnd = result.SlamCms.AssemblyVersion;
            // ProductVersion of the file that holds this web part's own assembly.
            model.SharePoint = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            // The Slam version is read from the first loaded non-dynamic assembly whose file path
            // ends in Slam.dll; dynamic assemblies are filtered out before their Location is read.
            Assembly Slam = AppDomain.CurrentDomain.GetAssemblies()
                .Where(o => !o.IsDynamic && o.Location.EndsWith("Slam.dll"))
                .FirstOrDefault();

            if (Slam != null)
            {
                model.Slam = FileVersionInfo.GetVersionInfo(Slam.Location).ProductVersion;
            }
            else
            {
                model.Slam = string.Empty;
            }

            


            return model;
        }

        private VersionResult APIVersion()
        {

            RestRequest request = new RestRequest("_admin/version");
            // The trailing slash is removed from the configured front-end URL before the relative
            // _admin/version path is added.
            RestClient client = new RestClient(ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/'));

            var response = client.Execute<VersionResult>(request);
            // Any status other than 200 throws, and the exception reaches the catch in
            // CreateChildControls.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("There was an issue getting versions from " + client.BaseUrl);
            }

            return response.Data;
        }
        #endregion
    }

    public class Version
    {
        public string FrontEnd { get; set; }
        public string Core { get; set; }
        public string SharePoint { get; set; }
        public string Slam { get; set; }
    }

    /// <summary>
    /// Property names match the JSON objects in the version reply; only AssemblyVersion of each is
    /// read.
    /// </summary>
    public class VersionResult
    {
        public APIVersion SlamCms { get; set; }
        public APIVersion SlamCmsCore { get; set; }
    }

    public class APIVersion
    {
        public string AssemblyVersion { get; set; }
        public string ProductVersion { get; set; }
        public string FileVersion { get; set; }
    }
}
