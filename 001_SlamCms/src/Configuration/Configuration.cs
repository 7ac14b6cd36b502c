/*
 * Base class for configuration backed by XML. Load keeps the document and flattens every element
 * below the root into a map from dotted name paths to the elements at that path, in document
 * order. Subclasses call Load, then read entries through the indexer or ContainsElement.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SlamCms.Configuration
{
    public abstract class Configuration
    {
        #region Fields
        private XDocument _configurationXml;

        private Dictionary<string, List<ConfigurationElement>> _elements;
        #endregion Fields
        #region Properties

        /// <summary>
        /// A missing name yields a new empty list that is not stored, so adding to it changes
        /// nothing in the map.
        /// </summary>
        public List<ConfigurationElement> this[string elementName]
        {
            get
            {
                var elements = default(List<ConfigurationElement>);
                if (_elements.ContainsKey(elementName))
                {
                    elements = _elements[elementName];
                }
                else
                {
                    elements = new List<ConfigurationElement>();
                }
                return elements;
            }
        }

        protected XDocument ConfigurationXml
        {
            get
            {
                if (_configurationXml == null)
                {
                    throw new NullReferenceException("Configuration XML must be loaded prior to referencing ConfigurationXml.");
                }
                return _configurationXml;
            }
        }
        #endregion Properties

        #region Construction

        public Configuration()
        {
            _elements = new Dictionary<string, List<ConfigurationElement>>();
        }
        #endregion Construction

        #region Methods

        public bool ContainsElement(string elementName)
        {
            return _elements.ContainsKey(elementName);
        }

        protected virtual void Load(XDocument configurationXml)
        {
            _configurationXml = configurationXml;
            // The root element itself is not added, so every key starts at one of its children.
            foreach (var configElement in configurationXml.Root.Elements())
            {
                AddElement(configElement, "");
            }
        }

        /// <summary>
        /// Example: &lt;Root&gt;&lt;A&gt;&lt;B/&gt;&lt;/A&gt;&lt;A/&gt;&lt;/Root&gt; gives key A
        /// with two entries and key A.B with one. Repeated names append, so index 0 is the first in
        /// the document, and each stored key holds at least one element. Load never clears the map,
        /// so a second Load appends to the existing lists.
        /// </summary>
        private void AddElement(XElement element, string prependName)
        {
            if (_elements.ContainsKey(prependName + element.Name))
            {
                _elements[prependName + element.Name].Add(new ConfigurationElement(element));
            }
            else
            {
                var elementList = new List<ConfigurationElement>();
                elementList.Add(new ConfigurationElement(element));
                _elements.Add(prependName + element.Name, elementList);
            }

            foreach (var childElement in element.Elements())
            {
                AddElement(childElement, prependName + element.Name + ".");
            }
        }
        #endregion Methods
    }
}
