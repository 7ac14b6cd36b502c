using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A content type that may be featured on a feature location (table FeatureLocationScope).
	/// </summary>
	public class FeatureLocationScope
	{
		public string FeatureLocationId { get; set; }
		public string ContentTypeId { get; set; }
	}
}
