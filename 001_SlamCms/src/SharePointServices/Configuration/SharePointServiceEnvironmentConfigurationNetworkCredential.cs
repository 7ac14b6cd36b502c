/*
 * Mutable holder for a user name, password, domain and claims authentication type.
 */
namespace SlamCms.SharePointServices.Configuration
{
    public class SharePointServiceEnvironmentConfigurationNetworkCredential
    {
        #region Properties

        public string ClaimsAuthenticationType { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
        #endregion Properties

        #region Construction

        /// <summary>
        /// ClaimsAuthenticationType is not set here and stays null.
        /// </summary>
        public SharePointServiceEnvironmentConfigurationNetworkCredential()
        {
            UserName = "";
            Password = "";
            Domain = "";
        }

        /// <summary>
        /// Chains to the empty constructor and then overwrites its values, so null arguments end up
        /// null rather than empty.
        /// </summary>
        public SharePointServiceEnvironmentConfigurationNetworkCredential(string username, string password, string domain, string claimsAuthenticationType) : this()
        {
            UserName = username;
            Password = password;
            Domain = domain;
            ClaimsAuthenticationType = claimsAuthenticationType;
        }
        #endregion Construction
    }
}
