/*
 * Loads Solution.config from the configuration folder into its base Configuration and builds the
 * Settings dictionary from it. It then copies matching settings onto public writable properties.
 */
using System.IO;
using System.Xml.Linq;
using SlamCms.Common;

namespace SlamCms.Configuration
{
    /// <summary>
    /// Settings shared by every environment of the solution, read from Solution.config in the
    /// config folder; same Settings shape as Environment.config.
    /// </summary>
    public class SolutionConfiguration : Configuration, IConfigurationSettings
    {
        private ConfigurationSettingDictionary _settings;

        public SolutionConfiguration() : base()
        {
            var solutionConfigurationFilePath = Path.Combine(ConfigurationManager.ConfigurationFolderPath, "Solution.config");
            // A missing file stops construction, and the message gives the full path where the
            // file was expected.
            if (!File.Exists(solutionConfigurationFilePath))
            {
                throw new FileNotFoundException("Solution.config not found. SLAM CMS Configuration expects the Solution.config for this application to exist at " + solutionConfigurationFilePath);
            }
            // Load must run before LoadProperties, which reads Settings and would find it null
            // otherwise.
            Load(XDocument.Load(solutionConfigurationFilePath));
            ConfigurationHelpers.LoadProperties(this);
        }

        public ConfigurationSettingDictionary Settings
        {
            get
            {
                return _settings;
            }
        }

        protected override void Load(XDocument configurationXml)
        {
            base.Load(configurationXml);
            // Built after base.Load, so Settings reflects the document just loaded.
            _settings = new ConfigurationSettingDictionary(this);
        }
    }
}
