/*
 * Runs full-text SQL queries against SharePoint's search web service and returns the
 * RelevantResults table. The array overload assembles a FREETEXT query over the given fields and
 * scopes and hands it to the string overload. That overload opens a search client and adds a
 * claims header when configured. It then packs the query into a QueryPacket whose returned
 * properties come from the SELECT list, and calls QueryEx.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SlamCms.Common;
using SlamCms.SharePointServices.Authentication;
using SlamCms.SharePointServices.Configuration;
using SlamCms.SharePointServices.Search;
using System.Text.RegularExpressions;

namespace SlamCms.SharePointServices
{
    public class SearchService
    {
        /// <summary>
        /// Captures everything between a leading select and the first following from, matching
        /// lazily and across lines, so the selected column list can be copied into the packet's
        /// Properties.
        /// </summary>
        private static Regex _selectPattern = new Regex(@"^select(.*?)from", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static ServiceResponse<DataTable> GetRelevantResults(string siteUrl, string[] fields, string[] scopes, string searchTerm)
        {
            string scopeQuery = "";
            // Each scope becomes a clause ending in " OR ". For scopes {"A","B"} this yields
            // ("SCOPE"='A') OR ("SCOPE"='B') OR, and the next line cuts the last four characters.
            // At least one scope is needed: an empty array leaves a zero-length string, and
            // Substring then receives a negative length.
            foreach (var scope in scopes)
            {
                scopeQuery += string.Format("(\"SCOPE\"='{0}') OR ", EscapeQueryLiteral(scope));
            }
            scopeQuery = scopeQuery.Substring(0, (scopeQuery.Length - 4));
            string CAML = string.Format("Select {0} FROM Scope() WHERE FREETEXT(DefaultProperties, '{1}')  AND ({2}) ORDER BY \"Rank\" DESC", string.Join(", ", fields), EscapeQueryLiteral(searchTerm), scopeQuery);
            return GetRelevantResults(siteUrl, CAML);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted literal, e.g. it's becomes
        /// it''s; null passes through unchanged.
        /// </summary>
        private static string EscapeQueryLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Executes SharePoint search using a full-text SQL query.
        /// </summary>
        /// <param name="siteUrl">URL of the SharePoint search scope (site, web, list, doc library etc.)</param>
        /// <param name="queryText">The full-text SQL query to execute.</param>
        public static ServiceResponse<DataTable> GetRelevantResults(string siteUrl, string queryText)
        {
            var client = ServiceClients.GetSearchServiceClient(siteUrl);
            var isClaimsAuthentication = false;
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var claimsAuthType = (ClaimsAuthenticationType)Enum.Parse(typeof(ClaimsAuthenticationType), ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType);
                isClaimsAuthentication = true;
            }
            // The scope must exist before OperationContext.Current is used to attach the HTTP
            // header, and it stays open until QueryEx has been sent.
            var operationContext = new OperationContextScope(client.InnerChannel);
            if (isClaimsAuthentication)
            {
                var requestMessage = new HttpRequestMessageProperty();
                requestMessage.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = requestMessage;
            }
            var query = new QueryPacket();
            query.Query.QueryText = queryText;
            query.Query.IncludeSpecialTermsResults = false;

            // Set the returned managed properties to those in the SELECT statement
            var selectValue = "";
            // Only the first match is used. For "Select Title, Path FROM Scope()", whitespace is
            // stripped to give "Title,Path", and each name is added as a returned property.
            foreach (Match match in _selectPattern.Matches(queryText))
            {
                selectValue = Regex.Replace(match.Groups[1].Value, @"\s", "");
                break;
            }
            if (!selectValue.IsNullOrEmpty())
            {
                foreach (var property in selectValue.Split(','))
                {
                    query.Query.Properties.Add(property);
                }
            }

            DataSet dataSet;
            try { dataSet = client.QueryEx(query.ToString()); }
            finally { operationContext.Dispose(); }
            // A response without a RelevantResults table yields an empty DataTable rather than
            // null.
            var results = new DataTable();
            if (dataSet.Tables.Contains("RelevantResults"))
            {
                results = dataSet.Tables["RelevantResults"];
            }
            return new ServiceResponse<DataTable>
            {
                Response = results
            };
        }
    }
}
