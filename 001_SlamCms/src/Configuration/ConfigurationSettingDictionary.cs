using System;
using System.Collections.Generic;

namespace SlamCms.Configuration
{
    /// <summary>
    /// The Settings section: &lt;Settings&gt;&lt;Setting Name="..." Value="..." /&gt;&lt;/Settings&gt;,
    /// keyed by Name (ignoring case). A later Setting with the same Name replaces the earlier one.
    /// </summary>
    public class ConfigurationSettingDictionary : Dictionary<string, string>
    {
        public ConfigurationSettingDictionary(Configuration configuration)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var element in configuration["Settings.Setting"])
            {
                var name = element["Name"];
                if (name != null)
                {
                    base[name] = element["Value"];
                }
            }
        }

        /// <summary>
        /// The setting's value, or null when there is no setting of that name.
        /// </summary>
        public new string this[string name]
        {
            get
            {
                string value;
                return TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
