/*
 * Dialog page that marks a comment as deleted. The accept button reads commentId from the query
 * string, sets that comment's status to s2 and closes the modal dialog with result 1; the cancel
 * button closes it with result 0. Both handlers clear the response, write a script that calls
 * commonModalDialogClose on the hosting frame, and end the response.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SlamCms.SharePoint.Data;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.Publishing.Pages
{
    public partial class DeleteComment : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
                this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            }
        }

        #region Events
        protected void btnAccept_Click(object sender, EventArgs e)
        {
            // A missing commentId yields -1, and nothing is done; a non-numeric value makes
            // int.Parse throw. For example, ?commentId=42 updates comment 42.
            int commentId = (Request.QueryString["commentId"] != null) ? int.Parse(Request.QueryString["commentId"].ToString()) : -1;

            if (commentId > -1)
            {
                //Delete the comment..
                this.Delete(commentId);

                this.Page.Response.Clear();
                this.Page.Response.Write("<script type=\"text/javascript\">window.frameElement.commonModalDialogClose(1, 1);</script>");
                // Response.End stops page processing, so only the closing script reaches the
                // browser.
                this.Page.Response.End();
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            this.Page.Response.Clear();
            this.Page.Response.Write("<script type=\"text/javascript\">window.frameElement.commonModalDialogClose(0,1);</script>");
            this.Page.Response.End();
        }
        #endregion

        #region Internal Methods
        private void Delete(int commentId)
        {
            // FirstOrDefault returns null when no comment has that ID, so the next line relies on
            // the ID existing.
            Comment comment = SlamCmsContext.Entities.Comments.Where(c => c.CommentID.Equals(commentId)).FirstOrDefault();
            // The row is kept and only CommentStatusID changes; SaveChanges on the shared context
            // then persists it.
            comment.CommentStatusID = "s2";

            SlamCmsContext.Entities.SaveChanges();
        }
        #endregion
    }
}
