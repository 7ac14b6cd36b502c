/*
 * Hides the Recurrence and Workspace rows of an event form. It emits a client script that walks
 * every table row and hides those whose text starts with a given title. Run registers jQuery and
 * the script block, and getScriptToHideField assembles the script text.
 */
using System.Linq;
using System.Text;
using System.Web.UI;
using SlamCms.Configuration;
using Slam.FieldTypes;
using Microsoft.SharePoint.WebControls;

namespace SlamCms.SharePoint.FieldTypes
{

    [SlamFieldAction(DisplayName = "HideEventRecurrenceControls", Synchronous = true, ActionType = SlamFieldActionType.Display)]
    public class HideEventRecurrenceControlsAction : ISlamFieldAction
    {
        /// <summary>
        /// Runs the Action which at run time will hide the Recurrence and Workspace Event List Fields 
        /// </summary>
        /// <param name="context"></param>
        public void Run(SlamFieldActionContext context)
        {
            var page = context.HttpContext.Handler as Page;

            if (page != null)
            {
                page.ClientScript.RegisterClientScriptInclude("jquery", page.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));

                string[] fieldTitles = new string[] { "Recurrence", "Workspace" };
                page.ClientScript.RegisterClientScriptBlock(GetType(), "HideFields", getScriptToHideField(fieldTitles));
            }
        }

        /// <summary>
        /// Builds the javascript to hide the list fields
        /// </summary>
        /// <param name="fieldTitle"></param>
        /// <returns></returns>
        private string getScriptToHideField(string[] fieldTitle)
        {
            // hideField strips line breaks and tabs from each row's text and hides the row when
            // the title is found at position 0, so a row whose text begins with Recurrence is
            // hidden. An error on any single row is swallowed, and the loop moves on.
            string hideFuntionScript = @"function hideField(fieldTitle)
							{
							var theRows = document.getElementsByTagName('TR');
							var r = 0;
							var strTitle = '';
							while (r < theRows.length)
							{ 
								try
								{
									strTitle = theRows[r].innerText || theRows[r].textContent;
									strTitle = strTitle.replace(/\n|\r|\t|\^ /g,'');
									if (strTitle.search(fieldTitle) == 0 )
									{ 
										theRows[r].style.display = 'none'; 
									}
								}
								catch(err){}
								r+=1;
							}
							};";
            StringBuilder hideFieldScript = new StringBuilder("");
            foreach (string title in fieldTitle)
            {
                hideFieldScript.Append(string.Format("hideField('{0}');", title));
            
            }
            // The function text and the calls each appear twice: once inside jQuery's ready
            // callback and once inline after it. The rows are therefore hidden both as the block
            // is parsed and again when the ready callback runs.
            return string.Format(@"<script type=""text/javascript"">{0};$('document').ready(function a(){{{1}}});{0}{1}</script>", hideFuntionScript, hideFieldScript.ToString());
        }

    }
}
