// Stand-in for WIF 3.5 (Microsoft.IdentityModel.Protocols.WSTrust): a WS-Trust
// RequestSecurityToken message, the properties SharePoint's trusted (ADFS) sign-in sets.
using System.ServiceModel;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
	public class RequestSecurityToken
	{
		/// <summary>
		/// e.g. http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue
		/// </summary>
		public string RequestType { get; set; }

		/// <summary>
		/// The relying party the token is for.
		/// </summary>
		public EndpointAddress AppliesTo { get; set; }

		/// <summary>
		/// e.g. http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer
		/// </summary>
		public string KeyType { get; set; }
	}
}
