/*
 * Signs in to the forms authentication service by building the SOAP 1.1 Login envelope with LINQ
 * to XML and posting it through HttpWebRequest to the endpoint address held by the WCF client
 * base. OperationContext.Current is used twice: its outgoing HttpRequestMessageProperty adds
 * request headers, and after the reply its incoming message is replaced with one that carries the
 * response headers. Only a call made inside an OperationContextScope therefore lets the caller
 * read the session cookie; otherwise just the parsed LoginResult comes back.
 */
namespace SlamCms.SharePointServices.Authentication {
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Xml.Linq;
    
    
    /// <summary>
    /// Client for Authentication.asmx; the binding and address come from ServiceClients. Login
    /// posts the SOAP 1.1 envelope itself: Mono's WCF channel neither sends anonymous requests
    /// over an NTLM binding nor exposes the reply's HTTP headers, which the caller reads from
    /// OperationContext.Current.IncomingMessageProperties for the session cookie.
    /// </summary>
    public class AuthenticationSoapClient : ClientBase<AuthenticationSoap>, AuthenticationSoap {
        
        /// <summary>
        /// Qualifies the Login element, its children and the result, and prefixes the SOAPAction
        /// value.
        /// </summary>
        private const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        
        private static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        
        public AuthenticationSoapClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public LoginResult Login(string username, string password) {
            XNamespace ns = SoapNamespace;
            var body = new XElement(ns + "Login",
                new XElement(ns + "username", username),
                new XElement(ns + "password", password));
            var envelope = new XDocument(new XElement(Envelope + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Envelope.NamespaceName),
                new XElement(Envelope + "Body", body)));
            
            // Only the endpoint URI is taken from the client base; the binding plays no part in
            // this request.
            var request = (HttpWebRequest)WebRequest.Create(this.Endpoint.Address.Uri);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + SoapNamespace + "Login\"");
            var credential = this.ClientCredentials.Windows.ClientCredential;
            // Without a Windows user name the request goes out anonymously; the cache ties the
            // NTLM credential to this URI only.
            if (credential != null && !string.IsNullOrEmpty(credential.UserName)) {
                var credentialCache = new CredentialCache();
                credentialCache.Add(this.Endpoint.Address.Uri, "NTLM", credential);
                request.Credentials = credentialCache;
            }
            // Headers the caller put on the operation context scope travel with the request.
            var context = OperationContext.Current;
            if (context != null && context.OutgoingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name)) {
                var requestProperty = (HttpRequestMessageProperty)context.OutgoingMessageProperties[HttpRequestMessageProperty.Name];
                foreach (string name in requestProperty.Headers) {
                    request.Headers[name] = requestProperty.Headers[name];
                }
            }
            // ContentLength is the UTF-8 byte count, which exceeds the character count when a name
            // or password has non-ASCII characters.
            var content = Encoding.UTF8.GetBytes(envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting));
            request.ContentLength = content.Length;
            using (var requestStream = request.GetRequestStream()) {
                requestStream.Write(content, 0, content.Length);
            }
            
            XDocument reply;
            var responseProperty = new HttpResponseMessageProperty();
            // A 500 reply is returned instead of thrown so that its fault envelope is parsed;
            // other HTTP errors propagate as WebException.
            using (var response = GetResponse(request)) {
                responseProperty.StatusCode = response.StatusCode;
                responseProperty.StatusDescription = response.StatusDescription;
                // Set-Cookie is among the headers copied here for the caller.
                foreach (string name in response.Headers) {
                    responseProperty.Headers[name] = response.Headers[name];
                }
                using (var responseStream = response.GetResponseStream()) {
                    reply = XDocument.Load(responseStream);
                }
            }
            // Checked before the context is touched, so a faulted login leaves its incoming
            // message unchanged; the exception carries faultstring, which is null when absent.
            var fault = reply.Descendants(Envelope + "Fault").FirstOrDefault();
            if (fault != null) {
                throw new FaultException((string)fault.Element("faultstring"));
            }
            
            if (context != null) {
                // The reply (with its HTTP headers) becomes the context's incoming message, as
                // the WCF runtime does for a call made inside an OperationContextScope.
                var incomingMessage = Message.CreateMessage(MessageVersion.Soap11, "*");
                incomingMessage.Properties[HttpResponseMessageProperty.Name] = responseProperty;
                // Looked up as a non-public instance property; when none is found or it cannot be
                // written, the step is skipped and the caller sees no response headers.
                var incomingMessageProperty = typeof(OperationContext).GetProperty("IncomingMessage", BindingFlags.Instance | BindingFlags.NonPublic);
                if (incomingMessageProperty != null && incomingMessageProperty.CanWrite) {
                    incomingMessageProperty.SetValue(context, incomingMessage, null);
                }
            }
            
            // First throws InvalidOperationException when the reply lacks LoginResult; a missing
            // ErrorCode reads as NoError, a missing TimeoutSeconds reads as 0, and an unknown
            // ErrorCode name makes Enum.Parse throw.
            var result = reply.Descendants(ns + "LoginResult").First();
            return new LoginResult {
                CookieName = (string)result.Element(ns + "CookieName"),
                ErrorCode = (LoginErrorCode)Enum.Parse(typeof(LoginErrorCode), (string)result.Element(ns + "ErrorCode") ?? "NoError"),
                TimeoutSeconds = (int?)result.Element(ns + "TimeoutSeconds") ?? 0
            };
        }
        
        /// <summary>
        /// A SOAP fault comes back with status 500; its envelope is still read.
        /// </summary>
        private static HttpWebResponse GetResponse(HttpWebRequest request) {
            try {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) {
                var response = e.Response as HttpWebResponse;
                // A 500 without a response object, or any other status such as an NTLM 401, is
                // rethrown unchanged.
                if (response == null || response.StatusCode != HttpStatusCode.InternalServerError) {
                    throw;
                }
                return response;
            }
        }
    }
}
