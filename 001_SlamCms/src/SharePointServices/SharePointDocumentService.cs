/*
 * Serves SharePoint documents through a local file cache under ~/App_Data/Documents. Retrieve maps
 * a URL to a local path, downloads through the base class only when the metadata or a missing file
 * calls for it, and returns the local copy. Save and Delete change the remote library and then
 * mark cached copies dirty, so the next Retrieve downloads again. An HttpContextBase is required
 * because every local path comes from Server.MapPath.
 */
using System;
using System.IO;
using System.Web;
using SlamCms.Common;
using SlamCms.Configuration;

namespace SlamCms.SharePointServices
{
    public class SharePointDocumentService : SharePointServiceBase
    {
        private readonly HttpContextBase httpContext;

        public SharePointDocumentService(HttpContextBase httpContext)
        {
            this.httpContext = httpContext;
        }

        #region Overrides of SharePointServiceBase

        protected override string FolderVirtualPath
        {
            get { return "~/App_Data/Documents/"; }
        }
        #endregion

        public string RetrieveUrl(string url)
        {
            var ret = "{0}".F(url);
            return ret;
        }

        public FileData Retrieve(string url, string localFileName = null)
        {
            // A caller-supplied localFileName replaces the hashed default path. Invalidate always
            // looks under the default path, so copies stored under a custom name are not marked
            // dirty by Save or Delete.
            var localFilePath = LocalFilePath(url, localFileName);
            if (MustDownloadFile(localFilePath))
            {
                var remoteFilePath = RemoteFileUrl(url);
                Download(remoteFilePath, localFilePath);
            }
            return RetrieveFileFromFileSystem(localFilePath);
        }

        public void Save(string url, Stream file)
        {
            SaveInternal(url, file);
            Invalidate(url);
        }

        public void Delete(string url)
        {
            DeleteInternal(url);
            Invalidate(url);
        }

        public void Invalidate(string url)
        {
            var localfilePath = LocalFilePath(url);
            var directoryName = Path.GetDirectoryName(localfilePath);
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(localfilePath);
            var extension = Path.GetExtension(localfilePath);
            // For .../file.pdf the pattern is file*.pdf, searched recursively under the file's
            // cache folder, so derived copies such as file_crop.pdf are also marked dirty.
            // Metadata side files are skipped, and files without a metadata file are left
            // unchanged by UpdateMetadata.
            var pattern = filenameWithoutExtension + "*" + extension;

            // Find any file that starts with the filename. this covers any crops / permutations of the file
            var directory = new DirectoryInfo(directoryName);
            // Nothing has been cached for this folder yet, so there is nothing to invalidate.
            if (!directory.Exists)
            {
                return;
            }
            var filesToBeInvalidated = directory.GetFiles(pattern, SearchOption.AllDirectories);
            foreach (var fileInfo in filesToBeInvalidated)
            {
                if (fileInfo.Extension == ".metadata")
                {
                    continue;
                }
                UpdateMetadata(fileInfo.FullName, m => m.IsDirty = true);
            }
        }

        public void InvalidateByPattern(string pattern)
        {
            // This does the same marking as Invalidate, but across the whole cache root with a
            // caller-given wildcard pattern. It does not check that the folder exists, so GetFiles
            // throws if the cache root is missing.
            var directoryName = httpContext.Server.MapPath(FolderVirtualPath);
            var directory = new DirectoryInfo(directoryName);
            var filesToBeInvalidated = directory.GetFiles(pattern, SearchOption.AllDirectories);
            foreach (var fileInfo in filesToBeInvalidated)
            {
                if (fileInfo.Extension == ".metadata")
                {
                    continue;
                }
                UpdateMetadata(fileInfo.FullName, m => m.IsDirty = true);
            }
        }

        protected string LocalFilePath(string url, string localFileName = null)
        {
            string localfileName;
            if (!localFileName.IsNullOrEmpty())
            {
                localfileName = localFileName.TrimStart('/');
            }
            else
            {
                // With the default mapping, /Docs/Sub/a.pdf becomes ~/Docs/Sub/a.pdf, and its
                // directory ~/Docs/Sub/ is hashed with GetMD5Hash. The result is
                // ~/App_Data/Documents/<hash>/a.pdf, so same-named files in different folders land
                // in different cache folders.
                url = "~/" + url.TrimStart('/');
                var folder = VirtualPathUtility.GetDirectory(url).GetMD5Hash();
                var filename = VirtualPathUtility.GetFileName(url);
                localfileName = folder + "/" + filename;
            }
            var filePath = httpContext.Server.MapPath(FolderVirtualPath + localfileName);
            return filePath;
        }

        protected string RemoteFileUrl(string url)
        {
            return GetAbsoluteUrl(url);
        }
    }
}
