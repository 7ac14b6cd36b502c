// Stands in for SharePoint 2010's web services: the SOAP 1.1 envelope of the .asmx services.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SharePointServer
{
    public static class Soap
    {
        public static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        public static readonly XNamespace SharePoint = "http://schemas.microsoft.com/sharepoint/soap/";
        public static readonly XNamespace Search = "urn:Microsoft.Search";

        /// <summary>
        /// The operation element: the first child of the envelope's Body.
        /// </summary>
        public static XElement ReadOperation(HttpListenerRequest request)
        {
            // Only the body is read and the SOAPAction header is ignored, whereas ASP.NET web
            // services pick the method from SOAPAction.
            var document = XDocument.Load(request.InputStream);
            var body = document.Root.Element(Envelope + "Body");
            if (body == null || !body.Elements().Any())
            {
                throw new SoapFaultException("The request has no SOAP body.");
            }
            return body.Elements().First();
        }

        /// <summary>
        /// A parameter's text; nil and absent parameters give null.
        /// </summary>
        public static string Parameter(XElement operation, string name)
        {
            var element = operation.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            if (element == null || (string)element.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")) == "true")
            {
                return null;
            }
            return element.Value;
        }

        /// <summary>
        /// The XML content of a parameter (its first child element), or null.
        /// </summary>
        public static XElement XmlParameter(XElement operation, string name)
        {
            var element = operation.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null ? null : element.Elements().FirstOrDefault();
        }

        public static void WriteResponse(HttpListenerResponse response, XElement operationResponse)
        {
            Write(response, HttpStatusCode.OK, operationResponse);
        }

        public static void WriteFault(HttpListenerResponse response, string message)
        {
            // Only faultcode and faultstring are written, whereas SharePoint's services also send
            // a detail element holding errorstring.
            Write(response, HttpStatusCode.InternalServerError,
                new XElement(Envelope + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", message)));
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode status, XElement content)
        {
            var document = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(Envelope + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Envelope.NamespaceName),
                    new XElement(Envelope + "Body", content)));
            var bytes = Encoding.UTF8.GetBytes(document.Declaration + document.ToString(SaveOptions.DisableFormatting));
            response.StatusCode = (int)status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
