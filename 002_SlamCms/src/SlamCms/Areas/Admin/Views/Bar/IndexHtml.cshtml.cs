/*
 * Renders the administration bar markup from a BarIndexViewModel in three parts. The left block
 * holds the optional logo and an Admin link. The centre holds an expiration box when the item has
 * one. The right block holds the draft badge, preview toggle, edit button, an optional menu of
 * JavaScript actions and a close link. Button images and the edit URL are chosen at the top of
 * Execute from PreviewMode, CanEdit and EditUrl, then the markup is written in document order:
 * WriteLiteral for fixed text and Write for values. The preview and close links target the Bar
 * controller's TogglePreviewMode and Close, and the Verify and Retire links target
 * ContentManagement in the Admin area.
 */
#pragma warning disable 1591

namespace SlamCms.Areas.Admin.Views.Bar
{
    #line 1 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    using System;
    
    #line default
    #line hidden
    #line 1 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    
    #line default
    #line hidden
    #line 1 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    using System.Linq;
    
    #line default
    #line hidden
    #line 1 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    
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
    
    #line 2 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    
    #line default
    #line hidden
    
    /// <summary>
    /// The virtual path ties this class to ~/Areas/Admin/Views/Bar/IndexHtml.cshtml, the view named
    /// "IndexHtml" that BarController.IndexHtml passes with its model.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "1.4.1.0")]
    [global::System.Web.WebPages.PageVirtualPathAttribute("~/Areas/Admin/Views/Bar/IndexHtml.cshtml")]
    public class IndexHtml : System.Web.Mvc.WebViewPage<SlamCms.Areas.Admin.Models.BarIndexViewModel>
    {
        public IndexHtml()
        {
        }
        /// <summary>
        /// Each Write and WriteLiteral appends to the output in sequence, so moving a block moves
        /// it in the markup; Model is dereferenced throughout and must be set.
        /// </summary>
        public override void Execute()
        {
            
            #line 3 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
 // PreviewMode true picks preview-on.jpg and false picks preview-off.jpg; the name is passed to
 // Html.StaticImage at the preview link further down.
 string previewButtonImage = Model.PreviewMode ? "preview-on.jpg" : "preview-off.jpg"; 
            
            #line default
            #line hidden
            
            #line 4 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
 if (Model.HasContentItem() && Model.ContentItem.CanPublish) { var publishUrl = Model.ContentItem.PublishUrl; } 
            
            #line default
            #line hidden
            
            #line 5 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
 if (Model.HasContentItem()) { var magicClass = Model.ContentItem.CanPublish ? " magic" : " magic-disabled"; } 
            
            #line default
            #line hidden
            
            #line 6 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
 // Without a content item, or when CanEdit is false, the edit link points to "#"; the controller
 // sets CanEdit to true unless CustomCanEdit overrides it.
 var editButtonUrl = Model.HasContentItem() && Model.ContentItem.CanEdit ? Model.ContentItem.EditUrl : "#"; 
            
            #line default
            #line hidden
            
            #line 7 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
 // Uses the same condition as the URL above, so edit-on.jpg always appears with a real edit URL
 // and edit-off.jpg with "#".
 var editButtonImage = Model.HasContentItem() && Model.ContentItem.CanEdit ? "edit-on.jpg" : "edit-off.jpg"; 
            
            #line default
            #line hidden
// Opens the bar container and its left block; the logo and Admin link go inside it.
WriteLiteral("<div id=\"adminBar\">\r\n\t<div class=\"left\">\r\n");
            
            #line 10 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
        // BarController.IndexHtml always sets ShowLogo to true.
        if (Model.ShowLogo) {
            
            #line default
            #line hidden
            
            #line 11 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
            Write(Html.StaticImage("slamcmslogo.jpg", "SlamCMS logo", new { @class = "logo" }));
            
            #line default
            #line hidden
            
            #line 11 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                                              
        }
            
            #line default
            #line hidden
WriteLiteral("\t\t<ul class=\"nav\">\r\n\t\t\t<li><a href=\"");
            
            #line 13 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
           // AdminUrl comes from the environment's default application settings; Write
           // HTML-encodes it inside the href.
           Write(Model.AdminUrl);
            
            #line default
            #line hidden
WriteLiteral("\">Admin</a></li>\r\n\t\t</ul>\r\n\t</div>\r\n");
            
            #line 16 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    // ShowExpirationBox is set by the controller only when content expiration is enabled and the
    // item has an expiration date.
    if (Model.HasContentItem() && Model.ContentItem.ShowExpirationBox) {
            
            #line default
            #line hidden
WriteLiteral("\t\t<div class=\"center\">\r\n\t\t\t<div class=\"expiration\">\r\n\t\t\t\t<label>");
            
            #line 18 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                 // ExpirationMessage is "Expired on" or "Expires on", and the date follows in the
                 // span.
                 Write(Model.ContentItem.ExpirationMessage);
            
            #line default
            #line hidden
WriteLiteral(" <span class=\"");
            
            #line 18 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                       // Adds the "expired" class only for expired items
                                                                       // and leaves an empty class attribute otherwise.
                                                                       Write(Model.ContentItem.Expired ? "expired" : "");
            
            #line default
            #line hidden
WriteLiteral("\">");
            
            #line 18 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                                                                   // ToShortDateString formats the date using the
                                                                                                                   // current thread's culture.
                                                                                                                   Write(Model.ContentItem.ExpirationDate.ToShortDateString());
            
            #line default
            #line hidden
WriteLiteral("</span></label>\r\n");
            
            #line 19 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                // Each action link shows only when its flag is true and carries the item's
                // ContentItemId as the route id.
                if (Model.ContentItem.CanVerify) {
            
            #line default
            #line hidden
WriteLiteral("\t\t\t\t\t<a href=\"");
            
            #line 20 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                        // Builds the URL of ContentManagement's Verify action in the Admin area
                        // for this item.
                        Write(Url.Action("Verify", "ContentManagement", new { area = "Admin", id = Model.ContentItem.ContentItemId }));
            
            #line default
            #line hidden
WriteLiteral("\" class=\"verify\">Verify</a>\r\n");
            
            #line 21 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                }
                // Retire is checked on its own, so both links, either one or neither can appear.
                if (Model.ContentItem.CanRetire) {
            
            #line default
            #line hidden
WriteLiteral("\t\t\t\t\t<a href=\"");
            
            #line 23 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                        Write(Url.Action("Retire", "ContentManagement", new { area = "Admin", id = Model.ContentItem.ContentItemId }));
            
            #line default
            #line hidden
WriteLiteral("\" class=\"retire\">Retire</a>\r\n");
            
            #line 24 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                }
            
            #line default
            #line hidden
WriteLiteral("\t\t\t</div>\r\n\t\t</div>\r\n");
            
            #line 27 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
    }
            
            #line default
            #line hidden
// The right block renders even without a content item, so the preview and close links are present
// whenever the bar is written.
WriteLiteral("\t<div class=\"right\">\r\n");
            
            #line 29 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
            if (Model.HasContentItem() && Model.HasContentItem() && Model.ContentItem.IsDraft) {
            
            #line default
            #line hidden
// The draft badge is a "#" link that carries only the draft image.
WriteLiteral("\t\t\t\t<a href=\"#\" class=\"draft\">");
            
            #line 30 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                    Write(Html.StaticImage("draft.jpg", "Draft"));
            
            #line default
            #line hidden
WriteLiteral("</a>\r\n");
            
            #line 31 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
            }
            
            #line default
            #line hidden
WriteLiteral("\t\t<a href=\"");
            
            #line 32 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
           // Links to Bar.TogglePreviewMode, which flips the "_pm" cookie and redirects back to
           // the referrer.
           Write(Url.Action("TogglePreviewMode", "Bar", new { area = "Admin" }));
            
            #line default
            #line hidden
WriteLiteral("\">");
            
            #line 32 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                                    Write(Html.StaticImage(previewButtonImage, "Preview"));
            
            #line default
            #line hidden
WriteLiteral("</a>\r\n");
            
            #line 33 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
            // The edit button and the menu appear only when the bar has a content item.
            if (Model.HasContentItem()) {
            
            #line default
            #line hidden
WriteLiteral("\t\t\t<a href=\"");
            
            #line 34 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
               Write(editButtonUrl);
            
            #line default
            #line hidden
WriteLiteral("\">");
            
            #line 34 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                          Write(Html.StaticImage(editButtonImage, "Edit"));
            
            #line default
            #line hidden
WriteLiteral("</a>\r\n");
            
            #line 35 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                // MenuItems is the bar's MenuItems as copied by the controller; the whole menu box
                // is skipped when it has no entries.
                if (Model.ContentItem.MenuItems.Any()) {
            
            #line default
            #line hidden
WriteLiteral("\t\t\t\t<div class=\"menu\">\r\n\t\t\t\t\t<a href=\"#\">");
            
            #line 37 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                          Write(Html.StaticImage("arrowbutton.jpg", "More"));
            
            #line default
            #line hidden
WriteLiteral("</a>\r\n\t\t\t\t\t<ul class=\"menu-box\">\r\n");
            
            #line 39 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                            // Iterates the dictionary's Values, so keys are never written; each
                            // entry's Id, JavascriptCallback and Text fill one anchor.
                            foreach (var item in Model.ContentItem.MenuItems.Values) {
            
            #line default
            #line hidden
WriteLiteral("\t\t\t\t\t\t<li><a id=\"");
            
            #line 40 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                               Write(item.Id);
            
            #line default
            #line hidden
// The href does nothing, so a click runs only the onclick script written next.
WriteLiteral("\" href=\"javascript:void(0)\" onclick=\"");
            
            #line 40 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                                 Write(item.JavascriptCallback);
            
            #line default
            #line hidden
WriteLiteral("\">");
            
            #line 40 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                                                                 Write(item.Text);
            
            #line default
            #line hidden
WriteLiteral("</a></li>\r\n");
            
            #line 41 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                            }
            
            #line default
            #line hidden
WriteLiteral("\t\t\t\t\t</ul>\r\n\t\t\t\t</div>\r\n");
            
            #line 44 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                }
            }
            
            #line default
            #line hidden
WriteLiteral("\t\t<a href=\"");
            
            #line 45 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
           // Links to Bar.Close, which removes the preview cookie, writes "0" to "_ab" and
           // redirects back.
           Write(Url.Action("Close", "Bar", new { area = "Admin" }));
            
            #line default
            #line hidden
WriteLiteral("\" class=\"close\">");
            
            #line 45 "..\..\Havener\Areas\Admin\Views\Bar\IndexHtml.cshtml"
                                                                      Write(Html.StaticImage("xbox.jpg", "Close"));
            
            #line default
            #line hidden
// Closes the right block and the bar container opened at the start.
WriteLiteral("</a>\r\n\t</div>\r\n</div>\r\n");
        }
    }
}
#pragma warning restore 1591
