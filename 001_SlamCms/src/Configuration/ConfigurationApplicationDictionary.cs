using System;
using System.Collections.Generic;

namespace SlamCms.Configuration
{
    /// <summary>
    /// The Applications section: &lt;Applications&gt;&lt;Application ... /&gt;&lt;/Applications&gt;, keyed by
    /// Name (ignoring case; an unnamed one by its position) and enumerated in document order.
    /// </summary>
    public class ConfigurationApplicationDictionary : Dictionary<string, ConfigurationApplication>
    {
        public ConfigurationApplicationDictionary(Configuration configuration)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var element in configuration["Applications.Application"])
            {
                var application = new ConfigurationApplication(element);
                base[application.Name ?? Count.ToString()] = application;
            }
        }

        /// <summary>
        /// The application of that name, or null.
        /// </summary>
        public new ConfigurationApplication this[string name]
        {
            get
            {
                ConfigurationApplication value;
                return TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
