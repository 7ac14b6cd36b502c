/*
 * HTTP module that, at the end of postbacks to user and permission pages, calls a synchronize
 * endpoint of the site collection in the background. Init hooks EndRequest, and the handler
 * filters requests, then builds a web request that copies the caller's user agent and most headers
 * and uses the default credentials. The response is awaited on a thread-pool thread, closed, and
 * WebException is ignored, so the user's request never waits on or fails because of it.
 */
using System;
using System.Net;
using System.Threading;
using System.Web;
using Microsoft.SharePoint;
using SlamCms.Common;
using SlamCms.Configuration;
using SlamCms.SharePoint.UserManagement;

namespace SlamCms.SharePoint.UserManagement
{
    public class UserGroupSynchronizeModule : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            context.EndRequest += Context_EndRequest;
        }

        protected void Context_EndRequest(object sender, EventArgs e)
        {
            var context = HttpContext.Current;

            // Only ASP.NET postbacks raised by a control post __EVENTTARGET, so plain page loads
            // are skipped.
            if (!string.IsNullOrEmpty(context.Request.Form["__EVENTTARGET"]))
            {
                // Upper-casing gives a case-insensitive match, and it can hit anywhere in the URL,
                // including the query string.
                if (context.Request.Url.ToString().ToUpper().Contains("ACLINV.ASPX") || context.Request.Url.ToString().ToUpper().Contains("PEOPLE.ASPX") || context.Request.Url.ToString().ToUpper().Contains("USER.ASPX") || context.Request.Url.ToString().ToUpper().Contains("MNGSITEADMIN.ASPX"))
                {
                    // When a referrer exists, the site is resolved from the referring page's URL
                    // instead of the current one.
                    var requestUri = context.Request.Url;
                    if (context.Request.UrlReferrer != null)
                    {
                        requestUri = context.Request.UrlReferrer;
                    }
                    using (var site = new SPSite(requestUri.ToString()))
                    {
                        var syncRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}_vti_bin/SlamCMS/UserManagementService.svc/Synchronize", site.Url.EnsureEndsWith("/")));
                        // User-Agent is a restricted header on HttpWebRequest, so it is set
                        // through the property and skipped in the copy loop.
                        syncRequest.UserAgent = context.Request.UserAgent;
                        syncRequest.Credentials = CredentialCache.DefaultCredentials;

                        // The skipped names are the headers HttpWebRequest refuses in its Headers
                        // collection, and setting one throws. Every other header, such as cookies,
                        // is copied so the call carries the caller's session.
                        foreach (var headerKey in context.Request.Headers.AllKeys)
                        {
                            switch (headerKey)
                            {
                                case "Connection":
                                    break;
                                case "Content-Length":
                                    break;
                                case "Date":
                                    break;
                                case "Expect":
                                    break;
                                case "Host":
                                    break;
                                case "If-Modified-Since":
                                    break;
                                case "Range":
                                    break;
                                case "Transfer-Encoding":
                                    break;
                                case "Proxy-Connection":
                                    break;
                                case "Accept":
                                    break;
                                case "Content-Type":
                                    break;
                                case "Referer":
                                    break;
                                case "User-Agent":
                                    break;
                                default:
                                    syncRequest.Headers[headerKey] = context.Request.Headers[headerKey];
                                    break;
                            }
                        }

                        // The site is disposed before this work item runs, which is fine because
                        // only the built URL string was taken from it.
                        ThreadPool.QueueUserWorkItem(c =>
                        {
                            // The request is passed as AsyncState and read back in the callback.
                            // Closing the response releases its connection.
                            syncRequest.BeginGetResponse(result =>
                            {
                                try
                                {
                                    (result.AsyncState as HttpWebRequest)
                                        .EndGetResponse(result)
                                        .Close();
                                }
                                catch (WebException)
                                {
                                    // Synchronization is best-effort; the request has already completed.
                                }
                            }, syncRequest);
                        });  
                    }
                }
            }
        }

    }
}
