// Stands in for SharePoint 2010's web services: the web front end that routes requests to the
// .asmx services, the Windows sign-in page and the document library files.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// Answers on http://127.0.0.1:port/, one request at a time:
    /// .../_vti_bin/Lists.asmx, .../_vti_bin/search.asmx, .../_vti_bin/Authentication.asmx
    /// (SOAP 1.1 POST), /_windows/default.aspx (Windows sign-in that sets the FedAuth cookie),
    /// the SlamCms redirector page .../_layouts/SlamCMS/Redirector.aspx, and GET/PUT of files in
    /// document libraries. When users.xml exists, everything but
    /// Authentication.asmx needs a FedAuth session cookie or NTLM.
    /// </summary>
    public class Server
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ListStore _store;
        private readonly UserStore _users;
        private readonly NtlmAuthenticator _ntlm;
        private readonly ListsWebService _lists;
        private readonly SearchWebService _search;
        private readonly AuthenticationWebService _authentication;
        private readonly RedirectorPage _redirector;

        public Server(int port, ListStore store, UserStore users)
        {
            _store = store;
            _users = users;
            _ntlm = new NtlmAuthenticator(users);
            _lists = new ListsWebService(store);
            _search = new SearchWebService(store);
            _authentication = new AuthenticationWebService(users);
            _redirector = new RedirectorPage(store);
            // Only the loopback address on the given port is bound, so only local clients reach
            // this server, whereas a SharePoint web application's IIS site can bind other
            // addresses and host names.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
        }

        /// <summary>
        /// Requests are served one at a time on the calling thread, each under the store's SyncRoot
        /// lock, whereas SharePoint under IIS serves them concurrently; a failure becomes a
        /// plain-text 500 carrying the exception message.
        /// </summary>
        public void Run()
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                try
                {
                    lock (_store.SyncRoot)
                    {
                        Handle(context);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url, e);
                    try
                    {
                        WriteText(context.Response, HttpStatusCode.InternalServerError, e.Message);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    try
                    {
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

            if (path.EndsWith("/_vti_bin/Authentication.asmx", StringComparison.OrdinalIgnoreCase))
            {
                HandleSoap(context, operation => _authentication.Invoke(operation, context.Response));
                return;
            }

            if (path.StartsWith("/_windows/default.aspx", StringComparison.OrdinalIgnoreCase))
            {
                var windowsUser = _users.AuthenticationRequired ? _ntlm.Authenticate(context) : "System Account";
                if (windowsUser != null)
                {
                    AuthenticationWebService.SetSessionCookie(context.Response, _users.CreateSession(windowsUser, AuthenticationWebService.SessionLifetime));
                    WriteText(context.Response, HttpStatusCode.OK, "Signed in as " + windowsUser + ".");
                }
                return;
            }

            var user = Authenticate(context);
            if (user == null)
            {
                return;
            }

            if (path.EndsWith("/_vti_bin/Lists.asmx", StringComparison.OrdinalIgnoreCase))
            {
                HandleSoap(context, operation => _lists.Invoke(operation, request.Url, user));
            }
            else if (path.EndsWith("/_vti_bin/search.asmx", StringComparison.OrdinalIgnoreCase))
            {
                HandleSoap(context, operation => _search.Invoke(operation, request.Url));
            }
            else if (request.HttpMethod == "GET" && RedirectorPage.Handles(path))
            {
                _redirector.Invoke(context);
            }
            else if (request.HttpMethod == "GET")
            {
                GetFile(context, path);
            }
            else if (request.HttpMethod == "PUT")
            {
                PutFile(context, path, user);
            }
            else
            {
                // Verbs other than GET, PUT and the SOAP POSTs, such as DELETE, get 405 here,
                // whereas SharePoint also answers DELETE and other WebDAV verbs on library files.
                WriteText(context.Response, HttpStatusCode.MethodNotAllowed, request.HttpMethod + " is not supported here.");
            }
        }

        /// <summary>
        /// The signed-in user: from a live FedAuth session cookie or NTLM. Without users.xml
        /// every request runs as "System Account".
        /// </summary>
        private string Authenticate(HttpListenerContext context)
        {
            if (!_users.AuthenticationRequired)
            {
                return "System Account";
            }
            var cookie = context.Request.Cookies[AuthenticationWebService.CookieName];
            var sessionUser = cookie == null ? null : _users.GetSessionUser(cookie.Value);
            return sessionUser ?? _ntlm.Authenticate(context);
        }

        private static void HandleSoap(HttpListenerContext context, Func<XElement, XElement> invoke)
        {
            if (context.Request.HttpMethod != "POST")
            {
                WriteText(context.Response, HttpStatusCode.MethodNotAllowed, "Web services take SOAP 1.1 POST requests.");
                return;
            }
            try
            {
                Soap.WriteResponse(context.Response, invoke(Soap.ReadOperation(context.Request)));
            }
            catch (SoapFaultException e)
            {
                Soap.WriteFault(context.Response, e.Message);
            }
        }

        private void GetFile(HttpListenerContext context, string path)
        {
            var filePath = _store.GetFilePath(path);
            if (!File.Exists(filePath))
            {
                WriteText(context.Response, HttpStatusCode.NotFound, "404 FILE NOT FOUND");
                return;
            }
            var library = _store.FindLibraryOfFile(path);
            var item = library == null ? null : library.FindItemByFileRef(path);
            var file = new FileInfo(filePath);
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = MimeMapping.GetMimeMapping(file.Name);
            response.AddHeader("Last-Modified", file.LastWriteTimeUtc.ToString("R"));
            if (item != null)
            {
                response.AddHeader("ETag", "\"" + (string)item.Attribute("UniqueId") + "," + (string)item.Attribute("owshiddenversion") + "\"");
            }
            response.ContentLength64 = file.Length;
            using (var stream = file.OpenRead())
            {
                stream.CopyTo(response.OutputStream);
            }
        }

        /// <summary>
        /// Stores the file in its library and creates or updates its item; the file stays checked
        /// out to the user until CheckInFile. "Overwrite: F" refuses an existing file.
        /// </summary>
        private void PutFile(HttpListenerContext context, string path, string user)
        {
            var library = _store.FindLibraryOfFile(path);
            if (library == null)
            {
                WriteText(context.Response, HttpStatusCode.Conflict, "No document library holds " + path + ".");
                return;
            }
            var filePath = _store.GetFilePath(path);
            var existed = File.Exists(filePath);
            if (existed && string.Equals(context.Request.Headers["Overwrite"], "F", StringComparison.OrdinalIgnoreCase))
            {
                WriteText(context.Response, HttpStatusCode.PreconditionFailed, path + " already exists.");
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var stream = File.Create(filePath))
            {
                context.Request.InputStream.CopyTo(stream);
            }

            var item = library.FindItemByFileRef(path);
            if (item == null)
            {
                item = library.NewItem(user);
                item.SetAttributeValue("FileLeafRef", path.Substring(path.LastIndexOf('/') + 1));
                item.SetAttributeValue("FileRef", path);
                item.SetAttributeValue("FileDirRef", path.Substring(0, path.LastIndexOf('/')));
            }
            else
            {
                SharePointList.Touch(item, user);
            }
            item.SetAttributeValue("CheckoutUser", user);
            _store.Save(library);
            WriteText(context.Response, existed ? HttpStatusCode.OK : HttpStatusCode.Created, "");
        }

        private static void WriteText(HttpListenerResponse response, HttpStatusCode status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
