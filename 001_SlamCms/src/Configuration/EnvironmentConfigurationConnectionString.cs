namespace SlamCms.Configuration
{
    /// <summary>
    /// &lt;ConnectionString Name="..." ConnectionString="..." ProviderName="..." /&gt;. ProviderName is
    /// the invariant name of the ADO.NET provider (DbProviderFactories) that opens the connection.
    /// </summary>
    public class EnvironmentConfigurationConnectionString
    {
        public EnvironmentConfigurationConnectionString(ConfigurationElement element)
        {
            Name = element["Name"];
            ConnectionString = element["ConnectionString"];
            ProviderName = element["ProviderName"];
        }

        public string Name { get; private set; }
        public string ConnectionString { get; private set; }
        public string ProviderName { get; private set; }
    }
}
