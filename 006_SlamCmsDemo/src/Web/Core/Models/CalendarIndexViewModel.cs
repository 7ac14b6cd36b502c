/*
 * Carries the events listed on the calendar index page.
 */
using System.Collections.Generic;
using SlamCmsDemo.Data;

namespace SlamCmsDemo.Web.Core.Models
{
    public class CalendarIndexViewModel
    {
        public IEnumerable<Event> Events { get; set; } 
    }
}
