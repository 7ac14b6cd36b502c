// Stands in for SharePoint 2010's web services: /_vti_bin/Authentication.asmx Login, the forms
// sign-in that answers with a session cookie.
using System;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace SharePointServer
{
    public class AuthenticationWebService
    {
        public const string CookieName = "FedAuth";
        public static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(30);

        private readonly UserStore _users;

        public AuthenticationWebService(UserStore users)
        {
            _users = users;
        }

        /// <summary>
        /// Checks the user name and password against users.xml; on success starts a session and
        /// sets its cookie on the response.
        /// </summary>
        public XElement Invoke(XElement operation, HttpListenerResponse response)
        {
            // Only Login is served here. SharePoint's Authentication.asmx also offers a Mode
            // operation, which this stub answers with a SOAP fault.
            if (operation.Name.LocalName != "Login")
            {
                throw new SoapFaultException("Authentication.asmx has no operation " + operation.Name.LocalName + ".");
            }
            var userName = Soap.Parameter(operation, "username");
            var password = Soap.Parameter(operation, "password");
            string errorCode;
            if (!_users.AuthenticationRequired)
            {
                errorCode = "NotInFormsAuthenticationMode";
            }
            else
            {
                var stored = _users.GetPassword(null, userName);
                if (stored == null || stored != (password ?? ""))
                {
                    errorCode = "PasswordNotMatch";
                }
                else
                {
                    errorCode = "NoError";
                    SetSessionCookie(response, _users.CreateSession(userName, SessionLifetime));
                }
            }
            return new XElement(Soap.SharePoint + "LoginResponse",
                new XElement(Soap.SharePoint + "LoginResult",
                    new XElement(Soap.SharePoint + "CookieName", CookieName),
                    new XElement(Soap.SharePoint + "ErrorCode", errorCode),
                    new XElement(Soap.SharePoint + "TimeoutSeconds", (int)SessionLifetime.TotalSeconds)));
        }

        public static void SetSessionCookie(HttpListenerResponse response, string token)
        {
            var expires = DateTime.UtcNow.Add(SessionLifetime).ToString("ddd, dd-MMM-yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);
            response.AddHeader("Set-Cookie", CookieName + "=" + token + "; expires=" + expires + "; path=/; HttpOnly");
        }
    }
}
