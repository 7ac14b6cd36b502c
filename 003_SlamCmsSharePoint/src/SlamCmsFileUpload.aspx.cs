/*
 * Takes the first posted file and saves it into a document library chosen by the libraryID request
 * value. The library is found by searching every web of the current site collection. The stored
 * name is uniqueName plus the original extension when uniqueName is given; otherwise it is the
 * name value with anything before the last '/' dropped. A subFolder value, with slashes removed,
 * names a folder added under the library root. Nothing is saved when no file is posted or no web
 * contains the list.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.IO;

namespace SlamCms.SharePoint
{
    public partial class SlamCmsFileUpload : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.Request.Files.Count > 0)
            {
                HttpPostedFile currentfile = this.Request.Files[0];

                // The whole stream is read into one buffer sized by its length, so that length
                // must fit in an int.
                int bufferLength = (int)currentfile.InputStream.Length;
                byte[] bufferBytes = new byte[bufferLength];
                currentfile.InputStream.Read(bufferBytes, 0, bufferBytes.Length);

                string fileName = this.Request["name"] != null ? this.Request["name"] : string.Empty;
                string uploadedFileName = this.Request["name"] != null ? this.Request["name"] : string.Empty;
                string uniqueId = this.Request["uniqueName"] != null ? this.Request["uniqueName"] : string.Empty;
                string listId = this.Request["libraryID"] != null ? this.Request["libraryID"] : string.Empty;
                string subFolder = this.Request["subFolder"] != null ? this.Request["subFolder"] : string.Empty;

                // For example, name "report.pdf" with uniqueName "u1" is stored as "u1.pdf".
                if (!string.IsNullOrEmpty(uniqueId))
                    uploadedFileName = string.Concat(uniqueId, Path.GetExtension(fileName));
       
                var docLibrary = GetDocumentLibrary(listId);

                if (docLibrary != null)
                {
                    docLibrary.ParentWeb.AllowUnsafeUpdates = true;

                    SPFolder currentFolder = null;
                    if (!string.IsNullOrEmpty(subFolder))
                    {
                        // Slashes are stripped, so "a/b" becomes one folder named "ab" directly
                        // under the root.
                        currentFolder = docLibrary.RootFolder.SubFolders.Add(subFolder.Replace("/", string.Empty));
                    }
                    else
                    {
                        currentFolder = docLibrary.RootFolder;
                    }

                    // The true argument overwrites an existing file with the same name.
                    currentFolder.Files.Add(uploadedFileName.Substring(uploadedFileName.LastIndexOf('/') + 1), bufferBytes, true);

                    docLibrary.ParentWeb.AllowUnsafeUpdates = false;
                    docLibrary.ParentWeb.Dispose();
                }
            }
        }

        /// <summary>
        /// Each web is probed under elevated privileges. A web without the list throws, and the
        /// empty catch moves on to the next one. A malformed libraryID fails for every web, leaving
        /// webId empty, so null is returned. The list is then opened through the current user's
        /// site.
        /// </summary>
        private SPList GetDocumentLibrary(string listId)
        {
            var site = this.Web;
            SPList documentList = null;
            Guid webId = Guid.Empty;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (var site2 = new SPSite(site.Site.ID))
                    foreach (SPWeb web in site2.AllWebs)
                    {
                        try
                        {
                            web.Lists.GetList(new Guid(listId), false);
                            webId = web.ID;
                        }
                        catch
                        {
                        }
                        web.Dispose();
                    }
            });

            if (webId != Guid.Empty)
                documentList = site.Site.OpenWeb(webId).Lists.GetList(new Guid(listId), false);

            return documentList;
        }
    }
}
