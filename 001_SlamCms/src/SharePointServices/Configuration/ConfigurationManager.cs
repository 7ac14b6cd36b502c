/*
 * Hides the base Environment with a separately cached SharePointServiceEnvironmentConfiguration.
 * Because the static fields are distinct, the base ConfigurationManager.Environment builds its own
 * instance, and each instance reads Environment.config on its own.
 */
using SlamCms.Configuration;

namespace SlamCms.SharePointServices.Configuration
{
    public class ConfigurationManager : SlamCms.Configuration.ConfigurationManager
    {
        #region Fields

        private static SharePointServiceEnvironmentConfiguration _environmentConfiguration;
        #endregion Fields
        #region Properties

        public static new SharePointServiceEnvironmentConfiguration Environment
        {
            get
            {
                if (_environmentConfiguration == null)
                {
                    _environmentConfiguration = new SharePointServiceEnvironmentConfiguration();
                }
                return _environmentConfiguration;
            }
        }
        #endregion Properties
    }
}
