/*
 * Record of a URL request that found nothing, with referrer, optional user, a count and a UTC
 * timestamp.
 */
using System;

namespace SlamCms.Data
{
    public class TrackNotFound
    {
        public Int32 TrackNotFoundId { get; set; }

        public String Url { get; set; }

        public String Referrer { get; set; }

        public Int32? UserId { get; set; }

        public Int32 Count { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Builds a first occurrence: Count starts at 1, Date is the current UTC time, and a null
        /// referrer becomes an empty string.
        /// </summary>
        public static TrackNotFound Create(Int32? userId, String url, String referrer = null)
        {
            return new TrackNotFound
                {
                    Url = url,
                    Referrer = referrer ?? String.Empty,
                    UserId = userId,
                    Date = DateTime.UtcNow,
                    Count = 1
                };
        }
    }
}
