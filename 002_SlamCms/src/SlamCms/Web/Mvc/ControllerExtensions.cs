/*
 * Two-valued switches; the zero value is Enabled, Disabled or NoTrack, depending on the enum.
 */
namespace SlamCms.Web.Mvc {
	using System.Web.Mvc;

	public enum AuthenticatedOnly {
		Enabled,
		Disabled
	}
	
	public enum HttpsBehavior {
		Disabled,
		Enabled
	}

	public enum TrackingBehavior {
		NoTrack,
		Track
	}
}
