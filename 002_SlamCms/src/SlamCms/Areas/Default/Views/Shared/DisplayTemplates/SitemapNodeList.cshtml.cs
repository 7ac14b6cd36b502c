using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.Security;
using System.Web.UI;
using SlamCms.Collections;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Data.Search;
using SlamCms.Web.Mvc;
namespace SlamCms.Areas.Default.Views.Shared.DisplayTemplates
{
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using SlamCms.Web.Mvc;
    using SlamCms.Collections;
    using SlamCms.Common;
    using SlamCms.Data;
    using SlamCms.Data.Search;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "1.4.1.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Areas/Default/Views/Shared/DisplayTemplates/SitemapNodeList.cshtml")]
    public class SitemapNodeList : System.Web.Mvc.WebViewPage<object>
    {
        public SitemapNodeList()
        {
        }
        public override void Execute()
        {
        }
    }
}
#pragma warning restore 1591
