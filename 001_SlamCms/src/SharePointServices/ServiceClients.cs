/*
 * Builds authenticated HTTP requests and WCF SOAP clients for SharePoint's web services.
 * CreateAuthenticatedRequest reads the configured claims authentication type and attaches either a
 * cookie or NTLM credentials. The cookie is a configured FedAuth cookie, a FedAuth cookie obtained
 * by posting NTLM credentials to the Windows sign-in page, or a forms cookie from the
 * Authentication service. FedAuth cookies from the NTLM sign-in path go into a static dictionary
 * shared by all threads and are reused for five minutes. The three client factories build the same
 * NTLM transport binding and differ in endpoint path and in which credentials they present.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using SlamCms.SharePointServices.Authentication;
using SlamCms.SharePointServices.Configuration;
using SlamCms.SharePointServices.Lists;

namespace SlamCms.SharePointServices
{
    public static class ServiceClients
    {
        /// <summary>
        /// FedAuth cookies cached per server and user. Shared static state; access is guarded by
        /// locking on the dictionary itself.
        /// </summary>
        private static Dictionary<string, Cookie> _fedAuthCookies = new Dictionary<string, Cookie>();

        /// <summary>
        /// Returns an unsent request to requestUrl carrying whatever authentication the
        /// configuration selects. For the NTLM claims path it may first perform a blocking sign-in
        /// request that can take up to five seconds.
        /// </summary>
        public static HttpWebRequest CreateAuthenticatedRequest(string requestUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            // Take the Url the get the scheme e.g. http://
            // Concate with the authority component i.e. host:port.  Omit the virtual directory so the credentials can be used across all requests to that server
            var uri = new Uri(requestUrl);
            var baseUrl = string.Format("{0}://{1}", uri.Scheme, uri.Authority);

            // Determine the Claims authentication type from settings
            var isClaimsAuthentication = false;
            var claimsAuthType = ClaimsAuthenticationType.Ntlm;
            // An empty ClaimsAuthenticationType setting means plain NTLM on the request itself.
            // Any other value must name a ClaimsAuthenticationType member, or Enum.Parse throws
            // ArgumentException.
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                claimsAuthType = (ClaimsAuthenticationType)Enum.Parse(typeof(ClaimsAuthenticationType), ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType);
                isClaimsAuthentication = true;
            }
            if (isClaimsAuthentication)
            {
                var cookieContainer = new CookieContainer();
                Cookie cookie = null;
                switch (claimsAuthType)
                {
                    case ClaimsAuthenticationType.Trusted:
                        // For Trusted, the configured FedAuth cookie is reused, with its Domain
                        // set to this request's host so the container accepts it and sends it.
                        cookie = Credentials.FedAuthCookie;
                        cookie.Domain = uri.Host;
                        cookieContainer.Add(cookie);
                        request.CookieContainer = cookieContainer;
                        break;
                    case ClaimsAuthenticationType.Ntlm:
                        // look for cached cookie and see if it has expired
                        var key = baseUrl + Credentials.NetworkCredential.UserName;
                        lock (_fedAuthCookies)
                        {
                            if (_fedAuthCookies.ContainsKey(key))
                            {
                                // If the cookie was placed less than five minutes ago, use it
                                var dateCreated = _fedAuthCookies[key].TimeStamp;
                                // CompareTo > 0 means the stamp plus five minutes is still in the
                                // future, so a cookie stamped 10:00 is reused until 10:05.
                                // TimeStamp is when the Cookie object was created, which is when
                                // the sign-in response was parsed.
                                if (dateCreated.AddMinutes(5).CompareTo(DateTime.Now) > 0)
                                {
                                    cookieContainer.Add(_fedAuthCookies[key]);
                                    request.CookieContainer = cookieContainer;
                                    break;
                                }
                            }
                        }

                        // Post credentials to the Windows authentication endpoint
                        var authenticationRequest = (HttpWebRequest)WebRequest.Create(baseUrl + "/_windows/default.aspx?ReturnUrl=default.aspx");
                        // The sign-in request goes to /_windows/default.aspx on the server root
                        // with the X-FORMS_BASED_AUTH_ACCEPTED: f header and NTLM credentials for
                        // the base URL. It uses its own cookie container so the FedAuth cookie set
                        // by the response can be read back.
                        authenticationRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");

                        authenticationRequest.PreAuthenticate = true;
                        authenticationRequest.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                        var authenticatedCredentialCache = new CredentialCache();
                        authenticatedCredentialCache.Add(new Uri(baseUrl), "NTLM", Credentials.NetworkCredential);
                        var authenticationCookieContainer = new CookieContainer();
                        authenticationRequest.CookieContainer = authenticationCookieContainer; // Getting the FedAuth cookie
                        authenticationRequest.Credentials = authenticatedCredentialCache;

                        // Connection settings - no keepalive as this will leave additional connection open indefinetly
                        authenticationRequest.KeepAlive = false;
                        // Timeout, lease time and idle time are all 5000 ms, so a hung sign-in
                        // fails within about five seconds. The ServicePoint settings apply to
                        // every request sharing this server's service point.
                        authenticationRequest.Timeout = 5000;
                        authenticationRequest.ServicePoint.ConnectionLeaseTimeout = 5000;
                        authenticationRequest.ServicePoint.MaxIdleTime = 5000;
                        authenticationRequest.ServicePoint.ConnectionLimit = 50;

                        // GetResponse throws a WebException for error status codes before the try
                        // is reached, so the check below only handles the remaining non-200
                        // responses.
                        var authenticationResponse = authenticationRequest.GetResponse() as HttpWebResponse;
                        try
                        {
                            if (authenticationResponse != null && authenticationResponse.StatusCode == HttpStatusCode.OK)
                            {
                                // populate the response cookies
                                var responseCookies = authenticationCookieContainer.GetCookies(authenticationRequest.RequestUri);
                                // Only the first FedAuth cookie is used: it is attached to the
                                // outgoing request and stored in the cache, replacing an expired
                                // entry for the same key. If an OK response has no FedAuth cookie,
                                // the request leaves without a cookie container and nothing is
                                // cached.
                                foreach (Cookie c in responseCookies)
                                {
                                    if (c.Name.Equals("FedAuth"))
                                    {
                                        cookie = c;
                                        cookieContainer.Add(cookie);
                                        request.CookieContainer = cookieContainer;
                                        lock (_fedAuthCookies)
                                        {
                                            if (_fedAuthCookies.ContainsKey(key))
                                            {
                                                _fedAuthCookies[key] = cookie;
                                            }
                                            else
                                            {
                                                _fedAuthCookies.Add(key, cookie);
                                            }
                                        }

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception(string.Format("Authentication failed for user: {0}\\{1} at {2}. {3}",
                                                                 Credentials.NetworkCredential.Domain,
                                                                 Credentials.NetworkCredential.UserName,
                                                                 authenticationRequest.RequestUri,
                                                                 authenticationResponse.StatusDescription));
                            }
                        }
                        finally
                        {
                            if (authenticationResponse != null)
                            {
                                ((IDisposable)authenticationResponse).Dispose();
                            }
                        }
                        break;
                    case ClaimsAuthenticationType.Fba:
                        var authService = AuthenticationService.Login(requestUrl.Substring(0, requestUrl.LastIndexOf('/')),
                                                                      Credentials.NetworkCredential.UserName,
                                                                      Credentials.NetworkCredential.Password);
                        var formsAuthCookie = authService.Response;
                        cookie = new Cookie(formsAuthCookie.Name, formsAuthCookie.Value, formsAuthCookie.Path, formsAuthCookie.Domain ?? uri.Host)
                        {
                            Expires = formsAuthCookie.Expires,
                            HttpOnly = formsAuthCookie.HttpOnly
                        };
                        cookieContainer.Add(cookie);
                        request.CookieContainer = cookieContainer;
                        break;
                    default:
                        // Any other claims type gets only the pre-authentication flags, with no
                        // credentials or cookie attached.
                        request.PreAuthenticate = true;
                        request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                        break;
                }
            }
            else
            {
                // Without claims authentication, the request carries NTLM credentials registered
                // for the server root, so they apply to any path on that server.
                request.PreAuthenticate = true;
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                var authenticatedCredentialCache = new CredentialCache();
                authenticatedCredentialCache.Add(new Uri(baseUrl), "NTLM", Credentials.NetworkCredential);
                request.Credentials = authenticatedCredentialCache;
            }
            return request;
        }

        /// <summary>
        /// The three client factories share one binding shape: NTLM over HTTP transport without
        /// message security, a 10-minute receive timeout, messages up to 104857600 bytes (100 MB)
        /// and reads of 10485760 bytes (10 MB). This factory targets /_vti_bin/Authentication.asmx
        /// and presents the process's default network credentials rather than the configured ones.
        /// </summary>
        public static AuthenticationSoapClient GetAuthenticationServiceClient(string siteUrl)
        {
            var binding = new BasicHttpBinding();
            binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
            binding.MaxReceivedMessageSize = 104857600L;
            binding.ReaderQuotas.MaxBytesPerRead = 10485760;
            // TrimEnd('/') stops a trailing slash in siteUrl from producing a double slash before
            // _vti_bin.
            var endpoint = new EndpointAddress(siteUrl.TrimEnd('/') + "/_vti_bin/Authentication.asmx");
            var client = new AuthenticationSoapClient(binding, endpoint);
            client.ClientCredentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;
            client.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
            return client;
        }

        public static ListsSoapClient GetListServiceClient(string siteUrl)
        {
            var binding = new BasicHttpBinding();
            binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
            binding.MaxReceivedMessageSize = 104857600L;
            binding.ReaderQuotas.MaxBytesPerRead = 10485760;
            var endpoint = new EndpointAddress(siteUrl.TrimEnd('/') + "/_vti_bin/Lists.asmx");
            var client = new ListsSoapClient(binding, endpoint);
            // The Lists.asmx client uses the configured network credential and allows the server
            // to impersonate it.
            client.ClientCredentials.Windows.ClientCredential = Credentials.NetworkCredential;
            client.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
            return client;
        }
        
        public static Search.QueryServiceSoapClient GetSearchServiceClient(string siteUrl)
        {
            var binding = new BasicHttpBinding();
            binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
            binding.MaxReceivedMessageSize = 104857600L;
            binding.ReaderQuotas.MaxBytesPerRead = 10485760;
            // The search.asmx client used by SearchService has the same binding and credentials as
            // the Lists client.
            var endpoint = new EndpointAddress(siteUrl.TrimEnd('/') + "/_vti_bin/search.asmx");
            var client = new Search.QueryServiceSoapClient(binding, endpoint);
            client.ClientCredentials.Windows.ClientCredential = Credentials.NetworkCredential;
            client.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
            return client;
        }
    }
}
