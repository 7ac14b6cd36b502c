/*
 * Hides every element with the ms-informationbar class on the current form by adding a CSS rule to
 * the page header. It does nothing when the request handler is not a Page.
 */
using System.Linq;
using System.Web.UI;
using SlamCms.Configuration;
using Slam.FieldTypes;
using Microsoft.SharePoint.WebControls;

namespace SlamCms.SharePoint.FieldTypes
{
    [SlamFieldAction(DisplayName = "HideContentApprovalNote", Synchronous = true, ActionType = SlamFieldActionType.Display)]
    public class HideContentApprovalNoteAction : ISlamFieldAction
    {
        /// <summary>
        /// Runs the Action which at run time will hide the Content Approval Note on Add/Edit Forms 
        /// </summary>
        /// <param name="context"></param>
        public void Run(SlamFieldActionContext context)
        {
            var page = context.HttpContext.Handler as Page;
            if (page != null) {
            
                string style="<style type=\"text/css\">.ms-informationbar{ display:none}</style>";
                
                // Comparing against the existing literal controls with identical text keeps the
                // rule from being added twice when Run is called more than once for the same page.
                if (!page.Header.Controls.Cast<Control>()
                    .OfType<LiteralControl>().Any(c => c.Text == style)){
                    page.Header.Controls.Add(new LiteralControl(style));
                    }



            }
        }


    }
}
