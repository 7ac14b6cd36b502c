/*
 * Serves one event as a downloadable iCalendar file. The result is built from a single Event, and
 * when MVC executes it, WriteFile streams one VEVENT wrapped in a VCALENDAR straight to the
 * response, each property on its own CRLF-terminated line.
 */
using System;
using SlamCmsDemo.Data;
using System.Web.Mvc;
using System.Web;
using System.Text.RegularExpressions;

namespace SlamCmsDemo.Web.Core
{
    public class CalendarResult : FileResult
    {
        /// <summary>
        /// The base constructor sets the text/calendar content type, and setting FileDownloadName
        /// makes the response an attachment named CalendarEvent.ics.
        /// </summary>
        public CalendarResult(Event eventitem)
            : base("text/calendar")
        {
            this.Event = eventitem;
            this.FileDownloadName = "CalendarEvent.ics";
        }

        public Event Event { get; set; }

        protected override void WriteFile(HttpResponseBase response)
        {
            response.Write("BEGIN:VCALENDAR\r\n");
            response.Write("PRODID:-//Microsoft Corporation//Outlook 12.0 MIMEDIR//EN\r\n");
            response.Write("VERSION:2.0\r\n");
            response.Write("METHOD:PUBLISH\r\n");
            response.Write("X-MS-OLK-FORCEINSPECTOROPEN:TRUE\r\n");

            response.Write("BEGIN:VEVENT\r\n");
            response.Write("CLASS:PUBLIC\r\n");
            response.Write("CREATED:" + DateTime.Now.ToString("yyyyMMddT172948Z") + "\r\n");
            // Markup tags are stripped by a non-greedy match that can span newlines, so only the
            // visible text is kept.
            // A missing description gives an empty line; line breaks are escaped as \n (RFC 5545
            // text), so the description stays on one line.
            response.Write("DESCRIPTION:" + Regex.Replace(Regex.Replace( Event.Description ?? string.Empty, "<(.|\\n)*?>",string.Empty), "\r?\n", "\\n") + "\r\n");
            response.Write("DTSTAMP:" + DateTime.Now.ToString("yyyyMMdd") + "\r\n");
            // Start and end are converted to UTC so the trailing Z is accurate; for example, 14:00
            // local time at UTC+2 is written as 120000Z.
            response.Write("DTSTART:" + Event.StartDate.ToUniversalTime().ToString("yyyyMMddTHHmmssZ") + "\r\n");
            response.Write("DTEND:" + Event.EndDate.ToUniversalTime().ToString("yyyyMMddTHHmmssZ") + "\r\n");
            response.Write("PRIORITY:5\r\n");
            response.Write("SEQUENCE:0\r\n");
            response.Write("SUMMARY:" + Event.Title + "\r\n");
            // LOCATION is optional, so its line is left out entirely when no location is set,
            // rather than written empty.
            if (Event.Location != null)
                response.Write("LOCATION:" + Event.Location + "\r\n");
            response.Write("TRANSP:OPAQUE\r\n");
            // The content item id serves as the UID, so repeated downloads of the same event carry
            // the same identifier.
            response.Write("UID:" + Event.ContentItemId + "\r\n");
            response.Write("X-MICROSOFT-CDO-BUSYSTATUS:BUSY\r\n");
            response.Write("X-MICROSOFT-CDO-IMPORTANCE:1\r\n");
            response.Write("END:VEVENT\r\n");

            response.Write("END:VCALENDAR\r\n");
        }
    }
}
