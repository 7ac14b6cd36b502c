// Stand-in for SharePoint 2010's BasicHttpBindingServiceMetadataExchangeEndpointAttribute
// (Microsoft.SharePoint.Client.Services): marks a WCF service for SharePoint's service host factory, which adds
// a basic HTTP metadata exchange endpoint. The stand-in only carries the mark.
using System;

namespace Microsoft.SharePoint.Client.Services
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class BasicHttpBindingServiceMetadataExchangeEndpointAttribute : Attribute
	{
	}
}
