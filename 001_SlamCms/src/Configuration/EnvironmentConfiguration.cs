/*
 * Environment configuration read from Environment.config in the solution's config folder. The
 * constructor parses the file, and Load flattens it through the base class. Load then builds the
 * applications, connection strings and settings dictionaries from this instance and takes the
 * first application and connection string as defaults. ConfigurationHelpers.LoadProperties runs
 * last, after all of that is in place.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SlamCms.Common;

namespace SlamCms.Configuration
{
    public class EnvironmentConfiguration : Configuration, IConfigurationSettings
    {
        #region Fields
        private EnvironmentConfigurationConnectionStringDictionary _connectionStrings;

        private ConfigurationSettingDictionary _settings;

        private ConfigurationApplicationDictionary _applications;

        private ConfigurationApplication _defaultApplication;

        private EnvironmentConfigurationConnectionString _defaultConnectionString;
        #endregion Fields
        #region Properties

        public ConfigurationApplicationDictionary Applications
        {
            get
            {
                return _applications;
            }
        }

        public ConfigurationApplication DefaultApplication
        {
            get
            {
                return _defaultApplication;
            }
        }

        public EnvironmentConfigurationConnectionStringDictionary ConnectionStrings
        {
            get
            {
                return _connectionStrings;
            }
        }

        public EnvironmentConfigurationConnectionString DefaultConnectionString
        {
            get
            {
                return _defaultConnectionString;
            }
        }

        public ConfigurationSettingDictionary Settings
        {
            get
            {
                return _settings;
            }
        }
        #endregion Properties

        #region Construction

        public EnvironmentConfiguration() : base()
        {
            // Resolving ConfigurationFolderPath locates the solution root, and it throws if the
            // config folder is missing, before the file check here is reached.
            var environmentConfigurationFilePath = Path.Combine(ConfigurationManager.ConfigurationFolderPath, "Environment.config");
            if (!File.Exists(environmentConfigurationFilePath))
            {
                throw new FileNotFoundException("Environment.config not found. SLAM CMS Configuration expects the Environment.config for this application to exist at " + environmentConfigurationFilePath);
            }
            Load(XDocument.Load(environmentConfigurationFilePath));
            ConfigurationHelpers.LoadProperties(this);
        }
        #endregion Construction

        #region Methods

        protected override void Load(XDocument configurationXml)
        {
            // Runs first so that the element map is already filled when the dictionaries below are
            // handed this instance.
            base.Load(configurationXml);

            _applications = new ConfigurationApplicationDictionary(this);
            _connectionStrings = new EnvironmentConfigurationConnectionStringDictionary(this);
            _settings = new ConfigurationSettingDictionary(this);

            // The default is the first entry the dictionary enumerates; with no entries the
            // default stays null.
            if (_applications.Any())
            {
                _defaultApplication = _applications.FirstOrDefault().Value;
            }

            if (_connectionStrings.Any())
            {
                _defaultConnectionString = _connectionStrings.FirstOrDefault().Value;
            }
        }
        #endregion Methods
    }
}
