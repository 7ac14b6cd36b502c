/*
 * Formats an event's date range as display text, using the culture's long-date and short-time
 * patterns.
 */
using SlamCmsDemo.Data;

namespace SlamCmsDemo.Web.Core
{
    public static class EventExtensions
    {
        /// <summary>
        /// Checks run in sequence and each match overwrites str, so the last matching rule wins. A
        /// same-day event gives the long date, a &lt;br /&gt; tag and the start time, plus the end
        /// time when it differs. An all-day event gets the date alone. Days 5 to 7 of one month
        /// become the month, "05 - 07" and the year. Ranges across months show both month names
        /// with the start year, and ranges across years spell out both full dates.
        /// </summary>
        public static string ToFormattedEventDate(this Event @event)
        {
            string str = "";

            if (@event.StartDate.ToString("D") == @event.EndDate.ToString("D"))
            {
                str = @event.StartDate.ToString("D") + "<br />" + @event.StartDate.ToString("t")
                      + (@event.StartDate.ToString("t") != @event.EndDate.ToString("t") ? " - " + @event.EndDate.ToString("t") : "");
            }

            if (@event.StartDate == @event.EndDate)
            {
                str = @event.StartDate.ToString("D") + "<br />" + @event.StartDate.ToString("t");
            }

            if (@event.AllDayEvent)
            {
                str = @event.StartDate.ToString("D");
            }

            if (@event.StartDate.ToString("MMMM yyyy") == @event.EndDate.ToString("MMMM yyyy"))
            {
                if (@event.StartDate.ToString("dd") != @event.EndDate.ToString("dd"))
                {
                    str = @event.StartDate.ToString("MMMM dd") + " - " + @event.EndDate.ToString("dd") + ", " + @event.StartDate.ToString("yyyy");
                }
            }

            if (@event.StartDate.ToString("MMMM yyyy") != @event.EndDate.ToString("MMMM yyyy"))
            {
                str = @event.StartDate.ToString("MMMM dd") + " - " + @event.EndDate.ToString("MMMM dd") + ", " + @event.StartDate.ToString("yyyy");
            }

            if (@event.StartDate.ToString("MMMM yyyy") != @event.EndDate.ToString("MMMM yyyy"))
            {
                if (@event.StartDate.ToString("yyyy") != @event.EndDate.ToString("yyyy"))
                {
                    str = @event.StartDate.ToString("MMMM dd yyyy") + " - " + @event.EndDate.ToString("MMMM dd yyyy");
                }
            }

            return str;
        }
    }
}
