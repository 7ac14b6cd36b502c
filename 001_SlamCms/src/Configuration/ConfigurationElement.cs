using System.Xml.Linq;

namespace SlamCms.Configuration
{
    /// <summary>
    /// One element of a configuration file; its attributes are read by name.
    /// </summary>
    public class ConfigurationElement
    {
        private readonly XElement _element;

        public ConfigurationElement(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The attribute's value, or null when the element has no such attribute.
        /// </summary>
        public string this[string attributeName]
        {
            get
            {
                var attribute = _element.Attribute(attributeName);
                return attribute == null ? null : attribute.Value;
            }
        }
    }
}
