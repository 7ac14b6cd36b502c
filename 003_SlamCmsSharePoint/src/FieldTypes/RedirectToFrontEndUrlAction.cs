/*
 * Sends an author to the front-end preview of a content item after a list form is saved. It first
 * works out the item's SLAM ID. In a dialog, it registers an ItemUpdated action that redirects the
 * top window. Otherwise, it rewrites the form URL so that SharePoint's Source return address
 * points at the site collection's Redirector page.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam;
using Slam.FieldTypes;
using Slam.SharePoint;
using SlamCms.Common;
using SlamCms.Configuration;
using SlamCms.SharePoint.Core.Extensions;
using Microsoft.SharePoint.PowerShell;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.FieldTypes
{
    [SlamFieldAction(DisplayName = "RedirectToFrontEndUrl", Synchronous = true, ActionType = SlamFieldActionType.Display)]
    public class RedirectToFrontEndUrlAction : ISlamFieldAction
    {
        /// <summary>
        /// Runs the Action thru logic to redirect to front end url 
        /// </summary>
        /// <param name="context"></param>
        public void Run(SlamFieldActionContext context)
        {

            var page = HttpContext.Current.Handler as Page;
            var list = context.SPContext.List;

            if (page != null)
            {
                // The redirect logic is skipped only when the list navigates for forms pages and
                // the request is a postback; every other combination proceeds.
                if ((list.NavigateForFormsPages && page.IsPostBack) == false)
                {
                    
                    
                    var spListItem = SPContext.Current.ListItem;
                    // The -p marker is removed from the stored ID. When the item has no ID yet, as
                    // on a new form, the ID is read from the SLAM ID field control on the page.
                    string slamId = Convert.ToString(spListItem["SLAM ID"]).Replace("-p","");

                    if (string.IsNullOrEmpty(slamId))
                    {
                        var slamIdField = SlamIdFieldControl.GetCurrent(page);
                        if (slamIdField != null)
                            slamId = Convert.ToString(slamIdField.Value);
                    }

                    if (!string.IsNullOrEmpty(slamId))
                    {

                        // A trailing slash on the front-end URL is trimmed, so a base ending in /
                        // with ID 42 yields base/link/42?preview=true.
                        string redirectUrl = ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/') + "/link/" + slamId + "?preview=true";

                        if (page.Request.QueryString["IsDlg"] != null)
                        {                            
                            var actions = SlamContext.Get(spListItem.ParentList).Actions;

                            // The registered action runs after the item is saved. It writes a
                            // script that moves the top window out of the dialog, then ends the
                            // response. The return below skips the query-string rewriting.
                            actions.Register(SlamEvent.ItemUpdated, (actionListItem) =>
                            {
                                HttpContext.Current.Response.Write(
                                    string.Format("<script type='text/javascript'>window.top.location.href = '{0}'</script>",
                                                  redirectUrl));

                                HttpContext.Current.Response.Flush();
                                HttpContext.Current.Response.End();
                            });

                            return;
                        }

                        // A server-relative URL of /sites/a/ becomes /sites/a. The root / stays /,
                        // and the TrimEnd on the next line then leaves an empty prefix, giving
                        // /_layouts/SlamCMS/Redirector.aspx.
                        var siteCollectionUrl = "/" + SPContext.Current.Site.ServerRelativeUrl.TrimStart('/').TrimEnd('/');

                        redirectUrl = siteCollectionUrl.TrimEnd('/') + "/_layouts/SlamCMS/Redirector.aspx?to=frontend&ReturnUrl=" + HttpUtility.UrlEncode(redirectUrl);

                        var queryString = HttpUtility.ParseQueryString(page.Request.Url.Query);
                        queryString.Add("SlamId", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(slamId)));

                        queryString["Source"]=redirectUrl;

                        // Each redirect adds SlamId and Source, so the next request fails the same
                        // test. A new form redirects once, until SlamId is present. An edit form
                        // redirects until its Source equals the computed Redirector URL.
                        if (SPContext.Current.FormContext.FormMode == SPControlMode.New &&
                            page.Request.QueryString["SlamId"] == null)
                        {
                            //First redirect for New Items
                            page.Response.Redirect(page.Request.Url.AbsolutePath + "?" + queryString.ToString());
                        }
                        else if ((SPContext.Current.FormContext.FormMode == SPControlMode.Edit &&
                                    page.Request.QueryString["Source"] == null)
                                    ||
                                    (page.Request.QueryString["Source"] != null && page.Request.QueryString["Source"] != redirectUrl))
                        {
                            page.Response.Redirect(page.Request.Url.AbsolutePath + "?" + queryString.ToString());
                        }
                    }
                }

            }
        }

    }
}
