/*
 * Holds cookie names and setting keys as constants, grouped into the nested Cookies and Settings
 * classes so callers write Constants.Cookies.X or Constants.Settings.X.
 */
namespace SlamCms.Data {
	internal static class Constants {

		public static class Cookies {
			/// <summary>
			/// Cookie names stay one or two characters long, which keeps every request header
			/// small.
			/// </summary>
			public const string Profiler = "_pf";
			public const string PreviewMode = "_pm";
			public const string AdminBar = "_ab";
			public const string TrackVisitId = "_t";
			public const string TrackingType = "_tt";
		}

		public static class Settings {
			public const string TrackingEnabled = "Tracking";
			public const string TrackingChildActionsEnabled = "TrackingChildActionsEnabled";
			public const string TrackingAjaxRequestsEnabled = "TrackingAjaxRequestsEnabled";
			public const string GoogleAnalyticsCode = "GoogleAnalyticsCode";
			public const string HttpsEnabled = "HttpsEnabled";
			public const string AdminBarDisableLogo = "AdminBarDisableLogo";
			/// <summary>
			/// Only the content expiration keys use a dotted prefix, grouping them under
			/// ContentExpiration.
			/// </summary>
			public const string ContentExpirationEnabled = "ContentExpiration.Enabled";
			public const string ContentExpirationAboutToExpireDays = "ContentExpiration.AboutToExpireDays";
			public const string ContentExpirationPeriod = "ContentExpiration.Period";
		}
	}
}
