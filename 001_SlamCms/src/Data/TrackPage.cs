using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A tracked page hit of a visit (table TrackPage); saving it also creates or updates its TrackVisit row.
	/// </summary>
	public class TrackPage
	{
		public Guid TrackPageId { get; set; }
		public Guid TrackVisitId { get; set; }
		public int? UserId { get; set; }
		public string What { get; set; }
		public string How { get; set; }
		public string Referrer { get; set; }
		public string ContentItemId { get; set; }
		public DateTime Date { get; set; }
	}
}
