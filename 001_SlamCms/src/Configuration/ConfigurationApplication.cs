namespace SlamCms.Configuration
{
    /// <summary>
    /// An application of the solution: &lt;Application Name="..." AdminUrl="..." FrontEndUrl="..." /&gt;.
    /// AdminUrl is the SharePoint (authoring) site; FrontEndUrl the public web site.
    /// </summary>
    public class ConfigurationApplication
    {
        public ConfigurationApplication(ConfigurationElement element)
        {
            Name = element["Name"];
            AdminUrl = element["AdminUrl"];
            FrontEndUrl = element["FrontEndUrl"];
        }

        public string Name { get; private set; }
        public string AdminUrl { get; private set; }
        public string FrontEndUrl { get; private set; }
    }
}
