using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A place where content can be featured, such as the home page (table FeatureLocation).
	/// </summary>
	public class FeatureLocation
	{
		public FeatureLocation()
		{
			Scopes = new List<ContentType>();
		}

		public string FeatureLocationId { get; set; }
		public string Title { get; set; }

		public List<ContentType> Scopes { get; set; }
	}
}
