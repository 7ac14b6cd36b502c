// Stands in for SharePoint 2010's web services: the SlamCms redirector page
// (_layouts/SlamCMS/Redirector.aspx) that sends a request for a content item's document to the
// document's file.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// Redirector.aspx?to=document&amp;id={SLAM id}&amp;state=draft|live answers 302 with the URL of
    /// the file of the document library item whose "SLAM ID" field is id. The stand-in keeps no
    /// file versions, so both states get the current file, as SharePoint does for an item with no
    /// published version. An unknown id gives 404; any other "to" gives 400.
    /// </summary>
    public class RedirectorPage
    {
        public const string SlamIdField = "SLAM_x0020_ID";

        private readonly ListStore _store;

        public RedirectorPage(ListStore store)
        {
            _store = store;
        }

        public static bool Handles(string path)
        {
            return path.EndsWith("/_layouts/SlamCMS/Redirector.aspx", StringComparison.OrdinalIgnoreCase);
        }

        public void Invoke(HttpListenerContext context)
        {
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            var to = query["to"] ?? "";
            if (!string.Equals(to, "document", StringComparison.OrdinalIgnoreCase))
            {
                Write(context.Response, HttpStatusCode.BadRequest, "The redirector here only goes to documents, not to \"" + to + "\".");
                return;
            }

            var slamId = (query["id"] ?? "").Trim();
            var item = slamId.Length == 0 ? null : _store.Lists
                .Where(l => l.IsDocumentLibrary)
                .SelectMany(l => l.Items)
                .FirstOrDefault(i => string.Equals(SharePointList.GetField(i, SlamIdField), slamId, StringComparison.OrdinalIgnoreCase) && i.Attribute("FileRef") != null);
            if (item == null)
            {
                Write(context.Response, HttpStatusCode.NotFound, "Retrieve document failed. SlamId " + slamId + " does not match a document library item.");
                return;
            }

            var location = new Uri(context.Request.Url, Uri.EscapeUriString((string)item.Attribute("FileRef")));
            context.Response.Redirect(location.AbsoluteUri);
            Write(context.Response, HttpStatusCode.Redirect, "Object moved to " + location.AbsoluteUri);
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
