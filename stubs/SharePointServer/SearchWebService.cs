// Stands in for SharePoint 2010's web services: /_vti_bin/search.asmx QueryEx, a full-text
// search over the stored list items answered as a DataSet with a RelevantResults table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// Understands the full-text SQL the library builds: SELECT columns FROM Scope() WHERE
    /// FREETEXT(column, 'words') AND ("SCOPE"='name' OR ...) ORDER BY "Rank" DESC. An item
    /// matches when every word occurs in its fields; its rank counts the occurrences. Scope
    /// "All Sites" holds every list, any other name the lists with that title or listed in their
    /// Scopes attribute. Items of moderated lists show only once approved.
    /// </summary>
    public class SearchWebService
    {
        private static readonly Regex SelectPattern = new Regex(@"^\s*select\s+(?<columns>.*?)\s+from\s+scope\(\s*\)\s*(where\s+(?<where>.*?))?\s*(order\s+by\s+(?<order>.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex FreeTextPattern = new Regex(@"freetext\s*\(\s*(?<column>[^,]+?)\s*,\s*'(?<words>(?:[^']|'')*)'\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex ScopePattern = new Regex(@"""?scope""?\s*=\s*'(?<scope>(?:[^']|'')*)'", RegexOptions.IgnoreCase);
        private static readonly string[] SystemFields = { "ID", "UniqueId", "owshiddenversion", "Created", "Modified", "_UIVersionString", "FileRef", "FileDirRef", "CheckoutUser", "_ModerationStatus", "Author", "Editor" };

        private readonly ListStore _store;

        public SearchWebService(ListStore store)
        {
            _store = store;
        }

        public XElement Invoke(XElement operation, Uri requestUrl)
        {
            if (operation.Name.LocalName != "QueryEx")
            {
                throw new SoapFaultException("search.asmx has no operation " + operation.Name.LocalName + ".");
            }
            var packet = XDocument.Parse(Soap.Parameter(operation, "queryXml") ?? "");
            var queryText = packet.Descendants().FirstOrDefault(e => e.Name.LocalName == "QueryText");
            if (queryText == null)
            {
                throw new SoapFaultException("The query packet has no QueryText.");
            }
            var startAt = (int?)packet.Descendants().FirstOrDefault(e => e.Name.LocalName == "StartAt") ?? 1;
            var count = (int?)packet.Descendants().FirstOrDefault(e => e.Name.LocalName == "Count") ?? 10;
            var properties = packet.Descendants().Where(e => e.Name.LocalName == "Property").Select(e => (string)e.Attribute("name")).ToList();

            var dataSet = Query(queryText.Value, properties, startAt, count, requestUrl);
            return new XElement(Soap.Search + "QueryExResponse",
                new XElement(Soap.Search + "QueryExResult", ToXml(dataSet)));
        }

        private DataSet Query(string sql, IList<string> properties, int startAt, int count, Uri requestUrl)
        {
            var match = SelectPattern.Match(sql);
            if (!match.Success)
            {
                throw new SoapFaultException("The query is not a full-text SQL SELECT ... FROM Scope() query.");
            }
            var columns = properties.Count > 0
                ? properties
                : match.Groups["columns"].Value.Split(',').Select(c => c.Trim().Trim('"')).Where(c => c.Length > 0).ToList();

            var where = match.Groups["where"].Value;
            var freeTexts = FreeTextPattern.Matches(where).Cast<Match>().ToList();
            var scopes = ScopePattern.Matches(where).Cast<Match>().Select(m => m.Groups["scope"].Value.Replace("''", "'")).ToList();
            var rest = ScopePattern.Replace(FreeTextPattern.Replace(where, ""), "");
            // Anything left after the FREETEXT calls, the SCOPE comparisons, AND, OR, parentheses
            // and whitespace are stripped makes the query fault here, while SharePoint's full-text
            // SQL also accepts other predicates such as CONTAINS.
            if (Regex.Replace(rest, @"\b(and|or)\b|[()\s]", "", RegexOptions.IgnoreCase).Length > 0)
            {
                throw new SoapFaultException("Unsupported search condition: " + rest.Trim());
            }

            var baseUrl = requestUrl.GetLeftPart(UriPartial.Authority);
            var hits = new List<KeyValuePair<int, Dictionary<string, object>>>();
            foreach (var list in _store.Lists)
            {
                if (scopes.Count > 0 && !scopes.Any(s => string.Equals(s, "All Sites", StringComparison.OrdinalIgnoreCase) ||
                                                         string.Equals(s, list.Title, StringComparison.OrdinalIgnoreCase) ||
                                                         list.Scopes.Contains(s, StringComparer.OrdinalIgnoreCase)))
                {
                    continue;
                }
                foreach (var item in list.Items)
                {
                    if (list.ModerationEnabled && (string)item.Attribute("_ModerationStatus") != "0")
                    {
                        continue;
                    }
                    // The rank is a plain count of word occurrences, and an item needs every word
                    // of every FREETEXT to count at all, whereas SharePoint computes Rank with its
                    // own ranking model.
                    var rank = Rank(item, freeTexts);
                    if (rank > 0 || freeTexts.Count == 0)
                    {
                        hits.Add(new KeyValuePair<int, Dictionary<string, object>>(rank, Describe(list, item, baseUrl)));
                    }
                }
            }

            var table = new DataTable("RelevantResults");
            foreach (var column in columns)
            {
                table.Columns.Add(column, ColumnType(column));
            }
            var order = match.Groups["order"].Value.Trim();
            var ordered = OrderHits(hits, order);
            foreach (var hit in ordered.Skip(Math.Max(0, startAt - 1)).Take(count))
            {
                var row = table.NewRow();
                foreach (var column in columns)
                {
                    object value;
                    if (string.Equals(column, "Rank", StringComparison.OrdinalIgnoreCase))
                    {
                        row[column] = (long)hit.Key;
                    }
                    else if (hit.Value.TryGetValue(column, out value) && value != null)
                    {
                        row[column] = Convert.ChangeType(value, table.Columns[column].DataType, CultureInfo.InvariantCulture);
                    }
                }
                table.Rows.Add(row);
            }
            var dataSet = new DataSet("Results");
            dataSet.Tables.Add(table);
            dataSet.AcceptChanges();
            return dataSet;
        }

        private static IEnumerable<KeyValuePair<int, Dictionary<string, object>>> OrderHits(List<KeyValuePair<int, Dictionary<string, object>>> hits, string order)
        {
            if (order.Length == 0)
            {
                return hits;
            }
            // Only the first ORDER BY column is used, and the rest of the list is ignored, while
            // SharePoint's full-text SQL can sort on several columns.
            var parts = order.Split(',')[0].Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var column = parts[0].Trim('"');
            var descending = parts.Length > 1 && string.Equals(parts[1], "DESC", StringComparison.OrdinalIgnoreCase);
            Func<KeyValuePair<int, Dictionary<string, object>>, object> key = h =>
            {
                object value;
                return string.Equals(column, "Rank", StringComparison.OrdinalIgnoreCase) ? h.Key : (h.Value.TryGetValue(column, out value) ? value : null);
            };
            return descending ? hits.OrderByDescending(key) : hits.OrderBy(key);
        }

        /// <summary>
        /// Occurrences of the FREETEXT words in the item's text fields (or the named field); 0
        /// when any word is missing.
        /// </summary>
        private static int Rank(XElement item, IEnumerable<Match> freeTexts)
        {
            var rank = 0;
            foreach (var freeText in freeTexts)
            {
                var column = freeText.Groups["column"].Value.Trim().Trim('"');
                var texts = string.Equals(column, "DefaultProperties", StringComparison.OrdinalIgnoreCase)
                    ? item.Attributes().Where(a => !SystemFields.Contains(a.Name.LocalName)).Select(a => a.Value).ToList()
                    : new List<string> { SharePointList.GetField(item, column) ?? "" };
                var words = freeText.Groups["words"].Value.Replace("''", "'")
                    .Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var word in words)
                {
                    var pattern = new Regex(@"\b" + Regex.Escape(word.Trim('"')) + @"\b", RegexOptions.IgnoreCase);
                    var occurrences = texts.Sum(t => pattern.Matches(t).Count);
                    if (occurrences == 0)
                    {
                        return 0;
                    }
                    rank += occurrences;
                }
            }
            return rank;
        }

        /// <summary>
        /// The managed properties of an item: its fields plus Title, Path/Url, Size, Write,
        /// Author, SiteName, IsDocument and WorkId.
        /// </summary>
        private Dictionary<string, object> Describe(SharePointList list, XElement item, string baseUrl)
        {
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var attribute in item.Attributes())
            {
                properties[attribute.Name.LocalName] = attribute.Value;
            }
            var fileRef = (string)item.Attribute("FileRef");
            var path = list.IsDocumentLibrary && fileRef != null
                ? baseUrl + Uri.EscapeUriString(fileRef)
                : baseUrl + Uri.EscapeUriString(list.RootFolder) + "/DispForm.aspx?ID=" + (string)item.Attribute("ID");
            properties["Title"] = (string)item.Attribute("Title") ?? (string)item.Attribute("FileLeafRef");
            properties["Path"] = path;
            properties["Url"] = path;
            properties["SiteName"] = baseUrl + list.WebUrl;
            properties["IsDocument"] = list.IsDocumentLibrary;
            properties["WorkId"] = (long)list.Id.GetHashCode() * 100000 + (int)item.Attribute("ID");
            properties["Write"] = DateTime.Parse((string)item.Attribute("Modified"), CultureInfo.InvariantCulture);
            if (list.IsDocumentLibrary && fileRef != null)
            {
                var file = new FileInfo(_store.GetFilePath(fileRef));
                properties["Size"] = file.Exists ? file.Length : 0L;
            }
            return properties;
        }

        private static Type ColumnType(string column)
        {
            switch (column.ToLowerInvariant())
            {
                case "rank":
                case "size":
                case "workid":
                    return typeof(long);
                case "write":
                    return typeof(DateTime);
                case "isdocument":
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// The DataSet as an .asmx service returns it: its schema followed by a diffgram.
        /// </summary>
        private static IEnumerable<XElement> ToXml(DataSet dataSet)
        {
            var schema = new StringWriter();
            dataSet.WriteXmlSchema(schema);
            var diffgram = new StringWriter();
            dataSet.WriteXml(diffgram, XmlWriteMode.DiffGram);
            return new[] { XElement.Parse(schema.ToString()), XElement.Parse(diffgram.ToString()) };
        }
    }
}
