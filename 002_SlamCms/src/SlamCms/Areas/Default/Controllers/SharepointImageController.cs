/*
 * Serves SharePoint images over GET and passes resizing, cropping, quality and forced-processing
 * options to the injected image service. When the service throws FileNotFoundException, the
 * failure is logged with the HTTP context. The caller's showNoAvailableImage flag then picks the
 * response: a placeholder GIF embedded in the assembly, or a 404.
 */
using System;
using System.IO;
using System.Web.Mvc;
using SlamCms.Common;
using SlamCms.SharePointServices;
using SlamCms.Web;

namespace SlamCms.Areas.Default.Controllers
{
    public class SharepointImageController : Controller
    {
        private readonly SharePointImageService _sharepointImageService;
        private readonly SlamCmsContext _slamCmsContext;

        public SharepointImageController(SharePointImageService sharepointImageService, SlamCmsContext slamCmsContext)
        {
            _sharepointImageService = sharepointImageService;
            _slamCmsContext = slamCmsContext;
        }

        [HttpGet]
        public ActionResult Index(string url, int width = 0, int height = 0, bool crop = false, int quality = 95, bool alwaysProcess = false, bool showNoAvailableImage = false)
        {
			try
			{
                var data = _sharepointImageService.Retrieve(url, width, height, crop, quality, alwaysProcess);
			    return this.FileData(data);
			}
            catch (FileNotFoundException ex)
            {
                // Only FileNotFoundException is handled here; other exceptions from Retrieve
                // propagate out of the action.
                _slamCmsContext.LogManager.CreateEvent().Level(Pulsus.LoggingEventLevel.Error).Text("SharePoint image not found").AddHttpContext(HttpContext).AddException(ex).Push();
                if (showNoAvailableImage)
                {
                    var notAvailableImage = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SlamCms.Areas.Default.Content.not-available.gif");
                    // The placeholder is resized only when both sizes are positive, so width=200
                    // with height=0 returns it at its stored size.
                    if (width > 0 && height > 0)
                    {
                        notAvailableImage = System.Drawing.Image.FromStream(notAvailableImage).Resize(width, height).ToStream(System.Drawing.Imaging.ImageFormat.Gif);
                    }
                    return File(notAvailableImage, "image/gif");
                }
                else
                {
                    return HttpNotFound();
                }
			}
        }

    }
}
