/*
 * Holds the settings of one SharePoint search request and renders them as the Query element of the
 * search web service's XML packet. Callers fill QueryText, the paging range and the result flags,
 * and add the managed property names to return to Properties. They then call ToXml or ToString,
 * whose output QueryPacket wraps in its envelope.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace SlamCms.SharePointServices.Search
{
    public class Query
    {
        List<string> _properties;

        public List<string> Properties
        {
            get { return _properties; }
        }

        public Query()
        {
            _properties = new List<string>();
            // The defaults ask for relevant and special-terms results, starting at item 1 with up
            // to 10000 rows, so a caller who only sets QueryText gets one large first page.
            IncludeRelevantResults = true;
            IncludeSpecialTermsResults = true;
            StartItemIndex = 1;
            Count = 10000;
        }

        public string QueryText { get; set; }
        public int StartItemIndex { get; set; }
        public int Count { get; set; }
        public bool IncludeRelevantResults { get; set; }
        public bool IncludeSpecialTermsResults { get; set; }

        public override string ToString()
        {
            return ToXml().ToString();
        }

        /// <summary>
        /// QueryText must be non-null before this runs, because the XText constructor rejects null.
        /// An empty Properties list still emits an empty Properties element at the end of the
        /// query.
        /// </summary>
        public XElement ToXml()
        {
            var properties = new XElement("Properties");
            foreach (var property in Properties)
            {
                properties.Add(new XElement("Property", new XAttribute("name", property)));
            }
            // The two result flags are lowercased because bool.ToString yields "True" or "False",
            // while every other switch in the packet is written as "true" or "false".
            var queryXml = new XElement("Query",
                new XElement("Context",
                    new XElement("QueryText",
                        new XAttribute("language", "en-US"),
                        new XAttribute("type", "MSSQLFT"),
                        new XText(QueryText))),
                new XElement("SupportedFormats",
                    new XAttribute("Format", "urn:Microsoft.Search.Response.Document.Document")),
                new XElement("ResultProvider", new XText("SharepointSearch")),
                new XElement("Range",
                    new XElement("StartAt", new XText(StartItemIndex.ToString())),
                    new XElement("Count", new XText(Count.ToString()))),
                new XElement("EnableStemming", new XText("true")),
                new XElement("EnableSpellCheck", new XText("Off")),
                new XElement("IncludeSpecialTermsResults", new XText(IncludeSpecialTermsResults.ToString().ToLower())),
                new XElement("IncludeRelevantResults", new XText(IncludeRelevantResults.ToString().ToLower())),
                new XElement("ImplicitAndBehavior", new XText("true")),
                new XElement("TrimDuplicates", new XText("true")),
                properties);
            return queryXml;
        }
    }
}
