/*
 * A content item for a calendar event, with start and end dates, location, type and recurrence
 * settings.
 */
using System;
using SlamCms.Data;

namespace SlamCmsDemo.Data
{
	public class Event : ContentItem
	{
		public string Title { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public string Description { get; set; }
		public string PageContent { get; set; }
		public string ThumbnailImageUrl { get; set; }
		public string Location { get; set; }
		public int EventType { get; set; }
		public bool AllDayEvent { get; set; }
		/// <summary>
		/// Recurrence is only a flag, and the recurrence details are held in the three properties
		/// after it.
		/// </summary>
		public bool Recurrence { get; set; }
		public string RecurrenceData { get; set; }
		public string RecurrenceID { get; set; }
		public int MasterSeriesItemID { get; set; }
	}
}
