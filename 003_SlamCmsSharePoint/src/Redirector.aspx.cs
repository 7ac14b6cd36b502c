using System;
using Microsoft.SharePoint.WebControls;
using SlamCms.Configuration;
using SlamCms.SharePoint.Publishing.Services;

namespace SlamCms.SharePoint
{
    /// <summary>
    /// /_layouts/SlamCMS/Redirector.aspx, where forms send the user after saving: to=frontend goes
    /// to ReturnUrl (the front end by default), to=document to the document of slamId (published
    /// version with published=true), to=editform to the edit form of slamId, returning to ReturnUrl.
    /// </summary>
    public class Redirector : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string slamId = Request.QueryString["slamId"];
            string returnUrl = Request.QueryString["ReturnUrl"];
            switch ((Request.QueryString["to"] ?? "").ToLowerInvariant())
            {
                case "document":
                    RedirectionService.RedirectToDocument(slamId, "true".Equals(Request.QueryString["published"], StringComparison.OrdinalIgnoreCase));
                    break;
                case "editform":
                    if (string.IsNullOrEmpty(returnUrl))
                        RedirectionService.RedirectToEditForm(slamId);
                    else
                        RedirectionService.RedirectToEditForm(slamId, returnUrl);
                    break;
                default:
                    Response.Redirect(string.IsNullOrEmpty(returnUrl) ? ConfigurationManager.Environment.DefaultApplication.FrontEndUrl : returnUrl);
                    break;
            }
        }
    }
}
