using System.Collections.Generic;
using SlamCms.Web;

namespace System.Web.Mvc
{
    public partial class CacheInvalidatorFilterAttribute
    {
        /// <summary>
        /// Clears the MustInvalidate flag of the handled [Cache] rows, so they are not acted on
        /// again until the flag is raised anew.
        /// </summary>
        protected void MarkInvalidated(SlamCmsContext slamCmsContext, IEnumerable<string> ids)
        {
            foreach (var id in ids)
            {
                slamCmsContext.Data.Database.ExecuteNonQuery("update [Cache] set MustInvalidate = 0 where Id = @id", new { id });
            }
        }
    }
}
