namespace SlamCms.Configuration
{
    /// <summary>
    /// A configuration that carries a Settings section of named values.
    /// </summary>
    public interface IConfigurationSettings
    {
        ConfigurationSettingDictionary Settings { get; }
    }
}
