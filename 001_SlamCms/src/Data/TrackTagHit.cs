using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A hit on a tag during a visit (table TrackTagHit). The tag is given by identifier; the repository looks up its id.
	/// </summary>
	public class TrackTagHit
	{
		public Guid TrackTagHitId { get; set; }
		public Guid TrackVisitId { get; set; }
		public string TagIdentifier { get; set; }
		public int? UserId { get; set; }
		public string Referrer { get; set; }
		public DateTime Date { get; set; }
	}
}
