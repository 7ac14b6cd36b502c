using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace SlamCms.Common
{
    public static class ImageExtensions
    {
        /// <summary>
        /// A new bitmap of exactly width x height holding the whole image (the aspect ratio is not
        /// kept). The source image is left as it is.
        /// </summary>
        public static Image Resize(this Image image, int width, int height)
        {
            Ensure.ArgumentNotNull(image, "image");
            return Draw(image, width, height, new RectangleF(0, 0, image.Width, image.Height));
        }

        /// <summary>
        /// A new bitmap of exactly width x height: the image scaled to cover that box, keeping its
        /// aspect ratio, with the overflow cut off equally on both sides.
        /// </summary>
        public static Image ResizeAndCrop(this Image image, int width, int height)
        {
            Ensure.ArgumentNotNull(image, "image");
            var scale = Math.Max((double)width / image.Width, (double)height / image.Height);
            var sourceWidth = (float)(width / scale);
            var sourceHeight = (float)(height / scale);
            var source = new RectangleF((image.Width - sourceWidth) / 2, (image.Height - sourceHeight) / 2, sourceWidth, sourceHeight);
            return Draw(image, width, height, source);
        }

        /// <summary>
        /// The image encoded in format, in a new stream positioned at its start. quality (0-100)
        /// applies to JPEG only.
        /// </summary>
        public static Stream ToStream(this Image image, ImageFormat format, long quality = 95)
        {
            Ensure.ArgumentNotNull(image, "image");
            Ensure.ArgumentNotNull(format, "format");
            var stream = new MemoryStream();
            var jpegEncoder = format.Guid == ImageFormat.Jpeg.Guid
                ? ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid)
                : null;
            if (jpegEncoder != null)
            {
                using (var parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, Math.Max(0L, Math.Min(100L, quality)));
                    image.Save(stream, jpegEncoder, parameters);
                }
            }
            else
            {
                image.Save(stream, format);
            }
            stream.Position = 0;
            return stream;
        }

        private static Image Draw(Image image, int width, int height, RectangleF source)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException("width", "Width and height must be positive.");
            }
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                using (var attributes = new ImageAttributes())
                {
                    // Tiling the source stops the edges blending with transparent pixels.
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, new Rectangle(0, 0, width, height), source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            return bitmap;
        }
    }
}
