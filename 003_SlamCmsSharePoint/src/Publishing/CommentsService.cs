/*
 * Serves one site's comments as JSON for a DataTables server-side table. GetComments reads paging
 * values from the query string and loads the comments from the database. It joins each comment to
 * its author and its content item from SlamCmsContext. Filter and ApplyOrder then read per-column
 * search and sort parameters from the same request, and Sort chains OrderBy and ThenBy through the
 * two OrderBy overloads. Rows return as arrays of seven strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using SlamCms.Data.Repositories;
using System.Data;
using SlamCms.Data;
using SlamCms.Common;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.Publishing
{
    [AspNetCompatibilityRequirements(
        RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    [Microsoft.SharePoint.Client.Services.BasicHttpBindingServiceMetadataExchangeEndpoint]
    [ServiceContract(Namespace = "")]
    public class CommentsService
    {
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetComments?siteId={siteId}", BodyStyle = WebMessageBodyStyle.Bare)]
        public DataTablesServiceResponse GetComments(string siteId)
        {
            // int.Parse throws if sEcho, iDisplayStart or iDisplayLength is missing or not
            // numeric. sEcho is returned unchanged.
            int sEcho = int.Parse(HttpContext.Current.Request["sEcho"]);
            int iDisplayStart = int.Parse(HttpContext.Current.Request["iDisplayStart"]);
            int iDisplayLength = int.Parse(HttpContext.Current.Request["iDisplayLength"]);
            
            IDbConnection db = new DefaultDbConnectionResolver().GetConnection();
            CommentRepository _repo = new CommentRepository(db);
            // new Guid throws FormatException when siteId is not a GUID.
            IEnumerable<CommentResource> comments = _repo.GetComments(new Guid(siteId));

            IEnumerable<string[]> arrayOfComments = null;

            int iTotalRecords = 0;

            if (comments.Count() > 0)
            {
                // This is the count of all of the site's comments before paging and filtering, and
                // it is sent as both the total and the display total.
                iTotalRecords = comments.Count();

                // Distinct IDs let each author and each content item be fetched once per request.
                int[] userIds = comments.Select(i => i.UserId).Distinct().ToArray();
                var users = SlamCmsContext.Data.Users.Where(u => userIds.Any(i => i.Equals(u.UserId))).ToList();

                string[] contentItemIds = comments.Select(c => c.ContentItemId).Distinct().ToArray();
                var contentItems = SlamCmsContext.Data.CreateQuery().FilterContentItemId(contentItemIds).Get().ToList();

                List<ReturnComment> list = new List<ReturnComment>();

                string appUrl = SlamCms.Configuration.ConfigurationManager.Environment.DefaultApplication.FrontEndUrl.TrimEnd('/');

                // Paging happens before filtering and sorting. With iDisplayStart 20 and
                // iDisplayLength 10, comments 21 to 30 are taken in repository order, and only
                // those ten are then filtered and sorted.
                foreach (var c in comments.Skip(iDisplayStart).Take(iDisplayLength).ToList())
                {
                    var user = users.Where(u => u.UserId.Equals(c.UserId)).FirstOrDefault();
                    var contentItem = contentItems.Where(ci => ci.ContentItemId.Equals(c.ContentItemId)).FirstOrDefault();

                    ReturnComment rc = new ReturnComment();
                    rc.createdDate = c.CreatedDate;
                    // A missing user gives an empty name, so userName is never null when Filter
                    // reads it.
                    rc.userName = user != null ? user.Name : string.Empty;
                    rc.text = c.Text;

                    if (contentItem != null)
                    {
                        // FrontEndUrl has its trailing slash trimmed, and every "-p" is removed
                        // from the ID. So ID "42-p" becomes appUrl + "/link/42".
                        rc.resourceUrl = appUrl + "/link/" + contentItem.ContentItemId.Replace("-p", string.Empty);
                        rc.resource = contentItem.ReferenceTitle;
                    }

                    rc.status = c.Status;
                    // The comment ID is sent only for approved comments; any other status gets an
                    // empty string.
                    rc.commentId = c.Status.Equals("Approved") ? c.CommentID.ToString() : string.Empty;

                    list.Add(rc);
                }

                if (list.Count > 0) { list = Filter(list); }
                if (list.Count > 0) { list = ApplyOrder(list); }
                // The column order is date, user, text, resource URL, resource, status and comment
                // ID. Dates use the server culture's short date format.
                if (list.Count > 0) { arrayOfComments = list.Select(rc => new string[] { rc.createdDate.ToShortDateString(), rc.userName, rc.text, rc.resourceUrl, rc.resource, rc.status, rc.commentId }); }
            }

            // When no row survives, aaData is an empty list rather than null.
            return new DataTablesServiceResponse()
            {
                sEcho = sEcho,
                iTotalRecords = iTotalRecords,
                iTotalDisplayRecords = iTotalRecords,
                aaData = arrayOfComments != null ? arrayOfComments : new List<string[]>()
            };
        }



        /// <summary>
        /// A missing iSortingCols counts as zero, and the list is then returned unchanged. For each
        /// index i, a column is read from iSortCol_i with its direction from sSortDir_i. An entry
        /// with no column number is skipped.
        /// </summary>
        private List<ReturnComment> ApplyOrder(List<ReturnComment> comments)
        {
            int iSortingCols = !string.IsNullOrEmpty(HttpContext.Current.Request["iSortingCols"]) ? int.Parse(HttpContext.Current.Request["iSortingCols"]) : 0;
            List<ReturnComment> returnList = comments;
            
            if (iSortingCols > 0)
            {
                List<Column> columnsList = new List<Column>();
                for (int i = 0; i < iSortingCols; i++)
                {
                    if (!string.IsNullOrEmpty(HttpContext.Current.Request["iSortCol_" + i.ToString()]))
                    {
                        Column column = new Column();
                        column.number = int.Parse(HttpContext.Current.Request["iSortCol_" + i.ToString()]);
                        column.direction = HttpContext.Current.Request["sSortDir_" + i.ToString()];
                        columnsList.Add(column);
                    }
                }

                returnList = Sort(returnList, columnsList);
            }

            return returnList;
        }



        /// <summary>
        /// Each non-empty sSearch_1 to sSearch_4 narrows the previous result with a case-sensitive
        /// substring match. Resource is checked for null because it stays null when the content
        /// item was not found.
        /// </summary>
        private List<ReturnComment> Filter(List<ReturnComment> comments)
        {
            var returnUsers = comments;

            string filterUserName = HttpContext.Current.Request["sSearch_1"];
            string filterText = HttpContext.Current.Request["sSearch_2"];
            string filterResource = HttpContext.Current.Request["sSearch_3"];
            string filterStatus = HttpContext.Current.Request["sSearch_4"];

            if (!string.IsNullOrEmpty(filterUserName)) { returnUsers = returnUsers.Where(u => u.userName.Contains(filterUserName)).ToList(); }
            if (!string.IsNullOrEmpty(filterText)) { returnUsers = returnUsers.Where(u => u.text.Contains(filterText)).ToList(); }
            if (!string.IsNullOrEmpty(filterResource)) { returnUsers = returnUsers.Where(u => u.resource != null && u.resource.Contains(filterResource)).ToList(); }
            if (!string.IsNullOrEmpty(filterStatus)) { returnUsers = returnUsers.Where(u => u.status.Contains(filterStatus)).ToList(); }

            return returnUsers;
        }



        /// <summary>
        /// The first column whose number maps to a selector starts the ordering, and later columns
        /// add ThenBy keys. For example, column 1 ascending then column 0 descending sorts by user
        /// name, then by newest date. A number outside the switch keeps the previous selector.
        /// </summary>
        private List<ReturnComment> Sort(List<ReturnComment> comments, List<Column> columnsOrder)
        {
            IOrderedEnumerable<ReturnComment> queryReturnComments = null;
            System.Func<ReturnComment, object> iExpression = null;
            
            for (int i = 0; i < columnsOrder.Count; i++)
            {
                Column column = columnsOrder[i];
                switch (column.number)
                {
                    case 0: { iExpression = item => item.createdDate; } break;
                    case 1: { iExpression = item => item.userName; } break;
                    case 2: { iExpression = item => item.text; } break;
                    case 3: { iExpression = item => item.resource; } break;
                    case 5: { iExpression = item => item.status; } break;
                }

                if (queryReturnComments == null && iExpression != null)
                {
                    queryReturnComments = OrderBy(column.direction, comments, iExpression);
                }
                else if (queryReturnComments != null)
                {
                    queryReturnComments = OrderBy(column.direction, queryReturnComments, iExpression);
                }
            }

            return queryReturnComments != null ? queryReturnComments.ToList() : comments;
        }



        /// <summary>
        /// Only the exact string "asc" sorts ascending; any other value, including null, sorts
        /// descending.
        /// </summary>
        private IOrderedEnumerable<ReturnComment> OrderBy(string direction, IOrderedEnumerable<ReturnComment> comments, Func<ReturnComment, object> expression)
        {
            if (direction == "asc")
            {
                return comments.ThenBy(expression);
            }

            return comments.ThenByDescending(expression);
        }

        /// <summary>
        /// Starts the ordering, using the same "asc" rule as the ThenBy overload.
        /// </summary>
        private IOrderedEnumerable<ReturnComment> OrderBy(string direction, List<ReturnComment> comments, Func<ReturnComment, object> expression)
        {
            if (direction == "asc")
            {
                return comments.OrderBy(expression);
            }

            return comments.OrderByDescending(expression);
        }
    }



    /// <summary>
    /// One sort instruction parsed from the request: a column index and a direction string.
    /// </summary>
    public class Column
    {
        public int number { get; set; }
        public string direction { get; set; }
    }

    /// <summary>
    /// One comment row before conversion to the string array returned to the client.
    /// </summary>
    class ReturnComment
    {
        public DateTime createdDate { get; set; }
        public string userName { get; set; }
        public string text { get; set; }
        public string resourceUrl { get; set; }
        public string resource { get; set; }
        public string status { get; set; }
        public string commentId { get; set; }
    }
}
