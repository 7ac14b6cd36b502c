// Stand-in for WIF 3.5 (Microsoft.IdentityModel.Protocols.WSTrust): writes a RequestSecurityToken
// as a plain WS-Trust 1.3 <trust:RequestSecurityToken> element (AppliesTo as a WS-Addressing 1.0
// endpoint reference in a WS-Policy AppliesTo, then KeyType and RequestType); unset properties
// are left out.
using System;
using System.Xml;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
	public class WSTrust13RequestSerializer : WSTrustRequestSerializer
	{
		private const string TrustNamespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
		private const string PolicyNamespace = "http://schemas.xmlsoap.org/ws/2004/09/policy";
		private const string AddressingNamespace = "http://www.w3.org/2005/08/addressing";

		public override void WriteXml(RequestSecurityToken request, XmlWriter writer, WSTrustSerializationContext context)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteStartElement("trust", "RequestSecurityToken", TrustNamespace);

			if (request.AppliesTo != null)
			{
				writer.WriteStartElement("wsp", "AppliesTo", PolicyNamespace);
				writer.WriteStartElement("wsa", "EndpointReference", AddressingNamespace);
				writer.WriteElementString("wsa", "Address", AddressingNamespace, request.AppliesTo.Uri.AbsoluteUri);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			if (!string.IsNullOrEmpty(request.KeyType))
				writer.WriteElementString("trust", "KeyType", TrustNamespace, request.KeyType);

			if (!string.IsNullOrEmpty(request.RequestType))
				writer.WriteElementString("trust", "RequestType", TrustNamespace, request.RequestType);

			writer.WriteEndElement();
		}
	}
}
