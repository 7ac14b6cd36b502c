/*
 * Collects HTML fragments and writes them out as one string, one fragment per line.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
    public class IncludeRenderer : IHtmlString
    {
        public IList<IHtmlString> includes;

        public IncludeRenderer()
        {
            includes = new List<IHtmlString>();
        }

        /// <summary>
        /// Null fragments are dropped, and returning this allows Add calls to be chained.
        /// </summary>
        public IncludeRenderer Add(IHtmlString include)
        {
            if (include == null)
                return this;

            includes.Add(include);
            return this;
        }

        public string ToHtmlString()
        {
            var sb = new StringBuilder();
            // Fragments render in the order they were added, and each is rendered again on every
            // call. A fragment whose output is blank adds nothing, not even an empty line.
            foreach (var include in includes)
            {
                var text = include.ToHtmlString();
                if (!text.IsNullOrWhiteSpace())
                {
                    sb.AppendLine(text);
                }
            }
            return sb.ToString();
        }
    }
}
