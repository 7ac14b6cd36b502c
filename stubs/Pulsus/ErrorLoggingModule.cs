// Stand-in for Pulsus (logging library): the HTTP module that logs unhandled request errors.
using System;
using System.Web;

namespace Pulsus
{
	public class ErrorLoggingModule : IHttpModule
	{
		public void Init(HttpApplication context)
		{
			context.Error += OnError;
		}

		public void Dispose()
		{
		}

		private static void OnError(object sender, EventArgs e)
		{
			var application = (HttpApplication)sender;
			var exception = application.Server.GetLastError();
			if (exception == null)
				return;

			new LoggingEventBuilder()
				.Level(LoggingEventLevel.Error)
				.Text(exception.GetBaseException().Message)
				.AddHttpContext(new HttpContextWrapper(application.Context))
				.AddException(exception)
				.Push();
		}
	}
}
