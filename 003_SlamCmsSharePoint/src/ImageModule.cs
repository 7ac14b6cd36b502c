/*
 * Intercepts requests for SharePoint images whose query string asks for a width or height. It
 * loads the file from the current web and resizes it, cropping when crop=true and both sides are
 * given. It writes the re-encoded image and ends the request. Any request it cannot handle
 * continues down the pipeline untouched.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using Microsoft.SharePoint;
using SlamCms.Common;

namespace SlamCms.SharePoint
{
    /// <summary>
    /// HTTP module registered by the image module feature: a request for a SharePoint image with
    /// width and/or height in its query string (crop and quality too, as the front end's
    /// SharepointImage action takes them) is answered with the image resized; other requests pass.
    /// </summary>
    public class ImageModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.PostAuthenticateRequest += OnPostAuthenticateRequest;
        }

        public void Dispose() { }

        private void OnPostAuthenticateRequest(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var request = application.Request;
            // Only the four known extensions yield a format. Anything else yields null and the
            // request passes through.
            var format = GetFormat(Path.GetExtension(request.FilePath));
            int width, height, quality;
            // A failed parse leaves 0, so a missing, non-numeric or negative side counts as
            // absent.
            int.TryParse(request.QueryString["width"], out width);
            int.TryParse(request.QueryString["height"], out height);
            if (format == null || (width <= 0 && height <= 0))
                return;
            // A missing or unparsable quality falls back to 95.
            if (!int.TryParse(request.QueryString["quality"], out quality))
                quality = 95;

            // Outside a SharePoint request the context is null, and the request passes through.
            var context = SPContext.GetContext(application.Context);
            var file = context == null ? null : context.Web.GetFile(request.FilePath);
            if (file == null || !file.Exists)
                return;

            using (var original = Image.FromStream(file.OpenBinaryStream()))
            {
                Image resized;
                if (width > 0 && height > 0 && "true".Equals(request.QueryString["crop"], StringComparison.OrdinalIgnoreCase))
                    resized = original.ResizeAndCrop(width, height);
                else
                {
                    // Fits the box keeping the aspect ratio; a missing side follows the other.
                    var scale = width > 0 && height > 0 ? Math.Min((double)width / original.Width, (double)height / original.Height)
                        : width > 0 ? (double)width / original.Width : (double)height / original.Height;
                    // Example: an 800x600 image with width=200 and height=200 gives min(0.25,
                    // 0.333) = 0.25, so the output is 200x150. Max(1) keeps a tiny scale from
                    // producing a zero side.
                    resized = original.Resize(Math.Max(1, (int)Math.Round(original.Width * scale)), Math.Max(1, (int)Math.Round(original.Height * scale)));
                }
                using (resized)
                using (var stream = resized.ToStream(format, quality))
                {
                    // Gives image/jpeg for JPEG, and image/png, image/gif or image/bmp from the
                    // format's name otherwise.
                    application.Response.ContentType = "image/" + (format.Guid == ImageFormat.Jpeg.Guid ? "jpeg" : format.ToString().ToLowerInvariant());
                    stream.CopyTo(application.Response.OutputStream);
                }
            }
            // Ends the pipeline so the original file is not served after the resized bytes.
            application.CompleteRequest();
        }

        private static ImageFormat GetFormat(string extension)
        {
            // Lowercasing lets ".JPG" match; an empty extension falls to the default.
            switch (extension.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".png": return ImageFormat.Png;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                default: return null;
            }
        }
    }
}
