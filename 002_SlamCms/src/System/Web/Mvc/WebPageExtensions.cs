/*
 * Renders a Razor section when the page defines it, and otherwise renders the given default
 * template.
 */
using System;
using System.Web.WebPages;

namespace System.Web.Mvc
{
    public static class WebPageExtensions
    {
        public static HelperResult RenderSection(this WebPageBase webPage, string name, Func<object, HelperResult> defaultContents)
        {
            if(webPage.IsSectionDefined(name))
            {
                return webPage.RenderSection(name);
            }

            // The default template is invoked with a null model argument.
            return defaultContents(null);
        }
    }
}
