/*
 * Converts between a list of FeatureOnTagValue entries and a single string in which each entry is
 * four semicolon-separated parts, each entry wrapped in "##" markers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace SlamCms.SharePoint.Tagging.Services
{
    public class FeatureOnTagFieldServices : TaggingServices
    {
        /// <summary>
        /// The lookbehind and lookahead leave the "##" markers unconsumed, so neighbouring entries
        /// share one; "##1;A;top;X##2;B;low;Y##" yields "1;A;top;X" and "2;B;low;Y".
        /// </summary>
        private static Regex valueFormat = new Regex(@"(?<=##)(.*?)(?=##)", RegexOptions.Compiled);

        public static List<FeatureOnTagValue> ParseFeatureOnTagValue(string value)
        {
            List<FeatureOnTagValue> result = new List<FeatureOnTagValue>();
            string[] details;
            FeatureOnTagValue data;
            foreach (Match m in valueFormat.Matches(HttpUtility.HtmlDecode(value)))
            {
                details = m.Value.Split(';');
                data = new FeatureOnTagValue();
                data.Id = details[0];
                // Entries whose id is empty or "0" are skipped.
                if (string.IsNullOrEmpty(data.Id) || data.Id == "0")
                    continue;
                data.Title = details[1];
                data.FeatureLevel = details[2];
                // The fourth part must name a FeatureType member, or Enum.Parse throws; an entry
                // with fewer than four parts throws IndexOutOfRangeException.
                data.Type = (FeatureType)Enum.Parse(typeof(FeatureType), details[3]);
                result.Add(data);
            }
            return result;
        }

        public static string GetFeatureOnTagValue(List<FeatureOnTagValue> values)
        {
            // An empty list gives just "##". Parts must not contain ';' or "##" if the result is
            // to be read back the same way.
            string result = "##";
            foreach (FeatureOnTagValue data in values)
            {
                result += string.Format("{0};{1};{2};{3}##", data.Id, data.Title, data.FeatureLevel, data.Type.ToString());
            }
            return result;
        }
    }
}
