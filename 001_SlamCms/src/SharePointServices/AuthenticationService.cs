/*
 * Logs into SharePoint through the authentication web service and turns the Set-Cookie header of
 * its reply into an HttpCookie returned inside a ServiceResponse.
 */
#region Using

using System;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SlamCms.Common;
using SlamCms.SharePointServices.Authentication;

#endregion

namespace SlamCms.SharePointServices {
    /// <summary>
    /// Cms authentication service
    /// </summary>
    public static class AuthenticationService {
        /// <summary>
        /// Logs into sharepoint 
        /// </summary>
        public static ServiceResponse<HttpCookie> Login(string siteUrl, string username, string password) {
            var client = ServiceClients.GetAuthenticationServiceClient(siteUrl);
            var response = new ServiceResponse<HttpCookie>();

            // The scope gives OperationContext.Current for this channel, so the reply's HTTP
            // headers can still be read after the call returns.
            using (new OperationContextScope(client.InnerChannel)) {
                var result = client.Login(username, password);

                var responseMessageProperty = (HttpResponseMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpResponseMessageProperty.Name];

                // For example "C=abc; path=/; HttpOnly" splits into three trimmed parts, "C=abc",
                // "path=/" and "HttpOnly".
                var headers = responseMessageProperty.Headers["Set-Cookie"].Split(new[] { ';' }).Select(h => h.Trim()).ToArray();

                var cookie = new HttpCookie(result.CookieName);

                // Each part is matched by substring: with cookie name C, "C=abc" gives value
                // "abc", "path=/" gives path "/", and a bare "HttpOnly" sets the flag.
                foreach (var cookieValue in headers){
                    if (cookieValue.Contains(result.CookieName)){
                        cookie.Value = cookieValue.Replace(result.CookieName + "=", "");
                    }

                    if (cookieValue.Contains("expires")){
                        cookie.Expires = DateTime.Parse(cookieValue.Replace("expires=", "")).AddYears(1);
                    
                    }

                    if (cookieValue.Contains("path")){
                        cookie.Path = cookieValue.Replace("path=", "");
                    }

                    if (cookieValue.Contains("HttpOnly")){
                        cookie.HttpOnly = true;
                    }
                }
                
                
                // Only Response is set; any exception from the login call propagates to the
                // caller.
                response.Response = cookie;
            }


            return response;
        }
    }
}
