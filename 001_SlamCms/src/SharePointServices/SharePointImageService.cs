using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SlamCms.Common;

namespace SlamCms.SharePointServices
{
    /// <summary>
    /// Image cache stored under App_Data: the original as fetched from SharePoint (keyed by hashed
    /// folder plus file name, like SharePointDocumentService) and, beside it, one resized copy per
    /// size, crop and quality asked for.
    /// </summary>
    public class SharePointImageService : SharePointServiceBase
    {
        private static readonly object _processLock = new object();
        private readonly HttpContextBase httpContext;

        public SharePointImageService(HttpContextBase httpContext)
        {
            this.httpContext = httpContext;
        }

        #region Overrides of SharePointServiceBase

        protected override string FolderVirtualPath
        {
            get { return "~/App_Data/Images/"; }
        }
        #endregion

        /// <summary>
        /// The URL of the Default area's SharepointImage action serving this image at this size;
        /// only arguments that differ from the action's defaults are added to the query string.
        /// </summary>
        public string RetrieveUrl(string url, int width = 0, int height = 0, bool crop = false, int quality = 95, bool alwaysProcess = false)
        {
            var routeValues = new RouteValueDictionary { { "area", "default" }, { "url", url } };
            if (width > 0) routeValues["width"] = width;
            if (height > 0) routeValues["height"] = height;
            if (crop) routeValues["crop"] = true;
            if (quality != 95) routeValues["quality"] = quality;
            if (alwaysProcess) routeValues["alwaysProcess"] = true;

            var requestContext = httpContext.Request.RequestContext ?? new RequestContext(httpContext, new RouteData());
            return new UrlHelper(requestContext).Action("Index", "SharepointImage", routeValues);
        }

        /// <summary>
        /// The image, fetched from SharePoint when not cached (or marked dirty). With no width or
        /// height and alwaysProcess false the original is returned; otherwise a copy scaled to fit
        /// width x height (one of them may be 0 to follow the other), or with crop to fill it
        /// exactly, re-encoded at quality for JPEG. Throws FileNotFoundException when the image
        /// could not be fetched; the caller owns the returned Content stream.
        /// </summary>
        public FileData Retrieve(string url, int width = 0, int height = 0, bool crop = false, int quality = 95, bool alwaysProcess = false)
        {
            var originalFilePath = LocalFilePath(url);
            if (MustDownloadFile(originalFilePath))
            {
                Download(GetAbsoluteUrl(url), originalFilePath);
            }

            if ((width <= 0 && height <= 0 && !alwaysProcess) || !File.Exists(originalFilePath))
            {
                return RetrieveFileFromFileSystem(originalFilePath);
            }

            var suffix = "_{0}x{1}{2}_q{3}".F(Math.Max(width, 0), Math.Max(height, 0), crop && width > 0 && height > 0 ? "_crop" : "", quality);
            var processedFilePath = Path.Combine(Path.GetDirectoryName(originalFilePath),
                Path.GetFileNameWithoutExtension(originalFilePath) + suffix + Path.GetExtension(originalFilePath));

            lock (_processLock)
            {
                // A copy older than the original (fetched again since) is made again.
                if (!File.Exists(processedFilePath) || File.GetLastWriteTimeUtc(processedFilePath) < File.GetLastWriteTimeUtc(originalFilePath))
                {
                    Process(originalFilePath, processedFilePath, width, height, crop, quality);
                }
            }

            var data = RetrieveFileFromFileSystem(processedFilePath);
            var originalMetadata = GetFileMetadata(originalFilePath);
            if (originalMetadata != null && !originalMetadata.Tag.IsNullOrEmpty())
            {
                data.Tag = originalMetadata.Tag + suffix;
            }
            return data;
        }

        protected string LocalFilePath(string url)
        {
            url = "~/" + url.TrimStart('/');
            var folder = VirtualPathUtility.GetDirectory(url).GetMD5Hash();
            var filename = VirtualPathUtility.GetFileName(url);
            return httpContext.Server.MapPath(FolderVirtualPath + folder + "/" + filename);
        }

        private static void Process(string originalFilePath, string processedFilePath, int width, int height, bool crop, int quality)
        {
            using (var originalStream = File.OpenRead(originalFilePath))
            using (var original = Image.FromStream(originalStream))
            {
                Image processed;
                if (width > 0 && height > 0 && crop)
                {
                    processed = original.ResizeAndCrop(width, height);
                }
                else
                {
                    // Fit inside the box, keeping the aspect ratio; a missing side follows the other.
                    var scale = 1.0;
                    if (width > 0 && height > 0)
                        scale = Math.Min((double)width / original.Width, (double)height / original.Height);
                    else if (width > 0)
                        scale = (double)width / original.Width;
                    else if (height > 0)
                        scale = (double)height / original.Height;
                    processed = original.Resize(Math.Max(1, (int)Math.Round(original.Width * scale)), Math.Max(1, (int)Math.Round(original.Height * scale)));
                }

                using (processed)
                using (var content = processed.ToStream(GetSaveFormat(original.RawFormat), quality))
                {
                    // Written aside and then moved, so a reader never sees a half-written file.
                    var temporaryFilePath = processedFilePath + ".tmp";
                    using (var file = File.Open(temporaryFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        content.CopyTo(file, 4096);
                    }
                    if (File.Exists(processedFilePath))
                    {
                        File.Delete(processedFilePath);
                    }
                    File.Move(temporaryFilePath, processedFilePath);
                }
            }
        }

        /// <summary>
        /// The original's format when it is one of the usual web formats, otherwise PNG.
        /// </summary>
        private static ImageFormat GetSaveFormat(ImageFormat rawFormat)
        {
            foreach (var format in new[] { ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Bmp })
            {
                if (format.Guid == rawFormat.Guid)
                    return format;
            }
            return ImageFormat.Png;
        }
    }
}
