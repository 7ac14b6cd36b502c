// Stands in for SharePoint 2010's web services: an error reported to the caller as a SOAP fault.
using System;

namespace SharePointServer
{
    public class SoapFaultException : Exception
    {
        public SoapFaultException(string message) : base(message)
        {
        }
    }
}
