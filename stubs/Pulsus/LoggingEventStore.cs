// Stand-in for Pulsus (logging library): where pushed events go. Keeps the most recent events
// in memory (read back by the Debug area's Log page) and writes each one to standard error
// (the web server's log).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pulsus
{
	public static class LoggingEventStore
	{
		public const int Capacity = 500;

		private static readonly object _lock = new object();
		private static readonly LinkedList<LoggingEvent> _events = new LinkedList<LoggingEvent>();

		public static void Add(LoggingEvent loggingEvent)
		{
			lock (_lock)
			{
				_events.AddFirst(loggingEvent);
				while (_events.Count > Capacity)
					_events.RemoveLast();
			}
			Console.Error.WriteLine("Pulsus: " + loggingEvent);
		}

		/// <summary>
		/// A snapshot of the kept events, newest first.
		/// </summary>
		public static IList<LoggingEvent> GetRecent()
		{
			lock (_lock)
			{
				return _events.ToList();
			}
		}
	}
}
