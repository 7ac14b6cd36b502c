/*
 * Mutable holder for two server URL strings, both empty by default.
 */
namespace SlamCms.SharePointServices.Configuration
{
    public class SharePointServiceEnvironmentConfigurationTrustedIdentityProvider
    {
        #region Properties

        public string SamlServerUrl { get; set; }

        public string StsServerUrl { get; set; }
        #endregion Properties

        #region Construction

        public SharePointServiceEnvironmentConfigurationTrustedIdentityProvider()
        {
            SamlServerUrl = "";
            StsServerUrl = "";
        }

        /// <summary>
        /// Chains to the empty constructor and then overwrites both values, so null arguments
        /// replace the empty defaults.
        /// </summary>
        public SharePointServiceEnvironmentConfigurationTrustedIdentityProvider(string samlServerUrl, string stsServerUrl) : this()
        {
            SamlServerUrl = samlServerUrl;
            StsServerUrl = stsServerUrl;
        }
        #endregion Construction
    }
}
