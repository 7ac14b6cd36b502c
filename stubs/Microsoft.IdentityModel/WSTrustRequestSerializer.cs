// Stand-in for WIF 3.5 (Microsoft.IdentityModel.Protocols.WSTrust): the base of the
// RequestSecurityToken serializers.
using System.Xml;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
	public abstract class WSTrustRequestSerializer
	{
		public abstract void WriteXml(RequestSecurityToken request, XmlWriter writer, WSTrustSerializationContext context);
	}
}
