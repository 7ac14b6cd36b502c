/*
 * Wraps a Query in the QueryPacket root element with a Revision attribute, producing the XML
 * string that SearchService sends; callers configure the packet through its Query property before
 * serializing.
 */
using System.Xml.Linq;

namespace SlamCms.SharePointServices.Search
{
    public class QueryPacket
    {
        Query _query;

        public Query Query
        {
            get { return _query; }
        }
        
        public QueryPacket()
        {
            _query = new Query();
        }

        public override string ToString()
        {
            return ToXml().ToString();
        }

        public XElement ToXml()
        {
            var queryPacketXml = new XElement("QueryPacket",
                new XAttribute("Revision", "1000"),
                Query.ToXml());
            return queryPacketXml;
        }
    }
}
