/*
 * User control that shows the comments manager URL, the number of comments for the current web,
 * and the date of the latest one. Page_Load builds the manager URL, then LoadControls asks
 * CommentRepository for the count of the current web's comments.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using SlamCms.Data.Repositories;
using SlamCms.SharePoint.Core;
using SlamCms.Configuration;
using SlamCms.Data;


namespace SlamCms.SharePoint.Publishing.WebParts
{
    public class CommentsCounterControl : System.Web.UI.UserControl
    {
        protected Literal ltCommentsManagerUrl;
        protected Literal ltTotal;
        protected Literal ltLastSubmitted;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Trimming both sides joins the web URL and the CommentsManagerUrl setting with
            // exactly one slash.
            ltCommentsManagerUrl.Text = Microsoft.SharePoint.SPContext.Current.Web.Url.TrimEnd('/') + "/" + ConfigurationManager.Solution.Settings["CommentsManagerUrl"].TrimStart('/'); 
            LoadControls();
        }

        private void LoadControls()
        {

            try
            {
                var commentRepository = new CommentRepository(new DefaultDbConnectionResolver().GetConnection());
                var review = commentRepository.GetCommentsCount(Microsoft.SharePoint.SPContext.Current.Web.ID).FirstOrDefault();
                // When the count is zero the literals keep their markup text. Any exception from
                // the lookup or from reading the result is swallowed, so the page still renders.
                if (review.Comments > 0)
                {
                    ltTotal.Text = review.Comments.ToString();
                    ltLastSubmitted.Text = review.LastSubmitted.ToShortDateString();
                }
            }
            catch (Exception)
            {
            }




        }




    }
}
