using System;
using System.Collections.Generic;

namespace SlamCms.Configuration
{
    /// <summary>
    /// The ConnectionStrings section: &lt;ConnectionStrings&gt;&lt;ConnectionString ... /&gt;&lt;/ConnectionStrings&gt;,
    /// keyed by Name (ignoring case; an unnamed one by its position) and enumerated in document order.
    /// </summary>
    public class EnvironmentConfigurationConnectionStringDictionary : Dictionary<string, EnvironmentConfigurationConnectionString>
    {
        public EnvironmentConfigurationConnectionStringDictionary(Configuration configuration)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var element in configuration["ConnectionStrings.ConnectionString"])
            {
                var connectionString = new EnvironmentConfigurationConnectionString(element);
                base[connectionString.Name ?? Count.ToString()] = connectionString;
            }
        }

        /// <summary>
        /// The connection string of that name, or null.
        /// </summary>
        public new EnvironmentConfigurationConnectionString this[string name]
        {
            get
            {
                EnvironmentConfigurationConnectionString value;
                return TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
