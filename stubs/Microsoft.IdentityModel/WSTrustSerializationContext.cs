// Stand-in for WIF 3.5 (Microsoft.IdentityModel.Protocols.WSTrust): the context handed to the
// request serializers. The plain WS-Trust 1.3 writer needs no settings from it.
namespace Microsoft.IdentityModel.Protocols.WSTrust
{
	public class WSTrustSerializationContext
	{
	}
}
