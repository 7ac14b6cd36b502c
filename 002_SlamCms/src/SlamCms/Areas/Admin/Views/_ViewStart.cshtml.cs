/*
 * Runs before each full view under the Admin area's Views folder (partial views skip it) and
 * points that view at the Default area's shared layout, so admin pages render inside the same
 * frame.
 */
#pragma warning disable 1591

namespace SlamCms.Areas.Admin.Views
{
    #line 1 "..\..\Havener\Areas\Admin\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    #line 1 "..\..\Havener\Areas\Admin\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    #line 1 "..\..\Havener\Areas\Admin\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    #line 1 "..\..\Havener\Areas\Admin\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using SlamCms;
    using SlamCms.Areas.Admin.Models;
    using SlamCms.Areas.Default;
    using SlamCms.Areas.Default.Controllers;
    using SlamCms.Areas.Default.Models;
    using SlamCms.Common;
    using SlamCms.Configuration;
    using SlamCms.Data;
    using SlamCms.Web;
    using SlamCms.Web.Mvc;
    
    #line 2 "..\..\Havener\Areas\Admin\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    /// <summary>
    /// The virtual path attribute maps this class to ~/Areas/Admin/Views/_ViewStart.cshtml, the
    /// path at which the view engine looks for it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "1.4.1.0")]
    [global::System.Web.WebPages.PageVirtualPathAttribute("~/Areas/Admin/Views/_ViewStart.cshtml")]
    public class ViewStart : System.Web.Mvc.ViewStartPage
    {
        public ViewStart()
        {
        }
        public override void Execute()
        {
            
            #line 2 "..\..\Havener\Areas\Admin\Views\_ViewStart.cshtml"
// Layout takes an app-relative path; a view can still assign its own Layout to override this
// default.
Layout = "~/Areas/Default/Views/Layout/_Layout.cshtml";

            
            #line default
            #line hidden
        }
    }
}
#pragma warning restore 1591
