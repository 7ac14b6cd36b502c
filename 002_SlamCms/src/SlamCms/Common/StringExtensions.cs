using System;
using System.Web;

namespace SlamCms.Common
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string inputString)
        {
            return string.IsNullOrWhiteSpace(inputString);
        }


        public static IHtmlString ToHtml(this string inputString)
        {
            return System.Web.Mvc.MvcHtmlString.Create(inputString);
        }

        public static IHtmlString ToUrl(this string input, IHtmlString baseUrl)
        {
            return input.ToUrl(baseUrl.ToHtmlString());
        }

        /// <summary>
        /// The order of the checks matters. An absolute input always wins and baseUrl is then
        /// ignored. A relative input is combined with an absolute baseUrl the way a browser
        /// resolves links, so a leading '/' on input replaces the base path.
        /// </summary>
        public static IHtmlString ToUrl(this string input, string baseUrl = null)
        {
            Uri result;

            // Check if input is an absolute URI: http://hello.com or //hello.com
            if(input != null && input.StartsWith("//", StringComparison.Ordinal))
            {
                return input.ToHtml();
            }

            if(Uri.TryCreate(input, UriKind.Absolute, out result))
            {
                return result.ToString().ToHtml();
            }

            // Check if input is a relative URI
            if(baseUrl == null && Uri.TryCreate(input, UriKind.Relative, out result))
            {
                return result.ToString().ToHtml();
            }

            // Check if input is a relative URI not starting with a '/': hello.com/edito
            if(baseUrl == null)
            {
                return input.ToHtml();
            }

            // Check if baseUrl is an absolute URI
            Uri baseAbsoluteUri;
            if(Uri.TryCreate(baseUrl, UriKind.Absolute, out baseAbsoluteUri) && Uri.TryCreate(baseAbsoluteUri, input, out result))
            {
                return result.ToString().ToHtml();
            }

            // Just add the baseUrl to the input
            return (baseUrl + input).ToHtml();
        }
    }
}
