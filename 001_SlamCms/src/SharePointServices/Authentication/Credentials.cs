/*
 * Supplies the credentials used against SharePoint, cached in static fields for the life of the
 * process. NetworkCredential is built once from configuration, falling back to the process's
 * default credentials. FedAuthCookie gets a SAML bearer token from the configured ADFS endpoint
 * over Windows-authenticated HTTPS, posts it as a WS-Federation sign-in form to the SharePoint
 * trust endpoint, and keeps the returned FedAuth cookie until it expires.
 * TrustClientRequestBodyWriter writes the token request into the message body for that call.
 */
namespace SlamCms.SharePointServices.Authentication {
    using System;
    using System.Text;
    using System.Net;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Web;
    using System.Xml;

    using Microsoft.IdentityModel.Protocols.WSTrust;

    using SlamCms.SharePointServices.Configuration;

    internal static class Credentials {
        /// <summary>
        /// Null until first read; after that the same credential is returned, so later
        /// configuration changes are not seen.
        /// </summary>
        private static NetworkCredential _networkCredential;

        internal static NetworkCredential NetworkCredential {
            get {
                if (_networkCredential == null) {
                    _networkCredential = CredentialCache.DefaultNetworkCredentials;

                    // A blank configured user name keeps the default credentials; otherwise
                    // whether a domain is set decides which constructor is used.
                    if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.UserName)) {
                        if (string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.Domain)) {
                            _networkCredential = new NetworkCredential(
                                    ConfigurationManager.Environment.NetworkCredential.UserName,
                                    ConfigurationManager.Environment.NetworkCredential.Password);
                        } else {
                            _networkCredential = new NetworkCredential(
                                   ConfigurationManager.Environment.NetworkCredential.UserName,
                                   ConfigurationManager.Environment.NetworkCredential.Password,
                                   ConfigurationManager.Environment.NetworkCredential.Domain);
                        }
                    }
                }

                return _networkCredential;
            }
        }

        private static System.Net.Cookie _fedAuthCookie;
        internal static System.Net.Cookie FedAuthCookie
        {
            get
            {
                // Rebuilt on first use and again once the cached cookie's expiry, set below to one
                // hour ahead, has passed.
                if (_fedAuthCookie == null || _fedAuthCookie.Expired)
                {
                    // TrimEnd drops trailing slashes so the fixed suffixes never produce a double
                    // slash, e.g. an admin URL ending in "/" still yields a single
                    // "/_layouts/Authenticate.aspx" path.
                    string siteUrl = ConfigurationManager.Environment.DefaultApplication.AdminUrl.TrimEnd(new char[] { '/' }) + "/_layouts/Authenticate.aspx?Source=%2F";
                    // The realm is the relying party the token is issued for, and the same URL is
                    // the one the token is posted to below.
                    string realm = ConfigurationManager.Environment.TrustedIdentityProvider.SamlServerUrl.TrimEnd(new char[] { '/' }) + "/_trust/";
                    string stsServerUrl = ConfigurationManager.Environment.TrustedIdentityProvider.StsServerUrl.TrimEnd(new char[] { '/' }) + "/adfs/services/trust/13/windowstransport";
                    RequestSecurityToken rst = new RequestSecurityToken();
                    // An Issue request for a bearer key, so the token carries no proof key and can
                    // be presented as it is.
                    rst.RequestType = @"http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue";
                    rst.AppliesTo = new EndpointAddress(realm);
                    rst.KeyType = @"http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer";
                    WSTrust13RequestSerializer serializer = new WSTrust13RequestSerializer();

                    WSHttpBinding binding = new WSHttpBinding();
                    // HTTPS carries the Windows credentials; there is no message-level security
                    // and no secure conversation.
                    binding.Security.Mode = SecurityMode.Transport;
                    binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                    binding.Security.Message.EstablishSecurityContext = false;
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;

                    EndpointAddress address = new EndpointAddress(stsServerUrl);

                    WSTrust13ContractClient client = new WSTrust13ContractClient(binding, address);
                    client.ClientCredentials.Windows.AllowNtlm = true;
                    client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
                    // The STS call uses the process's default credentials, not the configured
                    // NetworkCredential above.
                    client.ClientCredentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;

                    string action = @"http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue";
                    // EndIssue blocks on the asynchronous call, so the request runs synchronously;
                    // TrustClientRequestBodyWriter writes the message body.
                    Message response = client.EndIssue(client.BeginIssue(Message.CreateMessage(MessageVersion.Default, action, new TrustClientRequestBodyWriter(serializer, rst)), null, null));
                    client.Close();


                    XmlDictionaryReader reader = response.GetReaderAtBodyContents();
                    // The whole token response XML becomes the wresult form field.
                    string trustResponse = reader.ReadOuterXml();

                    // Passive WS-Federation sign-in fields: wa names the action, wctx the page to
                    // return to and wresult the token, each value URL-encoded for the form body.
                    string formattedTrustResponse = string.Format("wa=wsignin1.0&wctx={0}&wresult={1}", HttpUtility.UrlEncode(siteUrl), HttpUtility.UrlEncode(trustResponse));
                    System.Net.HttpWebRequest request = System.Net.WebRequest.Create(realm) as System.Net.HttpWebRequest;
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.CookieContainer = new System.Net.CookieContainer();
                    // Without this the request would follow the redirect, and the response cookies
                    // read below would come from the final page instead of the sign-in reply that
                    // sets FedAuth.
                    request.AllowAutoRedirect = false;
                    System.IO.Stream newStream = request.GetRequestStream();
                    byte[] byteArray = Encoding.UTF8.GetBytes(formattedTrustResponse);
                    newStream.Write(byteArray, 0, byteArray.Length);
                    newStream.Close();

                    System.Net.HttpWebResponse fedAuthResponse = request.GetResponse() as System.Net.HttpWebResponse;
                    // Only the value is taken from the reply, and a reply without a FedAuth cookie
                    // throws here; expiry, path, flags and domain are set locally.
                    _fedAuthCookie = new System.Net.Cookie("FedAuth", fedAuthResponse.Cookies["FedAuth"].Value);
                    _fedAuthCookie.Expires = DateTime.Now.AddHours(1);
                    _fedAuthCookie.Path = "/";
                    _fedAuthCookie.Secure = true;
                    _fedAuthCookie.HttpOnly = true;
                    // The domain is the admin URL's host, so the cookie is sent only to that host.
                    Uri tempUri = new Uri(ConfigurationManager.Environment.DefaultApplication.AdminUrl.TrimEnd(new char[] { '/' }));
                    _fedAuthCookie.Domain = tempUri.Host;

                }
                return _fedAuthCookie;
            }
        }
    }

    internal class TrustClientRequestBodyWriter : BodyWriter {

        private WSTrustRequestSerializer _serializer;
        private RequestSecurityToken _rst;
        public TrustClientRequestBodyWriter(WSTrustRequestSerializer serializer, RequestSecurityToken rst)
            : base(false) {
            if (serializer == null)
                throw new ArgumentNullException("serializer");

            _serializer = serializer;
            _rst = rst;
        }
        protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
            _serializer.WriteXml(_rst, writer, new WSTrustSerializationContext());
        }
    }

}
