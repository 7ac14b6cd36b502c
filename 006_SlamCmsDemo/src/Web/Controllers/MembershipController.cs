using System;
using System.Web.Mvc;
using System.Web.Security;

namespace SlamCmsDemo.Web.Controllers
{
    /// <summary>
    /// Forms sign-in, the target of AuthenticatedOnlyAttribute (Membership/Login outside any
    /// area). Names and passwords are checked against the credentials of Web.config's forms
    /// authentication; the signed-in name is then matched to a SlamCms user by SlamCmsContext.
    /// </summary>
    public class MembershipController : Controller
    {
        [HttpGet]
        public ActionResult Login(string returnUrl)
        {
            ViewData["ReturnUrl"] = returnUrl;
            return View();
        }

        [HttpPost]
        public ActionResult Login(string userName, string password, string returnUrl)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) || !FormsAuthentication.Authenticate(userName, password))
            {
                ModelState.AddModelError("", "The user name or password is not valid.");
                ViewData["ReturnUrl"] = returnUrl;
                return View();
            }

            Response.AppendCookie(FormsAuthentication.GetAuthCookie(userName, false));

            return Redirect(IsSameSite(returnUrl) ? returnUrl : Url.Content("~/"));
        }

        /// <summary>
        /// A local path, or an absolute http(s) URL of this site (AuthenticatedOnlyAttribute sends
        /// the full request URL).
        /// </summary>
        private bool IsSameSite(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            if (Url.IsLocalUrl(url))
                return true;

            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase);
        }
    }
}
