// Stand-in for Pulsus (logging library): the fluent builder behind
// CreateEvent().Level(...).Text(...).AddHttpContext(...).AddException(...).Push().
using System;
using System.Web;

namespace Pulsus
{
	public class LoggingEventBuilder
	{
		private readonly LoggingEvent _event = new LoggingEvent();

		public LoggingEventBuilder Level(LoggingEventLevel level)
		{
			_event.Level = level;
			return this;
		}

		public LoggingEventBuilder Text(string text)
		{
			_event.Text = text;
			return this;
		}

		/// <summary>
		/// Copies the request line, referrer, agent, client address and user name; a null context
		/// (or one outside a request) adds nothing.
		/// </summary>
		public LoggingEventBuilder AddHttpContext(HttpContextBase httpContext)
		{
			if (httpContext == null)
				return this;

			HttpRequestBase request;
			try
			{
				request = httpContext.Request;
			}
			catch (HttpException)
			{
				return this;
			}
			if (request == null)
				return this;

			_event.Url = request.Url != null ? request.Url.ToString() : request.RawUrl;
			_event.HttpMethod = request.HttpMethod;
			_event.Referrer = request.UrlReferrer != null ? request.UrlReferrer.ToString() : null;
			_event.UserAgent = request.UserAgent;
			_event.ClientAddress = request.UserHostAddress;
			if (httpContext.User != null && httpContext.User.Identity != null && httpContext.User.Identity.IsAuthenticated)
				_event.User = httpContext.User.Identity.Name;
			return this;
		}

		/// <summary>
		/// Records the innermost exception's type and message and the full ToString() (which
		/// includes the inner exceptions and stack traces). The text defaults to the message.
		/// </summary>
		public LoggingEventBuilder AddException(Exception exception)
		{
			if (exception == null)
				return this;

			var root = exception.GetBaseException();
			_event.ExceptionType = root.GetType().FullName;
			_event.ExceptionMessage = root.Message;
			_event.ExceptionDetails = exception.ToString();
			if (string.IsNullOrEmpty(_event.Text))
				_event.Text = exception.Message;
			return this;
		}

		/// <summary>
		/// Stamps the event with the current time and hands it to LoggingEventStore.
		/// </summary>
		public void Push()
		{
			_event.Date = DateTime.UtcNow;
			LoggingEventStore.Add(_event);
		}
	}
}
