using System;
using System.Linq;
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
#pragma warning disable 1591

namespace SlamCms.Areas.Default.Views.Shared.DisplayTemplates
{
    #line 1 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 2 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.ComponentModel;
    
    #line default
    #line hidden
    
    #line 4 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 5 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Dynamic;
    
    #line default
    #line hidden
    
    #line 6 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 7 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 8 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Linq;
    
    #line default
    #line hidden
    
    #line 9 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 10 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 11 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 12 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 13 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web;
    
    #line default
    #line hidden
    
    #line 14 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 15 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web.Mvc;
    
    #line default
    #line hidden
    
    #line 16 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web.Mvc.Ajax;
    
    #line default
    #line hidden
    
    #line 17 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web.Mvc.Html;
    
    #line default
    #line hidden
    
    #line 18 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web.Routing;
    
    #line default
    #line hidden
    
    #line 19 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web.Security;
    
    #line default
    #line hidden
    
    #line 20 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using System.Web.UI;
    
    #line default
    #line hidden
    
    #line 21 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 22 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using SlamCms.Web.Mvc;
    
    #line default
    #line hidden
    
    #line 23 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    
    #line default
    #line hidden
    
    #line 24 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using SlamCms.Collections;
    
    #line default
    #line hidden
    
    #line 25 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using SlamCms.Common;
    
    #line default
    #line hidden
    
    #line 26 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using SlamCms.Data;
    
    #line default
    #line hidden
    
    #line 27 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
    using SlamCms.Data.Search;
    
    #line default
    #line hidden
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "1.4.1.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Areas/Default/Views/Shared/DisplayTemplates/TagTreeNode.cshtml")]
    public partial class TagTreeNode : System.Web.Mvc.WebViewPage<SlamCms.Data.TagTreeNode>
    {
        public TagTreeNode()
        {
        }
        public override void Execute()
        {

WriteLiteral("\r\n");



            
            #line 1 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
 if (Model.Type == TagTreeNodeType.Category)
{
    if (!Model.Text.IsNullOrWhiteSpace())
    {
        
        
        #line default
        #line hidden
WriteLiteral("\t\t<h2>");


       Write(Model.Text);

        
        #line default
        #line hidden
WriteLiteral("</h2>\r\n");


    }
}
else if (Model.Type == TagTreeNodeType.Tag)
{
    
    
    #line default
    #line hidden
WriteLiteral("\t<a class=\"");


        Write(Model.IsSelected ? "active" : "");

    
    #line default
    #line hidden
WriteLiteral("\" href=\"");


                                    Write(Model.Url);

    
    #line default
    #line hidden
WriteLiteral("\" rel=\"nofollow\">");


                                                      Write(Model.Text);

    
    #line default
    #line hidden

   Write(GetAdditionalText(Model));

    
    #line default
    #line hidden
WriteLiteral("</a>\r\n");


}


            
            #line default
            #line hidden
            
            #line 31 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
 if (Model.Children.Any())
{
    
            
            #line default
            #line hidden
WriteLiteral("<ul>\r\n");


           
            #line 33 "..\..\Areas\Default\Views\Shared\DisplayTemplates\TagTreeNode.cshtml"
     foreach (SlamCms.Data.TagTreeNode childNode in Model.Children)
    {
        
            
            #line default
            #line hidden
WriteLiteral("\t<li class=\"");


                                         Write(childNode.IsSelected ? "selected" : "");

            
            #line default
            #line hidden
WriteLiteral("\">");


                                                                           Write(Html.DisplayFor(m => childNode));

            
            #line default
            #line hidden
WriteLiteral("</li>\r\n");


    }

            
            #line default
            #line hidden
WriteLiteral("</ul>\r\n");


}

        }
    }
}
#pragma warning restore 1591
