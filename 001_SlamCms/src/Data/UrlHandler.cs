/*
 * Row shape for a URL rule holding a status code and redirect target plus created and modified
 * audit fields, with UrlHandlerId marked as the key.
 */
using System;
using Dapper;

namespace SlamCms.Data
{
    public class UrlHandler
    {
        [Key]
        public Int32 UrlHandlerId { get; set; }

        public String Url { get; set; }

        public Int32 StatusCode { get; set; }

        public String RedirectUrl { get; set; }

        public DateTime CreatedDate { get; set; }

        public Int32 CreatedByUserId { get; set; }

        public DateTime ModifiedDate { get; set; }

        public Int32 ModifiedByUserId { get; set; }
    }
}
