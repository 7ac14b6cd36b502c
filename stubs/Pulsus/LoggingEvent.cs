// Stand-in for Pulsus (logging library): one logged event as kept by LoggingEventStore.
using System;

namespace Pulsus
{
	public class LoggingEvent
	{
		public LoggingEvent()
		{
			Date = DateTime.UtcNow;
			Level = LoggingEventLevel.Information;
		}

		public DateTime Date { get; set; }
		public LoggingEventLevel Level { get; set; }
		public string Text { get; set; }

		// Request details, set by LoggingEventBuilder.AddHttpContext.
		public string Url { get; set; }
		public string HttpMethod { get; set; }
		public string Referrer { get; set; }
		public string UserAgent { get; set; }
		public string ClientAddress { get; set; }
		public string User { get; set; }

		// Exception details, set by LoggingEventBuilder.AddException.
		public string ExceptionType { get; set; }
		public string ExceptionMessage { get; set; }
		public string ExceptionDetails { get; set; }

		public override string ToString()
		{
			var text = string.Format("{0:u} [{1}] {2}", Date, Level, Text);
			if (Url != null)
				text += " (" + HttpMethod + " " + Url + ")";
			if (ExceptionDetails != null)
				text += Environment.NewLine + ExceptionDetails;
			return text;
		}
	}
}
