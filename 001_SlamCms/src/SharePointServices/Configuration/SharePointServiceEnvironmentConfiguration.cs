/*
 * Environment configuration with two extra sections built lazily from the SharePointServices
 * element: a network credential and a trusted identity provider. Each property looks up its dotted
 * key in the flattened element map. It builds its object from the first matching element's values,
 * or from empty defaults when the key is absent, and then caches the result.
 */
using SlamCms.Configuration;

namespace SlamCms.SharePointServices.Configuration
{
    public class SharePointServiceEnvironmentConfiguration : SlamCms.Configuration.EnvironmentConfiguration
    {
        #region Fields
        private SharePointServiceEnvironmentConfigurationNetworkCredential _networkCredential;

        private SharePointServiceEnvironmentConfigurationTrustedIdentityProvider _trustedIdentityProvider;
        #endregion Fields
        #region Properties

        public SharePointServiceEnvironmentConfigurationNetworkCredential NetworkCredential
        {
            get
            {
                if (_networkCredential == null)
                {
                    if (ContainsElement("SharePointServices.NetworkCredential"))
                    {
                        // Index 0 always exists once ContainsElement is true, because the base
                        // class never stores an empty list. Any later duplicate elements are
                        // ignored.
                        var networkCredentialConfiguration = this["SharePointServices.NetworkCredential"][0];
                        _networkCredential = new SharePointServiceEnvironmentConfigurationNetworkCredential(networkCredentialConfiguration["UserName"], networkCredentialConfiguration["Password"], networkCredentialConfiguration["Domain"], networkCredentialConfiguration["ClaimsAuthenticationType"]);
                    }
                    else
                    {
                        // Without the section every string but ClaimsAuthenticationType is empty,
                        // and this default is cached just like a loaded value.
                        _networkCredential = new SharePointServiceEnvironmentConfigurationNetworkCredential();
                    }
                }
                return _networkCredential;
            }
        }

        public SharePointServiceEnvironmentConfigurationTrustedIdentityProvider TrustedIdentityProvider
        {
            get
            {
                if (_trustedIdentityProvider == null)
                {
                    if (ContainsElement("SharePointServices.TrustedIdentityProvider"))
                    {
                        var trustedIdentityProviderConfiguration = this["SharePointServices.TrustedIdentityProvider"][0];
                        // Only SamlServerUrl and StsServerUrl are read from the element.
                        _trustedIdentityProvider = new SharePointServiceEnvironmentConfigurationTrustedIdentityProvider(trustedIdentityProviderConfiguration["SamlServerUrl"], trustedIdentityProviderConfiguration["StsServerUrl"]);
                    }
                    else
                    {
                        _trustedIdentityProvider = new SharePointServiceEnvironmentConfigurationTrustedIdentityProvider();
                    }
                }
                return _trustedIdentityProvider;
            }
        }
        #endregion Properties
    }
}
